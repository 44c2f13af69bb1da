/*
 * Merges several MeshStuff lists into one Unity mesh. A first pass decides which attributes the
 * merged mesh carries, and a second copies the vertices and shifts each input's indices into its
 * own sub-mesh. The nested MeshStuff adds nothing to the global class.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Files with `using Belvivia;` name MeshUtility.MeshStuff and MeshUtility.BakeToSingleMesh, so this
/// is a global type; the data class itself is the global MeshStuff.
/// </summary>
public static class MeshUtility
{
	public class MeshStuff : global::MeshStuff
	{
	}

	/// <summary>
	/// Bakes every MeshStuff into one mesh, each as its own sub-mesh in the given order.
	/// </summary>
	public static void BakeToSingleMesh(Mesh mesh, global::MeshStuff[] meshStuffs)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color> colors = new List<Color>();
		List<Vector3> normals = new List<Vector3>();
		List<List<int>> subMeshes = new List<List<int>>();

		// UVs and colors are kept if any input has a full list; normals are kept only if every
		// input has one, and are otherwise recalculated at the end.
		bool hasUVs = false;
		bool hasColors = false;
		bool hasNormals = true;
		for (int i = 0; i < meshStuffs.Length; i++)
		{
			global::MeshStuff stuff = meshStuffs[i];
			int count = stuff.Vertices.Count;
			hasUVs |= count > 0 && stuff.UVs.Count == count;
			hasColors |= count > 0 && stuff.Colors.Count == count;
			hasNormals &= stuff.Normals.Count == count;
		}

		for (int i = 0; i < meshStuffs.Length; i++)
		{
			global::MeshStuff stuff = meshStuffs[i];
			int baseIx = vertices.Count;
			int count = stuff.Vertices.Count;
			vertices.AddRange(stuff.Vertices);
			for (int v = 0; v < count; v++)
			{
				if (hasUVs)
				{
					// Inputs without UVs get zero and inputs without colors get white, so each
					// kept list stays one entry per vertex.
					uvs.Add(stuff.UVs.Count == count ? stuff.UVs[v] : Vector2.zero);
				}
				if (hasColors)
				{
					colors.Add(stuff.Colors.Count == count ? stuff.Colors[v] : Color.white);
				}
				if (hasNormals)
				{
					normals.Add(stuff.Normals[v]);
				}
			}

			List<int> indices = new List<int>(stuff.Indices.Count);
			for (int t = 0; t < stuff.Indices.Count; t++)
			{
				// Indices are shifted past the vertices of earlier inputs: after a 4-vertex first
				// input, index 0 of the second becomes 4.
				indices.Add(baseIx + stuff.Indices[t]);
			}
			subMeshes.Add(indices);
		}

		mesh.Clear();
		mesh.SetVertices(vertices);
		if (hasUVs)
		{
			mesh.SetUVs(0, uvs);
		}
		if (hasColors)
		{
			mesh.SetColors(colors);
		}
		// The sub-mesh count is set first so that each SetTriangles call targets an existing
		// sub-mesh.
		mesh.subMeshCount = subMeshes.Count;
		for (int i = 0; i < subMeshes.Count; i++)
		{
			mesh.SetTriangles(subMeshes[i], i);
		}
		mesh.RecalculateBounds();
		// A merge with no vertices, or with any input lacking normals, falls back to
		// RecalculateNormals.
		if (hasNormals && vertices.Count > 0)
		{
			mesh.SetNormals(normals);
		}
		else
		{
			mesh.RecalculateNormals();
		}
	}
}
