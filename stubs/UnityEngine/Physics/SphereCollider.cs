// Stand-in for UnityEngine.SphereCollider (engine): a sphere given by centre and radius in local space.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		[SerializeField]
		Vector3 _center;
		[SerializeField]
		float _radius = 0.5f;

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

		internal override PhysicsShape GetShape()
		{
			PhysicsFrame f = PhysicsFrame.Of(transform);
			float scale = Mathf.Max(f.x.magnitude, Mathf.Max(f.y.magnitude, f.z.magnitude));
			Vector3 c = f.Point(_center);
			return PhysicsShape.OfCapsule(new Capsule { a = c, b = c, r = Mathf.Abs(_radius) * scale });
		}
	}
}
