// Stand-in for UnityEngine.Collision and ContactPoint (engine): a collision as seen by one side (normals point towards that side).
namespace UnityEngine
{
	public struct ContactPoint
	{
		Vector3 _point, _normal;
		Collider _thisCollider, _otherCollider;

		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			_point = point;
			_normal = normal;
			_thisCollider = thisCollider;
			_otherCollider = otherCollider;
		}

		public Vector3 point { get { return _point; } }
		public Vector3 normal { get { return _normal; } }
		public Collider thisCollider { get { return _thisCollider; } }
		public Collider otherCollider { get { return _otherCollider; } }
	}

	public class Collision
	{
		readonly Collider _collider;
		readonly Rigidbody _rigidbody;
		readonly ContactPoint[] _contacts;
		readonly Vector3 _relativeVelocity, _impulse;

		internal Collision(Collider other, Rigidbody otherBody, ContactPoint[] contacts, Vector3 relativeVelocity, Vector3 impulse)
		{
			_collider = other;
			_rigidbody = otherBody;
			_contacts = contacts;
			_relativeVelocity = relativeVelocity;
			_impulse = impulse;
		}

		public Collider collider { get { return _collider; } }
		public Rigidbody rigidbody { get { return _rigidbody; } }
		public ContactPoint[] contacts { get { return _contacts; } }
		// The other body's velocity relative to this one.
		public Vector3 relativeVelocity { get { return _relativeVelocity; } }
		// The impulse the contact applied to this side.
		public Vector3 impulse { get { return _impulse; } }
		public Transform transform { get { return _rigidbody != null ? _rigidbody.transform : _collider.transform; } }
		public GameObject gameObject { get { return _rigidbody != null ? _rigidbody.gameObject : _collider.gameObject; } }
	}
}
