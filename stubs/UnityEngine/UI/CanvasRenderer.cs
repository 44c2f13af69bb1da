// Stand-in for UnityEngine.CanvasRenderer (engine): keeps the mesh its Graphic last built.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		[System.NonSerialized] Mesh _mesh;

		public void SetMesh(Mesh mesh) { _mesh = mesh; }
	}
}
