/*
 * Picks one of several meshes for this object's MeshFilter each frame, by the main camera's
 * distance. The distance is measured to this object's position or, when a parent renderer is set,
 * to the nearest point of that renderer's bounds. SetMesh fills the local meshes and thresholds,
 * and LOD indices beyond the local list are looked up through lodGroup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter))]
public class MeshLODSelector : MonoBehaviour
{
    public MeshLODGroup lodGroup;
    Camera _camera;
    MeshFilter _meshFilter;
    [SerializeField] Renderer _parentRenderer;
    [SerializeField] Bounds _parentBounds;
    [SerializeField] float _distance;
    [SerializeField] List<Mesh> _meshes = new List<Mesh>();
    public List<float> distances = new List<float>();

    public List<Mesh> Meshes
    {
        get { return _meshes; }
    }
    public Renderer ParentRenderer
    {
        get { return _parentRenderer; }
        set { _parentRenderer = value; }
    }

    void Start()
    {
        _meshFilter = GetComponent<MeshFilter>();
    }

    public void Update()
    {
        _camera = Camera.main;
        // Without a main camera the current mesh is left unchanged.
        if (_camera == null) 
        { return; }

        Vector3 pos = transform.position;
        Vector3 camPos = _camera.transform.position;

        if (_parentRenderer != null)
        {
            _parentBounds = _parentRenderer.bounds;
            pos = _parentBounds.ClosestPoint(camPos);
        }

        _distance = (pos - camPos).magnitude;


        // lod becomes one past the last threshold that is smaller than the distance. With
        // distances [10, 20], a distance of 15 gives 1 and 25 gives 2.
        int lod = 0;
        for(int i = 0; i < distances.Count; i++)
        {
            if (distances[i] < _distance)
            {
                lod = i + 1;
            }
        }


        Mesh mesh = GetLOD(lod);

        if (_meshFilter != null)
        {
            _meshFilter.sharedMesh = mesh;
        }
    }

    public Mesh GetLOD(int ix)
    {
        Mesh mesh = null;
        // A null result, whether from padding, from lodGroup or from neither source, clears the
        // MeshFilter's mesh in Update.
        if (ix < _meshes.Count)
        {
            mesh = _meshes[ix];
        }
        else if(lodGroup != null)
        {
            mesh = lodGroup.GetMeshLOD(ix);
        }
        return mesh;
    }

    public void Clear()
    {
        lodGroup = null;
        _meshes.Clear();
        distances.Clear();
    }

    public void SetMesh(Mesh mesh, int lod, float distance)
    {
        // Both lists are padded, with null meshes and 0 thresholds, up to the requested index, so
        // LODs can be set in any order.
        while(_meshes.Count - 1 < lod)
        {
            _meshes.Add(null);
        }

        while(distances.Count - 1 < lod)
        {
            distances.Add(0.0f);
        }

        _meshes[lod] = mesh;
        distances[lod] = distance;
    }
}
