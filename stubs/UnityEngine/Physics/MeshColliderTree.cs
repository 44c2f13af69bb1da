// Stand-in support for UnityEngine.MeshCollider (no Unity counterpart): a bounding-volume tree over a mesh's triangles in local space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class MeshColliderTree
	{
		const int LeafSize = 4;

		struct Node
		{
			public Vector3 min, max;
			public int start, count; // leaf: triangles [start, start+count); inner: count = 0, children start and start+1
		}

		public Vector3[] A, B, C;
		public int Count;
		public Vector3 Min, Max;

		Node[] _nodes;
		int _nodeCount;
		int[] _order;
		Vector3[] _centroid;

		public static MeshColliderTree Build(Mesh mesh)
		{
			Vector3[] v = mesh.vertices;
			List<int> tris = new List<int>();
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				tris.AddRange(mesh.GetTriangles(s));
			}
			MeshColliderTree t = new MeshColliderTree();
			int n = tris.Count / 3;
			t.A = new Vector3[n]; t.B = new Vector3[n]; t.C = new Vector3[n];
			int count = 0;
			for (int i = 0; i < n; i++)
			{
				int i0 = tris[i * 3], i1 = tris[i * 3 + 1], i2 = tris[i * 3 + 2];
				if (i0 >= v.Length || i1 >= v.Length || i2 >= v.Length)
				{
					continue;
				}
				t.A[count] = v[i0]; t.B[count] = v[i1]; t.C[count] = v[i2];
				count++;
			}
			t.Count = count;
			t._order = new int[count];
			t._centroid = new Vector3[count];
			for (int i = 0; i < count; i++)
			{
				t._order[i] = i;
				t._centroid[i] = (t.A[i] + t.B[i] + t.C[i]) / 3f;
			}
			t._nodes = new Node[Math.Max(1, 2 * count)];
			if (count > 0)
			{
				t._nodeCount = 1;
				t.BuildNode(0, 0, count);
				t.Min = t._nodes[0].min;
				t.Max = t._nodes[0].max;
			}
			return t;
		}

		void BuildNode(int node, int start, int count)
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
			Vector3 cmin = min, cmax = max;
			for (int i = start; i < start + count; i++)
			{
				int tri = _order[i];
				min = Vector3.Min(min, Vector3.Min(A[tri], Vector3.Min(B[tri], C[tri])));
				max = Vector3.Max(max, Vector3.Max(A[tri], Vector3.Max(B[tri], C[tri])));
				cmin = Vector3.Min(cmin, _centroid[tri]);
				cmax = Vector3.Max(cmax, _centroid[tri]);
			}
			_nodes[node].min = min;
			_nodes[node].max = max;
			Vector3 ext = cmax - cmin;
			if (count <= LeafSize || (ext.x <= 0f && ext.y <= 0f && ext.z <= 0f))
			{
				_nodes[node].start = start;
				_nodes[node].count = count;
				return;
			}
			int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : (ext.y >= ext.z ? 1 : 2);
			Vector3[] cen = _centroid;
			Array.Sort(_order, start, count, Comparer<int>.Create((p, q) => cen[p][axis].CompareTo(cen[q][axis])));
			int half = count / 2;
			int left = _nodeCount;
			_nodeCount += 2;
			_nodes[node].start = left;
			_nodes[node].count = 0;
			BuildNode(left, start, half);
			BuildNode(left + 1, start + half, count - half);
		}

		public void Query(Vector3 min, Vector3 max, List<int> result)
		{
			if (Count == 0)
			{
				return;
			}
			Stack<int> stack = new Stack<int>();
			stack.Push(0);
			while (stack.Count > 0)
			{
				Node nd = _nodes[stack.Pop()];
				if (nd.min.x > max.x || nd.max.x < min.x || nd.min.y > max.y || nd.max.y < min.y || nd.min.z > max.z || nd.max.z < min.z)
				{
					continue;
				}
				if (nd.count > 0)
				{
					for (int i = nd.start; i < nd.start + nd.count; i++)
					{
						result.Add(_order[i]);
					}
				}
				else
				{
					stack.Push(nd.start);
					stack.Push(nd.start + 1);
				}
			}
		}

		public bool Raycast(Vector3 o, Vector3 d, float maxT, out float bestT, out int bestTri)
		{
			bestT = maxT;
			bestTri = -1;
			if (Count == 0)
			{
				return false;
			}
			Vector3 inv = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
			Stack<int> stack = new Stack<int>();
			stack.Push(0);
			while (stack.Count > 0)
			{
				Node nd = _nodes[stack.Pop()];
				if (!RayHitsBox(o, inv, nd.min, nd.max, bestT))
				{
					continue;
				}
				if (nd.count > 0)
				{
					for (int i = nd.start; i < nd.start + nd.count; i++)
					{
						int tri = _order[i];
						float t;
						if (PhysicsGeometry.RayTriangle(o, d, A[tri], B[tri], C[tri], out t) && t <= bestT)
						{
							bestT = t;
							bestTri = tri;
						}
					}
				}
				else
				{
					stack.Push(nd.start);
					stack.Push(nd.start + 1);
				}
			}
			return bestTri >= 0;
		}

		static bool RayHitsBox(Vector3 o, Vector3 inv, Vector3 min, Vector3 max, float maxT)
		{
			float tmin = 0f, tmax = maxT;
			for (int i = 0; i < 3; i++)
			{
				float t1 = (min[i] - o[i]) * inv[i], t2 = (max[i] - o[i]) * inv[i];
				if (float.IsNaN(t1) || float.IsNaN(t2))
				{
					continue; // ray parallel to and on a slab face
				}
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			return true;
		}
	}
}
