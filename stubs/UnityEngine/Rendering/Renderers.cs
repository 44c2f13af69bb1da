// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer, TrailRenderer and MeshFilter (engine): they keep what is set; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool receiveShadows = true;
		public bool useLightProbes = true;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

		[SerializeField] Material _sharedMaterial;
		[System.NonSerialized] bool _materialInstanced;
		[System.NonSerialized] MaterialPropertyBlock _propertyBlock;

		public bool isVisible => enabled && gameObject.activeInHierarchy;

		public Material sharedMaterial
		{
			get { return _sharedMaterial; }
			set { _sharedMaterial = value; _materialInstanced = false; }
		}

		// Like Unity: the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!_materialInstanced && _sharedMaterial != null)
				{
					_sharedMaterial = new Material(_sharedMaterial);
					_materialInstanced = true;
				}
				return _sharedMaterial;
			}
			set
			{
				_sharedMaterial = value;
				_materialInstanced = true;
			}
		}

		// World-space box of what the renderer draws: the mesh bounds for a mesh, else the position.
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (_propertyBlock != null)
				dest.CopyFrom(_propertyBlock);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				_propertyBlock = null;
				return;
			}
			_propertyBlock = new MaterialPropertyBlock();
			_propertyBlock.CopyFrom(properties);
		}
	}

	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
					return base.bounds;
				var local = filter.sharedMesh.bounds;
				var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					var corner = new Vector3(
						(i & 1) == 0 ? local.min.x : local.max.x,
						(i & 2) == 0 ? local.min.y : local.max.y,
						(i & 4) == 0 ? local.min.z : local.max.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh _sharedMesh;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set { _sharedMesh = value; }
		}

		// Unity gives the filter its own mesh when there is none; the stand-in shares one mesh object.
		public Mesh mesh
		{
			get
			{
				if (_sharedMesh == null)
					_sharedMesh = new Mesh();
				return _sharedMesh;
			}
			set { _sharedMesh = value; }
		}
	}
}
