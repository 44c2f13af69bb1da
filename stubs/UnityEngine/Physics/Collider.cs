// Stand-in for UnityEngine.Collider (engine): base of the box, sphere, capsule and mesh colliders; enabled, trigger, material, world bounds.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		[SerializeField]
		bool _enabled = true;
		[SerializeField]
		bool _isTrigger;
		[SerializeField]
		PhysicMaterial _material;

		// Filled by the physics step for the colliders it simulates.
		internal Rigidbody _stepBody;
		internal PhysicsShape _stepShape;
		internal Vector3 _stepMin, _stepMax;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
				{
					return;
				}
				_enabled = value;
				RefreshState();
			}
		}

		internal override bool EngineEnabledSelf { get { return _enabled; } }

		public bool isTrigger
		{
			get { return _isTrigger; }
			set { _isTrigger = value; }
		}

		public PhysicMaterial sharedMaterial
		{
			get { return _material; }
			set { _material = value; }
		}

		public PhysicMaterial material
		{
			get { return _material; }
			set { _material = value; }
		}

		// The Rigidbody this collider moves with: the nearest one on its GameObject or above.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Vector3 min, max;
				GetShape().MinMax(out min, out max);
				Bounds b = new Bounds();
				b.SetMinMax(min, max);
				return b;
			}
		}

		internal abstract PhysicsShape GetShape();

		internal override void EngineEnable() { Physics.Register(this); }
		internal override void EngineDisable() { Physics.Unregister(this); }
		internal override void EngineDestroy() { Physics.Unregister(this); }
	}
}
