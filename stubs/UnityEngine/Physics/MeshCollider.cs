// Stand-in for UnityEngine.MeshCollider (engine): the triangles of sharedMesh, baked into a tree when the mesh is assigned (or changes size).
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		[SerializeField]
		Mesh _sharedMesh;

		MeshColliderTree _tree;
		int _bakedVertexCount = -1;
		Bounds _bakedBounds;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set
			{
				_sharedMesh = value;
				_tree = null;
			}
		}

		internal MeshColliderTree Tree
		{
			get
			{
				if (_sharedMesh == null)
				{
					return null;
				}
				if (_tree == null || _bakedVertexCount != _sharedMesh.vertexCount || _bakedBounds != _sharedMesh.bounds)
				{
					_bakedVertexCount = _sharedMesh.vertexCount;
					_bakedBounds = _sharedMesh.bounds;
					_tree = MeshColliderTree.Build(_sharedMesh);
				}
				return _tree;
			}
		}

		internal override PhysicsShape GetShape()
		{
			return new PhysicsShape { kind = PhysicsShapeKind.Mesh, tree = Tree, frame = PhysicsFrame.Of(transform) };
		}
	}
}
