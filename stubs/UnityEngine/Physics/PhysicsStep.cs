// Stand-in for the UnityEngine physics simulation step (engine): integrates rigidbodies, finds contacts and triggers, pushes bodies apart, sends the messages.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Engine
	{
		static partial void StepPhysics(float dt) { Physics.Step(dt); }

		static partial void ResetPhysics() { Physics.ResetState(); }
	}

	public static partial class Physics
	{
		const float ContactMargin = 0.02f; // shapes this close count as touching
		const float Slop = 0.01f;          // penetration left alone, so resting contacts stay touching
		const int VelocityIterations = 4;

		struct PairKey
		{
			public Collider a, b;

			public PairKey(Collider x, Collider y)
			{
				// a fixed order, so the pair is the same whichever side was found first
				if (RuntimeHelpers.GetHashCode(x) <= RuntimeHelpers.GetHashCode(y)) { a = x; b = y; }
				else { a = y; b = x; }
			}
		}

		sealed class PairKeyComparer : IEqualityComparer<PairKey>
		{
			public bool Equals(PairKey p, PairKey q) { return ReferenceEquals(p.a, q.a) && ReferenceEquals(p.b, q.b); }
			public int GetHashCode(PairKey p) { return RuntimeHelpers.GetHashCode(p.a) * 31 + RuntimeHelpers.GetHashCode(p.b); }
		}

		sealed class Touch
		{
			public Collider c1, c2;
			public ContactPoint[] contacts1, contacts2;
			public Vector3 relativeVelocity1, impulse1;
		}

		static Dictionary<PairKey, Touch> _collisions = new Dictionary<PairKey, Touch>(new PairKeyComparer());
		static Dictionary<PairKey, Touch> _triggers = new Dictionary<PairKey, Touch>(new PairKeyComparer());
		static Dictionary<PairKey, Touch> _newCollisions = new Dictionary<PairKey, Touch>(new PairKeyComparer());
		static Dictionary<PairKey, Touch> _newTriggers = new Dictionary<PairKey, Touch>(new PairKeyComparer());
		static readonly List<PhysicsContact> _contacts = new List<PhysicsContact>();
		static readonly List<int> _triangles = new List<int>();
		static readonly List<PhysicsContact> _groups = new List<PhysicsContact>();
		static readonly List<int> _groupCounts = new List<int>();
		static readonly Dictionary<Rigidbody, List<Collider>> _attached = new Dictionary<Rigidbody, List<Collider>>();
		static readonly List<Collider> _dynamicColliders = new List<Collider>();
		static readonly List<Collider> _staticColliders = new List<Collider>();

		internal static void ResetState()
		{
			_colliders.Clear();
			_bodies.Clear();
			_collisions.Clear();
			_triggers.Clear();
			_attached.Clear();
		}

		internal static void Step(float dt)
		{
			Collider[] colliders = _colliders.ToArray();
			Rigidbody[] bodies = _bodies.ToArray();

			_attached.Clear();
			foreach (Rigidbody b in bodies)
			{
				_attached[b] = new List<Collider>();
			}
			foreach (Collider c in colliders)
			{
				Rigidbody body = c.attachedRigidbody;
				c._stepBody = body != null && _attached.ContainsKey(body) ? body : null;
				if (c._stepBody != null)
				{
					_attached[body].Add(c);
				}
			}

			foreach (Rigidbody b in bodies)
			{
				b.UpdateMassProps(_attached[b]);
				if (b.IsDynamic)
				{
					b.Integrate(dt, _gravity);
				}
				else
				{
					b.ClearForces();
				}
			}

			_dynamicColliders.Clear();
			_staticColliders.Clear();
			foreach (Collider c in colliders)
			{
				c._stepShape = c.GetShape();
				c._stepShape.MinMax(out c._stepMin, out c._stepMax);
				(c._stepBody != null ? _dynamicColliders : _staticColliders).Add(c);
			}

			_newCollisions.Clear();
			_newTriggers.Clear();
			for (int i = 0; i < _dynamicColliders.Count; i++)
			{
				Collider c1 = _dynamicColliders[i];
				for (int j = i + 1; j < _dynamicColliders.Count; j++)
				{
					if (_dynamicColliders[j]._stepBody != c1._stepBody)
					{
						TestPair(c1, _dynamicColliders[j]);
					}
				}
				foreach (Collider c2 in _staticColliders)
				{
					TestPair(c1, c2);
				}
			}

			SendMessages();
		}

		static void TestPair(Collider c1, Collider c2)
		{
			bool trigger = c1.isTrigger || c2.isTrigger;
			Rigidbody b1 = c1._stepBody, b2 = c2._stepBody;
			bool dyn1 = b1 != null && b1.IsDynamic, dyn2 = b2 != null && b2.IsDynamic;
			if (!trigger && !dyn1 && !dyn2)
			{
				return;
			}
			if (c1._stepMin.x > c2._stepMax.x + ContactMargin || c2._stepMin.x > c1._stepMax.x + ContactMargin ||
				c1._stepMin.y > c2._stepMax.y + ContactMargin || c2._stepMin.y > c1._stepMax.y + ContactMargin ||
				c1._stepMin.z > c2._stepMax.z + ContactMargin || c2._stepMin.z > c1._stepMax.z + ContactMargin)
			{
				return;
			}
			_contacts.Clear();
			Narrow(c1._stepShape, c2._stepShape, trigger ? 0f : ContactMargin, trigger, _contacts);
			if (_contacts.Count == 0)
			{
				return;
			}
			Touch touch = new Touch { c1 = c1, c2 = c2 };
			if (trigger)
			{
				_newTriggers[new PairKey(c1, c2)] = touch;
				return;
			}

			Vector3 p0 = _contacts[0].point;
			touch.relativeVelocity1 = Velocity(b2, p0) - Velocity(b1, p0);
			touch.impulse1 = Resolve(c1, c2, dyn1 ? b1 : null, dyn2 ? b2 : null);
			touch.contacts1 = new ContactPoint[_contacts.Count];
			touch.contacts2 = new ContactPoint[_contacts.Count];
			for (int k = 0; k < _contacts.Count; k++)
			{
				touch.contacts1[k] = new ContactPoint(_contacts[k].point, _contacts[k].normal, c1, c2);
				touch.contacts2[k] = new ContactPoint(_contacts[k].point, -_contacts[k].normal, c2, c1);
			}
			_newCollisions[new PairKey(c1, c2)] = touch;
		}

		static Vector3 Velocity(Rigidbody b, Vector3 p) { return b != null ? b.PointVelocity(p) : Vector3.zero; }

		// Cancels the approaching velocity at each contact (with bounce and friction from the materials),
		// then moves the bodies apart; returns the impulse given to the first body.
		static Vector3 Resolve(Collider c1, Collider c2, Rigidbody b1, Rigidbody b2)
		{
			if (b1 == null && b2 == null)
			{
				return Vector3.zero;
			}
			PhysicMaterial m1 = c1.sharedMaterial, m2 = c2.sharedMaterial;
			// Bounciness and dynamic friction are always averaged, and staticFriction is ignored;
			// Unity picks the combine from each material's bounceCombine and frictionCombine, with
			// Average only as the default. A missing material counts as Unity's default one: 0
			// bounce and 0.6 friction.
			float bounce = ((m1 != null ? m1.bounciness : 0f) + (m2 != null ? m2.bounciness : 0f)) * 0.5f;
			float friction = ((m1 != null ? m1.dynamicFriction : 0.6f) + (m2 != null ? m2.dynamicFriction : 0.6f)) * 0.5f;
			// Contacts sharing a normal act as one at their centre, so a flat hit does not spin the body.
			_groups.Clear();
			foreach (PhysicsContact c in _contacts)
			{
				if (c.depth <= 0f)
				{
					continue;
				}
				int g = 0;
				while (g < _groups.Count && Vector3.Dot(_groups[g].normal, c.normal) < 0.95f)
				{
					g++;
				}
				if (g == _groups.Count)
				{
					_groups.Add(new PhysicsContact { normal = c.normal });
					_groupCounts.Add(0);
				}
				PhysicsContact group = _groups[g];
				group.point += c.point;
				group.depth = Mathf.Max(group.depth, c.depth);
				_groups[g] = group;
				_groupCounts[g]++;
			}
			for (int g = 0; g < _groups.Count; g++)
			{
				PhysicsContact group = _groups[g];
				group.point /= _groupCounts[g];
				_groups[g] = group;
			}
			_groupCounts.Clear();
			// Against the ground and walls, then each contact on its own: the centre of a group can't
			// stop a spin, so a box rocking on its corners would never come to rest.
			foreach (PhysicsContact c in _contacts)
			{
				if (c.depth > 0f && (b1 == null || b2 == null))
				{
					_groups.Add(c);
				}
			}

			Vector3 total = Vector3.zero;
			for (int it = 0; it < VelocityIterations; it++)
			{
				foreach (PhysicsContact c in _groups)
				{
					Vector3 n = c.normal, p = c.point;
					float k = InverseMass(b1, p, n) + InverseMass(b2, p, n);
					if (k <= 0f)
					{
						continue;
					}
					Vector3 rel = Velocity(b1, p) - Velocity(b2, p);
					float vn = Vector3.Dot(rel, n);
					if (vn >= 0f)
					{
						continue;
					}
					// Bounce applies only when the contact closes faster than the fixed 1 unit per
					// second; Unity reads Physics.bounceThreshold instead, which defaults to 2.
					float e = it == 0 && vn < -1f ? bounce : 0f;
					float j = -(1f + e) * vn / k;
					Apply(b1, b2, n * j, p, ref total);

					rel = Velocity(b1, p) - Velocity(b2, p);
					Vector3 vt = rel - n * Vector3.Dot(rel, n);
					float vtm = vt.magnitude;
					if (vtm > 1e-5f)
					{
						Vector3 t = vt / vtm;
						float kt = InverseMass(b1, p, t) + InverseMass(b2, p, t);
						float jt = Mathf.Min(vtm / kt, friction * j);
						Apply(b1, b2, -t * jt, p, ref total);
					}
				}
			}

			float w1 = b1 != null ? 1f / b1.mass : 0f, w2 = b2 != null ? 1f / b2.mass : 0f;
			Vector3 moved = Vector3.zero;
			foreach (PhysicsContact c in _contacts)
			{
				float remaining = c.depth - Vector3.Dot(moved, c.normal);
				if (remaining > Slop)
				{
					moved += c.normal * ((remaining - Slop) * 0.8f);
				}
			}
			if (moved != Vector3.zero)
			{
				if (b1 != null) b1.transform.position += moved * (w1 / (w1 + w2));
				if (b2 != null) b2.transform.position -= moved * (w2 / (w1 + w2));
			}
			return total;
		}

		static float InverseMass(Rigidbody b, Vector3 p, Vector3 n) { return b != null ? b.InverseMassAt(p, n) : 0f; }

		static void Apply(Rigidbody b1, Rigidbody b2, Vector3 impulse, Vector3 p, ref Vector3 total)
		{
			if (b1 != null) b1.ApplyImpulseNow(impulse, p);
			if (b2 != null) b2.ApplyImpulseNow(-impulse, p);
			total += impulse;
		}

		// Contacts between two world shapes; normals push s1 away from s2. A trigger test stops at the first contact.
		static void Narrow(in PhysicsShape s1, in PhysicsShape s2, float margin, bool firstOnly, List<PhysicsContact> outContacts)
		{
			// Two mesh colliders never give contacts here; Unity collides two MeshColliders when
			// at least one of them is convex.
			if (s1.kind == PhysicsShapeKind.Mesh && s2.kind == PhysicsShapeKind.Mesh)
			{
				return;
			}
			if (s1.kind == PhysicsShapeKind.Mesh)
			{
				int before = outContacts.Count;
				Narrow(s2, s1, margin, firstOnly, outContacts);
				Negate(outContacts, before);
				return;
			}
			switch (s2.kind)
			{
				case PhysicsShapeKind.Box:
					if (s1.kind == PhysicsShapeKind.Box)
					{
						PhysicsGeometry.BoxBox(s1.box, s2.box, margin, outContacts);
					}
					else
					{
						// BoxCapsule pushes the box; turn its normals to push the capsule.
						int before = outContacts.Count;
						PhysicsGeometry.BoxCapsule(s2.box, s1.capsule, margin, outContacts);
						Negate(outContacts, before);
					}
					return;
				case PhysicsShapeKind.Capsule:
					if (s1.kind == PhysicsShapeKind.Box) PhysicsGeometry.BoxCapsule(s1.box, s2.capsule, margin, outContacts);
					else PhysicsGeometry.CapsuleCapsule(s1.capsule, s2.capsule, margin, outContacts);
					return;
				default:
					MeshContacts(s1, s2, margin, firstOnly, outContacts);
					return;
			}
		}

		static void Negate(List<PhysicsContact> contacts, int from)
		{
			for (int i = from; i < contacts.Count; i++)
			{
				PhysicsContact c = contacts[i];
				c.normal = -c.normal;
				contacts[i] = c;
			}
		}

		static void MeshContacts(in PhysicsShape s1, in PhysicsShape mesh, float margin, bool firstOnly, List<PhysicsContact> outContacts)
		{
			if (mesh.tree == null || mesh.tree.Count == 0)
			{
				return;
			}
			Vector3 wmin, wmax;
			s1.MinMax(out wmin, out wmax);
			Vector3 m = new Vector3(margin, margin, margin);
			wmin -= m;
			wmax += m;
			Vector3 lmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), lmax = -lmin;
			for (int i = 0; i < 8; i++)
			{
				Vector3 l = mesh.frame.InversePoint(new Vector3((i & 1) != 0 ? wmax.x : wmin.x, (i & 2) != 0 ? wmax.y : wmin.y, (i & 4) != 0 ? wmax.z : wmin.z));
				lmin = Vector3.Min(lmin, l);
				lmax = Vector3.Max(lmax, l);
			}
			_triangles.Clear();
			mesh.tree.Query(lmin, lmax, _triangles);
			foreach (int tri in _triangles)
			{
				Vector3 a = mesh.frame.Point(mesh.tree.A[tri]), b = mesh.frame.Point(mesh.tree.B[tri]), c = mesh.frame.Point(mesh.tree.C[tri]);
				bool hit = s1.kind == PhysicsShapeKind.Box
					? PhysicsGeometry.BoxTriangle(s1.box, a, b, c, margin, outContacts)
					: PhysicsGeometry.CapsuleTriangle(s1.capsule, a, b, c, margin, outContacts);
				if (hit && firstOnly)
				{
					return;
				}
			}
		}

		static void SendMessages()
		{
			foreach (KeyValuePair<PairKey, Touch> pair in _collisions)
			{
				if (!_newCollisions.ContainsKey(pair.Key))
				{
					Touch t = pair.Value;
					if (t.c1 != null && t.c2 != null)
					{
						Vector3 rel = Velocity(t.c2._stepBody, t.c1.transform.position) - Velocity(t.c1._stepBody, t.c1.transform.position);
						SendCollision(t.c1, t.c2, "OnCollisionExit", new ContactPoint[0], rel, Vector3.zero);
						SendCollision(t.c2, t.c1, "OnCollisionExit", new ContactPoint[0], -rel, Vector3.zero);
					}
				}
			}
			foreach (KeyValuePair<PairKey, Touch> pair in _triggers)
			{
				if (!_newTriggers.ContainsKey(pair.Key))
				{
					Touch t = pair.Value;
					if (t.c1 != null && t.c2 != null && t.c1.enabled && t.c2.enabled)
					{
						SendTrigger(t.c1, t.c2, "OnTriggerExit");
					}
				}
			}
			foreach (KeyValuePair<PairKey, Touch> pair in _newCollisions)
			{
				Touch t = pair.Value;
				string method = _collisions.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter";
				SendCollision(t.c1, t.c2, method, t.contacts1, t.relativeVelocity1, t.impulse1);
				SendCollision(t.c2, t.c1, method, t.contacts2, -t.relativeVelocity1, -t.impulse1);
			}
			// Only the entry message is sent here. OnTriggerStay is never sent, whereas Unity
			// sends it every physics step for each trigger pair that still overlaps.
			foreach (KeyValuePair<PairKey, Touch> pair in _newTriggers)
			{
				if (!_triggers.ContainsKey(pair.Key))
				{
					SendTrigger(pair.Value.c1, pair.Value.c2, "OnTriggerEnter");
				}
			}
			Dictionary<PairKey, Touch> swap = _collisions;
			_collisions = _newCollisions;
			_newCollisions = swap;
			swap = _triggers;
			_triggers = _newTriggers;
			_newTriggers = swap;
		}

		// Collision messages go to the Rigidbody's GameObject (the collider's own when it has none).
		static void SendCollision(Collider self, Collider other, string method, ContactPoint[] contacts, Vector3 relativeVelocity, Vector3 impulse)
		{
			if (self == null || other == null)
			{
				return;
			}
			GameObject target = self._stepBody != null ? self._stepBody.gameObject : self.gameObject;
			if (target != null && target.activeInHierarchy)
			{
				Engine.SendMessage(target, method, new Collision(other, other._stepBody, contacts, relativeVelocity, impulse));
			}
		}

		// Trigger messages go to both colliders' GameObjects and to their Rigidbodies' GameObjects.
		static void SendTrigger(Collider c1, Collider c2, string method)
		{
			SendTriggerTo(c1, c2, method);
			SendTriggerTo(c2, c1, method);
		}

		static void SendTriggerTo(Collider self, Collider other, string method)
		{
			if (self == null || other == null)
			{
				return;
			}
			GameObject go = self.gameObject;
			if (go != null && go.activeInHierarchy)
			{
				Engine.SendMessage(go, method, other);
			}
			if (self._stepBody != null && self._stepBody.gameObject != go && self._stepBody.gameObject.activeInHierarchy)
			{
				Engine.SendMessage(self._stepBody.gameObject, method, other);
			}
		}
	}
}
