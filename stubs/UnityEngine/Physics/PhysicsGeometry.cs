// Stand-in support for the UnityEngine physics stand-in (no Unity counterpart): world shapes, ray and contact tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// An affine frame (origin and scaled axes) that maps a collider's local space to the world.
	internal struct PhysicsFrame
	{
		public Vector3 o, x, y, z;

		public static PhysicsFrame Of(Transform t)
		{
			PhysicsFrame f;
			f.o = t.TransformPoint(Vector3.zero);
			f.x = t.TransformVector(Vector3.right);
			f.y = t.TransformVector(Vector3.up);
			f.z = t.TransformVector(Vector3.forward);
			return f;
		}

		public Vector3 Point(Vector3 v) { return o + x * v.x + y * v.y + z * v.z; }

		public Vector3 InversePoint(Vector3 p) { return InverseVector(p - o); }

		public Vector3 InverseVector(Vector3 v)
		{
			Vector3 yz = Vector3.Cross(y, z);
			float det = Vector3.Dot(x, yz);
			if (Mathf.Abs(det) < 1e-12f)
			{
				return Vector3.zero;
			}
			return new Vector3(Vector3.Dot(v, yz), Vector3.Dot(v, Vector3.Cross(z, x)), Vector3.Dot(v, Vector3.Cross(x, y))) / det;
		}
	}

	internal struct Obb
	{
		public Vector3 c, x, y, z; // centre and unit axes
		public Vector3 e;          // half extents along x, y, z

		public static Obb From(PhysicsFrame f, Vector3 localCenter, Vector3 localSize)
		{
			Obb b;
			b.c = f.Point(localCenter);
			Vector3 ax = f.x * localSize.x, ay = f.y * localSize.y, az = f.z * localSize.z;
			b.e = new Vector3(ax.magnitude * 0.5f, ay.magnitude * 0.5f, az.magnitude * 0.5f);
			b.x = Dir(ax, f.x); b.y = Dir(ay, f.y); b.z = Dir(az, f.z);
			return b;
		}

		static Vector3 Dir(Vector3 v, Vector3 fallback)
		{
			float m = v.magnitude;
			if (m > 1e-9f) return v / m;
			m = fallback.magnitude;
			return m > 1e-9f ? fallback / m : Vector3.up;
		}

		public Vector3 Axis(int i) { return i == 0 ? x : (i == 1 ? y : z); }
		public float Ext(int i) { return i == 0 ? e.x : (i == 1 ? e.y : e.z); }

		public float Radius(Vector3 n)
		{
			return e.x * Mathf.Abs(Vector3.Dot(n, x)) + e.y * Mathf.Abs(Vector3.Dot(n, y)) + e.z * Mathf.Abs(Vector3.Dot(n, z));
		}

		public Vector3 Local(Vector3 p)
		{
			Vector3 d = p - c;
			return new Vector3(Vector3.Dot(d, x), Vector3.Dot(d, y), Vector3.Dot(d, z));
		}

		public Vector3 Closest(Vector3 p)
		{
			Vector3 l = Local(p);
			return c + x * Mathf.Clamp(l.x, -e.x, e.x) + y * Mathf.Clamp(l.y, -e.y, e.y) + z * Mathf.Clamp(l.z, -e.z, e.z);
		}

		public bool Contains(Vector3 p, float slack)
		{
			Vector3 l = Local(p);
			return Mathf.Abs(l.x) <= e.x + slack && Mathf.Abs(l.y) <= e.y + slack && Mathf.Abs(l.z) <= e.z + slack;
		}

		public Vector3 Corner(int i)
		{
			return c + x * ((i & 1) != 0 ? e.x : -e.x) + y * ((i & 2) != 0 ? e.y : -e.y) + z * ((i & 4) != 0 ? e.z : -e.z);
		}

		public void MinMax(out Vector3 min, out Vector3 max)
		{
			Vector3 r = new Vector3(Radius(Vector3.right), Radius(Vector3.up), Radius(Vector3.forward));
			min = c - r;
			max = c + r;
		}
	}

	internal struct Capsule
	{
		public Vector3 a, b; // segment ends (equal for a sphere)
		public float r;
	}

	internal struct PhysicsContact
	{
		public Vector3 point;
		public Vector3 normal; // pushes the first shape away from the second
		public float depth;    // negative when the shapes are apart by less than the margin
	}

	internal static class PhysicsGeometry
	{
		public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float l2 = ab.sqrMagnitude;
			if (l2 < 1e-12f) return a;
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
			return a + ab * t;
		}

		public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
			float s, t;
			if (a < 1e-12f && e < 1e-12f)
			{
				c1 = p1; c2 = p2; return;
			}
			if (a < 1e-12f)
			{
				s = 0f; t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e < 1e-12f)
				{
					t = 0f; s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2);
					float denom = a * e - b * b;
					s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f) return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}

		// Ray tests: d is a unit direction; a ray that starts inside a solid shape does not hit it.
		public static bool RayBox(Vector3 o, Vector3 d, in Obb box, float max, out float t, out Vector3 n)
		{
			t = 0f; n = Vector3.zero;
			Vector3 lo = box.Local(o);
			Vector3 ld = new Vector3(Vector3.Dot(d, box.x), Vector3.Dot(d, box.y), Vector3.Dot(d, box.z));
			if (Mathf.Abs(lo.x) < box.e.x && Mathf.Abs(lo.y) < box.e.y && Mathf.Abs(lo.z) < box.e.z) return false;
			float tmin = 0f, tmax = max;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float oi = lo[i], di = ld[i], ei = box.Ext(i);
				if (Mathf.Abs(di) < 1e-12f)
				{
					if (oi < -ei || oi > ei) return false;
					continue;
				}
				float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
				float s = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0) return false;
			t = tmin;
			n = box.Axis(axis) * sign;
			return true;
		}

		public static bool RayCapsule(Vector3 o, Vector3 d, in Capsule cap, float max, out float t, out Vector3 n)
		{
			t = 0f; n = Vector3.zero;
			float r2 = cap.r * cap.r;
			if ((ClosestOnSegment(cap.a, cap.b, o) - o).sqrMagnitude < r2) return false;
			Vector3 ba = cap.b - cap.a, oa = o - cap.a;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
			float rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
			float best = float.PositiveInfinity;
			float qa = baba - bard * bard;
			if (qa > 1e-12f)
			{
				float qb = baba * rdoa - baoa * bard;
				float qc = baba * oaoa - baoa * baoa - r2 * baba;
				float h = qb * qb - qa * qc;
				if (h >= 0f)
				{
					float tt = (-qb - Mathf.Sqrt(h)) / qa;
					float y = baoa + tt * bard;
					if (tt >= 0f && y > 0f && y < baba) best = tt;
				}
			}
			if (float.IsPositiveInfinity(best))
			{
				// the end spheres
				for (int k = 0; k < 2; k++)
				{
					Vector3 oc = o - (k == 0 ? cap.a : cap.b);
					float b2 = Vector3.Dot(d, oc), c2 = Vector3.Dot(oc, oc) - r2;
					float h2 = b2 * b2 - c2;
					if (h2 < 0f) continue;
					float tt = -b2 - Mathf.Sqrt(h2);
					if (tt >= 0f && tt < best) best = tt;
				}
			}
			if (float.IsPositiveInfinity(best) || best > max) return false;
			t = best;
			Vector3 p = o + d * t;
			n = (p - ClosestOnSegment(cap.a, cap.b, p)).normalized;
			return true;
		}

		// Front faces only (Unity's queriesHitBackfaces is off by default): clockwise as seen by the ray.
		public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
		{
			t = 0f;
			Vector3 e1 = b - a, e2 = c - a;
			Vector3 n = Vector3.Cross(e1, e2);
			if (Vector3.Dot(d, n) >= 0f) return false;
			Vector3 p = Vector3.Cross(d, e2);
			float det = Vector3.Dot(e1, p);
			if (Mathf.Abs(det) < 1e-14f) return false;
			float inv = 1f / det;
			Vector3 s = o - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0f || u > 1f) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(d, q) * inv;
			if (v < 0f || u + v > 1f) return false;
			t = Vector3.Dot(e2, q) * inv;
			return t >= 0f;
		}

		// Contact tests. Each returns true when the shapes are within `margin` of each other and adds
		// contacts whose normal pushes the first shape away from the second.
		public static bool BoxBox(in Obb A, in Obb B, float margin, List<PhysicsContact> outContacts)
		{
			Vector3 d = A.c - B.c;
			float bestOverlap = float.PositiveInfinity;
			Vector3 bestAxis = Vector3.up;
			for (int i = 0; i < 15; i++)
			{
				Vector3 axis;
				if (i < 3) axis = A.Axis(i);
				else if (i < 6) axis = B.Axis(i - 3);
				else
				{
					axis = Vector3.Cross(A.Axis((i - 6) / 3), B.Axis((i - 6) % 3));
					float m = axis.magnitude;
					if (m < 1e-4f) continue;
					axis /= m;
				}
				float dist = Vector3.Dot(d, axis);
				float overlap = A.Radius(axis) + B.Radius(axis) - Mathf.Abs(dist);
				if (overlap < -margin) return false;
				// prefer face axes over edge axes when nearly equal
				if (overlap < bestOverlap - (i < 6 ? 0f : 1e-3f))
				{
					bestOverlap = overlap;
					bestAxis = dist < 0f ? -axis : axis;
				}
			}
			int before = outContacts.Count;
			for (int k = 0; k < 8; k++)
			{
				Vector3 p = A.Corner(k);
				if (B.Contains(p, margin)) outContacts.Add(new PhysicsContact { point = p, normal = bestAxis, depth = bestOverlap });
				p = B.Corner(k);
				if (A.Contains(p, margin)) outContacts.Add(new PhysicsContact { point = p, normal = bestAxis, depth = bestOverlap });
			}
			if (outContacts.Count == before)
			{
				Vector3 pa = A.c - bestAxis * A.Radius(bestAxis);
				Vector3 pb = B.c + bestAxis * B.Radius(bestAxis);
				Vector3 mid = (A.Closest(pb) + B.Closest(pa)) * 0.5f;
				outContacts.Add(new PhysicsContact { point = mid, normal = bestAxis, depth = bestOverlap });
			}
			return true;
		}

		public static bool BoxCapsule(in Obb A, in Capsule B, float margin, List<PhysicsContact> outContacts)
		{
			// alternate closest points between the segment and the box
			Vector3 p = ClosestOnSegment(B.a, B.b, A.c);
			Vector3 q = A.Closest(p);
			for (int k = 0; k < 4; k++)
			{
				p = ClosestOnSegment(B.a, B.b, q);
				q = A.Closest(p);
			}
			Vector3 diff = q - p;
			float dist = diff.magnitude;
			if (dist > B.r + margin) return false;
			Vector3 n;
			float depth;
			if (dist > 1e-5f)
			{
				n = diff / dist; // from the capsule towards the box
				depth = B.r - dist;
			}
			else
			{
				// segment point inside the box: leave through the nearest face
				Vector3 l = A.Local(p);
				int axis = 0;
				float best = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float gap = A.Ext(i) - Mathf.Abs(l[i]);
					if (gap < best) { best = gap; axis = i; }
				}
				n = A.Axis(axis) * (l[axis] < 0f ? 1f : -1f);
				depth = B.r + best;
			}
			outContacts.Add(new PhysicsContact { point = q, normal = n, depth = depth });
			return true;
		}

		public static bool CapsuleCapsule(in Capsule A, in Capsule B, float margin, List<PhysicsContact> outContacts)
		{
			Vector3 ca, cb;
			ClosestSegmentSegment(A.a, A.b, B.a, B.b, out ca, out cb);
			Vector3 diff = ca - cb;
			float dist = diff.magnitude;
			if (dist > A.r + B.r + margin) return false;
			Vector3 n = dist > 1e-5f ? diff / dist : Vector3.up;
			outContacts.Add(new PhysicsContact { point = cb + n * B.r, normal = n, depth = A.r + B.r - dist });
			return true;
		}

		// Box against one triangle, from its front only (faces in Unity's collision meshes are one-sided):
		// SAT for the overlap, then the triangle's face normal for the push, so a box sliding over a mesh
		// does not catch on the edges between triangles.
		public static bool BoxTriangle(in Obb A, Vector3 a, Vector3 b, Vector3 c, float margin, List<PhysicsContact> outContacts)
		{
			Vector3 e0 = b - a, e1 = c - b, e2 = a - c;
			Vector3 n = Vector3.Cross(e0, c - a);
			float nm = n.magnitude;
			if (nm < 1e-12f) return false;
			n /= nm;
			if (SeparatedOnAxis(A, a, b, c, n, margin)) return false;
			for (int i = 0; i < 3; i++)
			{
				if (SeparatedOnAxis(A, a, b, c, A.Axis(i), margin)) return false;
				Vector3 ax = A.Axis(i);
				for (int j = 0; j < 3; j++)
				{
					Vector3 cr = Vector3.Cross(ax, j == 0 ? e0 : (j == 1 ? e1 : e2));
					float m = cr.magnitude;
					if (m < 1e-6f) continue;
					if (SeparatedOnAxis(A, a, b, c, cr / m, margin)) return false;
				}
			}
			if (Vector3.Dot(A.c - a, n) < 0f) return false;
			float planeD = Vector3.Dot(a, n);
			float depth = planeD - (Vector3.Dot(A.c, n) - A.Radius(n));
			int before = outContacts.Count;
			for (int k = 0; k < 8; k++)
			{
				Vector3 p = A.Corner(k);
				float below = planeD - Vector3.Dot(p, n);
				if (below < -margin) continue;
				Vector3 onPlane = p + n * below;
				if ((ClosestOnTriangle(onPlane, a, b, c) - onPlane).sqrMagnitude < 1e-6f)
				{
					outContacts.Add(new PhysicsContact { point = onPlane, normal = n, depth = depth });
				}
			}
			if (outContacts.Count == before)
			{
				Vector3 deepest = A.c - n * A.Radius(n);
				outContacts.Add(new PhysicsContact { point = ClosestOnTriangle(A.Closest(ClosestOnTriangle(deepest, a, b, c)), a, b, c), normal = n, depth = depth });
			}
			return true;
		}

		static bool SeparatedOnAxis(in Obb A, Vector3 a, Vector3 b, Vector3 c, Vector3 axis, float margin)
		{
			float pa = Vector3.Dot(a, axis), pb = Vector3.Dot(b, axis), pc = Vector3.Dot(c, axis);
			float tmin = Mathf.Min(pa, Mathf.Min(pb, pc)), tmax = Mathf.Max(pa, Mathf.Max(pb, pc));
			float bc = Vector3.Dot(A.c, axis), br = A.Radius(axis);
			return bc - br > tmax + margin || bc + br < tmin - margin;
		}

		public static bool CapsuleTriangle(in Capsule A, Vector3 a, Vector3 b, Vector3 c, float margin, List<PhysicsContact> outContacts)
		{
			Vector3 n = Vector3.Cross(b - a, c - a);
			float nm = n.magnitude;
			if (nm < 1e-12f) return false;
			n /= nm;
			// start from the segment end nearer the plane, then alternate closest points
			float da = Mathf.Abs(Vector3.Dot(A.a - a, n)), db = Mathf.Abs(Vector3.Dot(A.b - a, n));
			Vector3 p = da < db ? A.a : A.b;
			Vector3 q = ClosestOnTriangle(p, a, b, c);
			for (int k = 0; k < 4; k++)
			{
				p = ClosestOnSegment(A.a, A.b, q);
				q = ClosestOnTriangle(p, a, b, c);
			}
			Vector3 diff = p - q;
			float dist = diff.magnitude;
			if (dist > A.r + margin) return false;
			Vector3 mid = (A.a + A.b) * 0.5f;
			Vector3 normal;
			if (dist > 1e-5f) normal = diff / dist;
			else normal = Vector3.Dot(mid - a, n) < 0f ? -n : n;
			outContacts.Add(new PhysicsContact { point = q, normal = normal, depth = A.r - dist });
			return true;
		}
	}
}
