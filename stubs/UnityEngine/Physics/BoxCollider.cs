// Stand-in for UnityEngine.BoxCollider (engine): an oriented box given by centre and size in local space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		[SerializeField]
		Vector3 _center;
		[SerializeField]
		Vector3 _size = Vector3.one;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 size
		{
			get { return _size; }
			set { _size = value; }
		}

		internal override PhysicsShape GetShape()
		{
			return PhysicsShape.OfBox(Obb.From(PhysicsFrame.Of(transform), _center, _size));
		}
	}
}
