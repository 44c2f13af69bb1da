// Stand-in for UnityEngine.Physics (engine): gravity and raycasts against the live colliders (layer masks honoured, triggers ignored).
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		static Vector3 _gravity = new Vector3(0f, -9.81f, 0f);

		// Live (active and enabled) colliders and rigidbodies, kept by their EngineEnable/EngineDisable hooks.
		static readonly List<Collider> _colliders = new List<Collider>();
		static readonly List<Rigidbody> _bodies = new List<Rigidbody>();

		public static Vector3 gravity
		{
			get { return _gravity; }
			set { _gravity = value; }
		}

		/// <summary>
		/// Only the overloads with an out RaycastHit exist here; Unity also has ones without it and
		/// ones taking a QueryTriggerInteraction.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastIgnoring(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, null);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastIgnoring(origin, direction, out hitInfo, maxDistance, layerMask, null);
		}

		// A raycast that skips the colliders of one Rigidbody (a wheel skips its own car).
		internal static bool RaycastIgnoring(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Rigidbody ignore)
		{
			hitInfo = new RaycastHit();
			float len = direction.magnitude;
			if (len < 1e-9f || maxDistance < 0f)
			{
				return false;
			}
			Vector3 d = direction / len;
			float best = maxDistance;
			bool found = false;
			for (int i = 0; i < _colliders.Count; i++)
			{
				Collider c = _colliders[i];
				// Triggers are always skipped, unlike Unity, whose raycasts hit triggers by
				// default since queriesHitTriggers starts on.
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				if (ignore != null && c.attachedRigidbody == ignore)
				{
					continue;
				}
				float t;
				Vector3 n;
				if (c.GetShape().Raycast(origin, d, best, out t, out n) && t <= best)
				{
					best = t;
					hitInfo = new RaycastHit(origin + d * t, n, t, c);
					found = true;
				}
			}
			return found;
		}

		internal static void Register(Collider c)
		{
			if (!_colliders.Contains(c))
			{
				_colliders.Add(c);
			}
		}

		internal static void Unregister(Collider c) { _colliders.Remove(c); }

		internal static void Register(Rigidbody b)
		{
			if (!_bodies.Contains(b))
			{
				_bodies.Add(b);
			}
		}

		internal static void Unregister(Rigidbody b) { _bodies.Remove(b); }

		internal static List<Collider> AttachedColliders(Rigidbody body)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in _colliders)
			{
				if (c.attachedRigidbody == body)
				{
					result.Add(c);
				}
			}
			return result;
		}
	}
}
