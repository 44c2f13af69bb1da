// Stand-in for UnityEngine.CapsuleCollider (engine): centre, radius, height and axis direction (0 x, 1 y, 2 z) in local space.
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		[SerializeField]
		Vector3 _center;
		[SerializeField]
		float _radius = 0.5f;
		[SerializeField]
		float _height = 2f;
		[SerializeField]
		int _direction = 1;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public float radius
		{
			get { return _radius; }
			set { _radius = value; }
		}

		public float height
		{
			get { return _height; }
			set { _height = value; }
		}

		public int direction
		{
			get { return _direction; }
			set { _direction = value; }
		}

		internal override PhysicsShape GetShape()
		{
			PhysicsFrame f = PhysicsFrame.Of(transform);
			Vector3 axis = _direction == 0 ? f.x : (_direction == 2 ? f.z : f.y);
			Vector3 other1 = _direction == 0 ? f.y : f.x;
			Vector3 other2 = _direction == 2 ? f.y : f.z;
			float r = Mathf.Abs(_radius) * Mathf.Max(other1.magnitude, other2.magnitude);
			float halfLength = Mathf.Max(Mathf.Abs(_height) * axis.magnitude * 0.5f - r, 0f);
			Vector3 c = f.Point(_center);
			Vector3 dir = axis.normalized;
			return PhysicsShape.OfCapsule(new Capsule { a = c - dir * halfLength, b = c + dir * halfLength, r = r });
		}
	}
}
