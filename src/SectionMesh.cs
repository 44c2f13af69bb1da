using UnityEngine;

/// <summary>
/// The baked ground of one section (road with its markings and kerb, then terrain) and which
/// submesh holds what. Made on the main thread with its Section.
/// </summary>
public class SectionMesh
{
	private Mesh _mesh;

	public int roadSubMesh;
	public int edgeSubMesh;
	public int terrainSubMesh;
	public int roadMarkingsSubMesh;

	public SectionMesh()
	{
		_mesh = new Mesh();
		_mesh.name = "Section Ground";
	}

	public Mesh Mesh { get { return _mesh; } }
}
