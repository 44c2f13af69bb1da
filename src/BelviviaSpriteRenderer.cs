/*
 * Draws a sprite as a four-vertex quad on this object's MeshFilter and MeshRenderer, in edit mode
 * as well as in play mode. OnEnable prepares one reusable dynamic mesh and the two components,
 * adding the components when they are absent. Update compares the public sprite and material with
 * the copies kept from the last build. It calls UpdateMesh only when either reference has changed,
 * so the mesh is rebuilt once per change rather than every frame. UpdateMesh refills the mesh and
 * hands the sprite's texture to the renderer through a property block.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BelviviaSpriteRenderer : MonoBehaviour {

    public Sprite sprite;
    Sprite _sprite;


    public Material material;
    Material _material;

    Mesh _mesh;
    MeshFilter _meshFilter;
    MeshRenderer _meshRenderer;
    MaterialPropertyBlock _matPropBlock;
    // Use this for initialization
    void OnEnable()
    {
        InitProperties();
    }

    void InitProperties()
    {
        // The mesh is created once and survives disable and enable cycles. Its hide flags keep it
        // out of the scene file and the hierarchy, and it is marked dynamic because it is
        // rewritten whenever the sprite changes.
        if (_mesh == null)
        {
            _mesh = new Mesh();
            _mesh.name = "Sprite Mesh";
            _mesh.MarkDynamic();
            _mesh.hideFlags = HideFlags.HideAndDontSave;
        }

        _meshFilter = this.GetComponent<MeshFilter>();
        if (_meshFilter == null) { _meshFilter = this.gameObject.AddComponent<MeshFilter>(); }

        _meshRenderer = this.GetComponent<MeshRenderer>();
        if (_meshRenderer == null) { _meshRenderer = this.gameObject.AddComponent<MeshRenderer>(); }

        // These shadow and probe settings are reapplied on every enable, overriding whatever the
        // renderer was set to.
        _meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        _meshRenderer.receiveShadows = false;
        _meshRenderer.useLightProbes = false;
        _meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

        if (_matPropBlock == null) { _matPropBlock = new MaterialPropertyBlock(); }
        _meshFilter.sharedMesh = _mesh;
    }

    void Update()
    {
        bool updateMesh = false;

        if (_sprite != sprite)
        {
            _sprite = sprite;
            updateMesh = true;
        }

        if (_material != material)
        {
            _material = material;
            updateMesh = true;
        }


        if(updateMesh == true)
        {
            UpdateMesh();
        }
    }

    void UpdateMesh()
    {
        _mesh.Clear();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<Vector2> uv1 = new List<Vector2>();
        List<Color> color = new List<Color>();
        List<int> indices = new List<int>();

        // With no sprite the lists stay empty, so the mesh is cleared to nothing and only the
        // material is applied.
        if(sprite != null)
        {
            // Vertices run bottom-left, bottom-right, top-left, top-right. The triangles below,
            // (1,0,2) and (1,2,3), share the diagonal from vertex 1 to vertex 2.
            vertices.Add(new Vector3(sprite.bounds.min.x, sprite.bounds.min.y, 0.0f));
            vertices.Add(new Vector3(sprite.bounds.max.x, sprite.bounds.min.y, 0.0f));
            vertices.Add(new Vector3(sprite.bounds.min.x, sprite.bounds.max.y, 0.0f));
            vertices.Add(new Vector3(sprite.bounds.max.x, sprite.bounds.max.y, 0.0f));

            float width = sprite.texture.width;
            float height = sprite.texture.height;
            // The pixel rectangle is divided by the texture size. For example, a rect from (64,0)
            // to (128,32) on a 256x128 texture gives UVs from (0.25,0) to (0.5,0.25).
            Vector2 uv0 = new Vector2(sprite.textureRect.min.x / width, sprite.textureRect.min.y / height);
            Vector2 uv1_ = new Vector2(sprite.textureRect.max.x / width, sprite.textureRect.max.y / height);
            uv.Add(new Vector2(uv0.x, uv0.y));
            uv.Add(new Vector2(uv1_.x, uv0.y));
            uv.Add(new Vector2(uv0.x, uv1_.y));
            uv.Add(new Vector2(uv1_.x, uv1_.y));

            // The second UV channel spans 0 to 1 across the quad, wherever the sprite sits in its
            // texture.
            uv1.Add(new Vector2(0.0f, 0.0f));
            uv1.Add(new Vector2(1.0f, 0.0f));
            uv1.Add(new Vector2(0.0f, 1.0f));
            uv1.Add(new Vector2(1.0f, 1.0f));

            color.Add(Color.white);
            color.Add(Color.white);
            color.Add(Color.white);
            color.Add(Color.white);

            indices.Add(1);
            indices.Add(0);
            indices.Add(2);
            indices.Add(1);
            indices.Add(2);
            indices.Add(3);
        }

        _mesh.SetVertices(vertices);
        _mesh.SetUVs(0, uv);
        _mesh.SetUVs(1, uv1);
        _mesh.SetColors(color);
        _mesh.SetTriangles(indices, 0);
        _mesh.RecalculateBounds();


        _meshRenderer.material = material;
        // Reading the renderer's current block first keeps any other properties already on it when
        // _MainTex is written.
        _meshRenderer.GetPropertyBlock(_matPropBlock);
        if (sprite != null)
        {
            _matPropBlock.SetTexture("_MainTex", sprite.texture);
        }
        _meshRenderer.SetPropertyBlock(_matPropBlock);
    }
}
