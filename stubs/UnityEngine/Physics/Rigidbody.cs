// Stand-in for UnityEngine.Rigidbody (engine): mass, drag, velocities and accumulated forces, integrated into the transform each fixed step.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2
	}

	public class Rigidbody : Component
	{
		const float MaxAngularVelocity = 7f; // Unity's default maxAngularVelocity

		[SerializeField]
		float _mass = 1f;
		[SerializeField]
		float _drag;
		[SerializeField]
		float _angularDrag = 0.05f;
		[SerializeField]
		bool _useGravity = true;
		[SerializeField]
		bool _isKinematic;
		[SerializeField]
		Vector3 _centerOfMass;
		[SerializeField]
		bool _centerOfMassSet;

		Vector3 _velocity, _angularVelocity;
		Vector3 _force, _impulse, _torque, _angularImpulse, _angularAcceleration, _angularVelocityChange;

		// Shape-derived mass properties, refreshed each step from the attached colliders.
		Vector3 _autoCenterOfMass;
		Vector3 _inertia = Vector3.one;
		bool _massPropsValid;

		public float mass
		{
			get { return _mass; }
			set { _mass = Mathf.Max(value, 1e-7f); }
		}

		public float drag { get { return _drag; } set { _drag = value; } }
		public float angularDrag { get { return _angularDrag; } set { _angularDrag = value; } }
		public bool useGravity { get { return _useGravity; } set { _useGravity = value; } }
		public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }
		public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }
		public Vector3 angularVelocity { get { return _angularVelocity; } set { _angularVelocity = value; } }

		public Vector3 centerOfMass
		{
			get
			{
				EnsureMassProps();
				return _centerOfMassSet ? _centerOfMass : _autoCenterOfMass;
			}
			set
			{
				_centerOfMass = value;
				_centerOfMassSet = true;
			}
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		/// <summary>
		/// Both moves change the transform at once; Unity's MovePosition and MoveRotation take
		/// effect during the next physics step instead.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: _force += force; break;
				case ForceMode.Acceleration: _force += force * _mass; break;
				case ForceMode.Impulse: _impulse += force; break;
				case ForceMode.VelocityChange: _impulse += force * _mass; break;
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			if (mode == ForceMode.Acceleration || mode == ForceMode.VelocityChange)
			{
				force *= _mass;
				mode = mode == ForceMode.Acceleration ? ForceMode.Force : ForceMode.Impulse;
			}
			AddForce(force, mode);
			Vector3 torque = Vector3.Cross(position - WorldCenterOfMass, force);
			if (mode == ForceMode.Force)
			{
				_torque += torque;
			}
			else
			{
				_angularImpulse += torque;
			}
		}

		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }

		// Acceleration and VelocityChange ignore the inertia, as they ignore mass for forces.
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: _torque += torque; break;
				case ForceMode.Acceleration: _angularAcceleration += torque; break;
				case ForceMode.Impulse: _angularImpulse += torque; break;
				case ForceMode.VelocityChange: _angularVelocityChange += torque; break;
			}
		}

		// The closest point on the bounding box of the attached colliders.
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			bool any = false;
			Bounds all = new Bounds();
			foreach (Collider c in Physics.AttachedColliders(this))
			{
				Bounds b = c.bounds;
				if (!any)
				{
					all = b;
					any = true;
				}
				else
				{
					all.Encapsulate(b);
				}
			}
			return any ? all.ClosestPoint(position) : transform.position;
		}

		internal Vector3 WorldCenterOfMass
		{
			get { return transform.position + transform.rotation * centerOfMass; }
		}

		internal bool IsDynamic { get { return !_isKinematic; } }

		internal Vector3 PointVelocity(Vector3 worldPoint)
		{
			return _velocity + Vector3.Cross(_angularVelocity, worldPoint - WorldCenterOfMass);
		}

		internal Vector3 InverseInertiaWorld(Vector3 v)
		{
			EnsureMassProps();
			Quaternion r = transform.rotation;
			Vector3 l = Quaternion.Inverse(r) * v;
			l = new Vector3(l.x / _inertia.x, l.y / _inertia.y, l.z / _inertia.z);
			return r * l;
		}

		// 1 / effective mass of the body at a point along a direction (0 for kinematic bodies).
		internal float InverseMassAt(Vector3 worldPoint, Vector3 dir)
		{
			if (_isKinematic)
			{
				return 0f;
			}
			Vector3 r = worldPoint - WorldCenterOfMass;
			Vector3 rn = Vector3.Cross(r, dir);
			return 1f / _mass + Vector3.Dot(rn, InverseInertiaWorld(rn));
		}

		internal void ApplyImpulseNow(Vector3 impulse, Vector3 worldPoint)
		{
			if (_isKinematic)
			{
				return;
			}
			_velocity += impulse / _mass;
			_angularVelocity += InverseInertiaWorld(Vector3.Cross(worldPoint - WorldCenterOfMass, impulse));
		}

		void EnsureMassProps()
		{
			if (!_massPropsValid)
			{
				UpdateMassProps(Physics.AttachedColliders(this));
			}
		}

		// Centre of mass and a box inertia from the attached solid colliders, in the body's space.
		internal void UpdateMassProps(List<Collider> attached)
		{
			_massPropsValid = true;
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector3 pos = transform.position;
			bool any = false;
			foreach (Collider c in attached)
			{
				if (c.isTrigger)
				{
					continue;
				}
				Vector3 wmin, wmax;
				PhysicsShape shape = c.GetShape();
				if (shape.kind == PhysicsShapeKind.Box)
				{
					for (int k = 0; k < 8; k++)
					{
						Vector3 l = inv * (shape.box.Corner(k) - pos);
						min = Vector3.Min(min, l);
						max = Vector3.Max(max, l);
					}
				}
				else
				{
					shape.MinMax(out wmin, out wmax);
					Vector3 l = inv * ((wmin + wmax) * 0.5f - pos);
					Vector3 h = (wmax - wmin) * 0.5f;
					min = Vector3.Min(min, l - h);
					max = Vector3.Max(max, l + h);
				}
				any = true;
			}
			if (!any)
			{
				_autoCenterOfMass = Vector3.zero;
				_inertia = Vector3.one * (0.1f * _mass);
				return;
			}
			// All solid colliders are treated as one uniform box over their joint bounds, while
			// Unity derives the centre and inertia from each collider's real shape. For example, a
			// sphere of radius 0.5 and mass 1 gets (1 + 1) / 12 ≈ 0.167 per axis here, but 2/5 ·
			// 0.25 = 0.1 in Unity.
			_autoCenterOfMass = (min + max) * 0.5f;
			Vector3 s = max - min;
			float k12 = _mass / 12f;
			_inertia = new Vector3(
				Mathf.Max(k12 * (s.y * s.y + s.z * s.z), 1e-6f),
				Mathf.Max(k12 * (s.x * s.x + s.z * s.z), 1e-6f),
				Mathf.Max(k12 * (s.x * s.x + s.y * s.y), 1e-6f));
		}

		/// <summary>
		/// This runs on every step for every non-kinematic body; nothing here lets a body fall
		/// asleep, as Unity does below its sleepThreshold.
		/// </summary>
		internal void Integrate(float dt, Vector3 gravity)
		{
			Vector3 com = centerOfMass;
			Quaternion rot = transform.rotation;
			Vector3 comWorld = transform.position + rot * com;

			_velocity += (_force / _mass + (_useGravity ? gravity : Vector3.zero)) * dt + _impulse / _mass;
			_angularVelocity += InverseInertiaWorld(_torque) * dt + _angularAcceleration * dt + InverseInertiaWorld(_angularImpulse) + _angularVelocityChange;
			ClearForces();

			_velocity *= Mathf.Clamp01(1f - _drag * dt);
			_angularVelocity *= Mathf.Clamp01(1f - _angularDrag * dt);
			if (_angularVelocity.magnitude > MaxAngularVelocity)
			{
				_angularVelocity = _angularVelocity.normalized * MaxAngularVelocity;
			}

			comWorld += _velocity * dt;
			float angle = _angularVelocity.magnitude * dt;
			if (angle > 1e-9f)
			{
				rot = Quaternion.Normalize(Quaternion.AngleAxis(angle * Mathf.Rad2Deg, _angularVelocity.normalized) * rot);
			}
			transform.rotation = rot;
			transform.position = comWorld - rot * com;
		}

		internal void ClearForces()
		{
			_force = _impulse = _torque = _angularImpulse = _angularAcceleration = _angularVelocityChange = Vector3.zero;
		}

		internal override void EngineEnable() { Physics.Register(this); }
		internal override void EngineDisable() { Physics.Unregister(this); }
		internal override void EngineDestroy() { Physics.Unregister(this); }
	}
}
