// Stand-in support for the UnityEngine physics stand-in (no Unity counterpart): a collider's shape in world space for one query or step.
namespace UnityEngine
{
	internal enum PhysicsShapeKind { Box, Capsule, Mesh }

	internal struct PhysicsShape
	{
		public PhysicsShapeKind kind;
		public Obb box;
		public Capsule capsule;
		public MeshColliderTree tree;
		public PhysicsFrame frame;

		public static PhysicsShape OfBox(Obb box) { return new PhysicsShape { kind = PhysicsShapeKind.Box, box = box }; }
		public static PhysicsShape OfCapsule(Capsule c) { return new PhysicsShape { kind = PhysicsShapeKind.Capsule, capsule = c }; }

		public void MinMax(out Vector3 min, out Vector3 max)
		{
			switch (kind)
			{
				case PhysicsShapeKind.Box:
					box.MinMax(out min, out max);
					return;
				case PhysicsShapeKind.Capsule:
					Vector3 r = new Vector3(capsule.r, capsule.r, capsule.r);
					min = Vector3.Min(capsule.a, capsule.b) - r;
					max = Vector3.Max(capsule.a, capsule.b) + r;
					return;
				default:
					if (tree == null || tree.Count == 0)
					{
						min = max = frame.o;
						return;
					}
					Vector3 lmin = tree.Min, lmax = tree.Max;
					min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
					max = -min;
					for (int i = 0; i < 8; i++)
					{
						Vector3 p = frame.Point(new Vector3((i & 1) != 0 ? lmax.x : lmin.x, (i & 2) != 0 ? lmax.y : lmin.y, (i & 4) != 0 ? lmax.z : lmin.z));
						min = Vector3.Min(min, p);
						max = Vector3.Max(max, p);
					}
					return;
			}
		}

		public bool Raycast(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
		{
			switch (kind)
			{
				case PhysicsShapeKind.Box:
					return PhysicsGeometry.RayBox(o, d, box, max, out t, out n);
				case PhysicsShapeKind.Capsule:
					return PhysicsGeometry.RayCapsule(o, d, capsule, max, out t, out n);
				default:
					t = 0f; n = Vector3.zero;
					if (tree == null || tree.Count == 0)
					{
						return false;
					}
					// The affine map keeps the ray parameter, so t found in local space is the world distance.
					int tri;
					if (!tree.Raycast(frame.InversePoint(o), frame.InverseVector(d), max, out t, out tri))
					{
						return false;
					}
					Vector3 a = frame.Point(tree.A[tri]), b = frame.Point(tree.B[tri]), c = frame.Point(tree.C[tri]);
					n = Vector3.Cross(b - a, c - a).normalized;
					return true;
			}
		}
	}
}
