/*
 * Builds an open cylinder with a floor disc around this object and keeps it under the camera on
 * the XZ plane, in edit mode and in play mode. UpdateMesh writes the wall as submesh 0 and the
 * floor as submesh 1. LateUpdate rebuilds the mesh only when radius, height, steps or uvScale
 * differ from the copies taken at the last rebuild. It then moves the object and pushes the shared
 * property block to the renderer. World-change notifications write textures into that same block,
 * so they reach the renderer on the next LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class Horizon : MonoBehaviour
{
    [SerializeField]
    Camera _camera;

    float _radius, _height;
    int _steps;
    float _uvScale;

    [SerializeField]
    Mesh _mesh;
    MeshFilter _meshFilter;
    MeshRenderer _meshRenderer;

    MaterialPropertyBlock _matPropBlock;

    public float radius = 10.0f;
    public float height = 10.0f;
    public int steps = 10;
    public float uvScale = 4;

    public float rotationScale = 0.5f;

    List<Vector3> _vertices = new List<Vector3>();
    List<Vector2> _uvs = new List<Vector2>();
    List<int> _indicesWrap = new List<int>();
    List<int> _indicesGround = new List<int>();
    void Start()
    {
        InitProperties();
        UpdateMesh();

        WorldManager.sigWorldChanged += OnWorldChanged;
    }

    void OnDestroy()
    {
        WorldManager.sigWorldChanged -= OnWorldChanged;
        // The generated mesh is not saved with the scene, so it is destroyed here or it leaks.
        DestroyImmediate(_mesh);
    }

    /// <summary>
    /// This runs from Start and again at the top of every LateUpdate, so each reference is filled
    /// only while it is still null. The camera falls back to Camera.main.
    /// </summary>
    void InitProperties()
    {
        if (_camera == null)
        {
            _camera = Camera.main;
        }

        if (_mesh == null)
        {
            _mesh = new Mesh();
            _mesh.name = "Horizon";
            _mesh.hideFlags = HideFlags.HideAndDontSave;
        }

        if (_matPropBlock == null) { _matPropBlock = new MaterialPropertyBlock(); }

        if (_meshFilter == null)
        {
            _meshFilter = this.GetComponent<MeshFilter>();
        }

        if (_meshRenderer == null)
        {
            _meshRenderer = this.GetComponent<MeshRenderer>();
            _meshRenderer.GetPropertyBlock(_matPropBlock);
        }

        if (_meshFilter != null)
        {
            _meshFilter.sharedMesh = _mesh;
        }
    }


    private void LateUpdate()
    {
        InitProperties();

        bool valueChanged = false;

        valueChanged |= _radius != radius;
        valueChanged |= _height != height;
        valueChanged |= _steps != steps;
        valueChanged |= _uvScale != uvScale;


        if (valueChanged)
        {
            _radius = radius;
            _height = height;
            _steps = steps;
            _uvScale = uvScale;

            UpdateMesh();
        }

        // Only X and Z follow the camera; the object keeps the Y it was placed at.
        if (_camera != null)
        {
            Vector3 pos = transform.position;
            pos.x = _camera.transform.position.x;
            pos.z = _camera.transform.position.z;
            transform.position = pos;
        }

        // The matrix is written after the move, so it includes this frame's position.
        _matPropBlock.SetMatrix("_InverseCamera", transform.localToWorldMatrix);

        _meshRenderer.SetPropertyBlock(_matPropBlock);
    }

    void UpdateMesh()
    {
        _vertices.Clear();
        _indicesWrap.Clear();
        _indicesGround.Clear();
        _uvs.Clear();

        // Vertex 0 is the floor centre. Ring i then adds its bottom vertex at index 2i+1 and its
        // top vertex at 2i+2.
        Vector3 center = new Vector3(0, 0, 0);
        _vertices.Add(center);
        _uvs.Add(Vector2.zero);

        //Loop through the circle add all the top/bottom vertices
        for (int i = 0; i < steps; i++)
        {
            // step runs from 0 to 1 inclusive, so the last ring repeats the first at angle 2π.
            // With steps=10 there are 9 segments, and U runs from 0 to uvScale (4 by default)
            // without wrapping back across the seam.
            float step = i / (float)(steps - 1);

            float cosA = Mathf.Cos((step) * Mathf.PI * 2);
            float sinA = Mathf.Sin((step) * Mathf.PI * 2);

            float x = cosA * radius;
            float z = sinA * radius;

            Vector3 v1 = new Vector3(x, center.y, z);
            Vector3 v2 = new Vector3(x, center.y + height, z);

            _vertices.Add(v1);
            _vertices.Add(v2);

            _uvs.Add(new Vector2(step * uvScale, 0.0f));
            _uvs.Add(new Vector2(step * uvScale, 1.0f));


            // Each ring after the first closes one wall quad and one floor wedge with the ring
            // before it. For i=1 the wall triangles are (4,2,1) and (3,4,1), and the floor
            // triangle is (3,1,0). With steps below 2 no triangles are made.
            if (i != 0)
            {
                _indicesWrap.Add(i * 2 + 2);
                _indicesWrap.Add((i - 1) * 2 + 2);
                _indicesWrap.Add((i - 1) * 2 + 1);
                _indicesWrap.Add(i * 2 + 1);
                _indicesWrap.Add(i * 2 + 2);
                _indicesWrap.Add((i - 1) * 2 + 1);


                _indicesGround.Add(i * 2 + 1);
                _indicesGround.Add((i - 1) * 2 + 1);
                _indicesGround.Add(0);
            }
        }

        _mesh.Clear();
        // subMeshCount is set before SetTriangles so that submesh 1 exists to receive the floor.
        _mesh.subMeshCount = 2;
        _mesh.SetVertices(_vertices);
        _mesh.SetUVs(0, _uvs);
        _mesh.SetTriangles(_indicesWrap, 0);
        _mesh.SetTriangles(_indicesGround, 1);
        _mesh.RecalculateNormals();
    }


    private void OnWorldChanged(World world)
    {
        _matPropBlock.SetTexture("_TerrainTex", world.TerrainTexture);
        _matPropBlock.SetTexture("_HorizonTex", world.HorizonTexture);
    }
}
