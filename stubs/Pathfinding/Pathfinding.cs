// Stand-in for the Pathfinding namespace (A* Pathfinding Project): BlobShadow imports it but calls nothing in it.
namespace Pathfinding
{
	// A namespace needs one type for `using Pathfinding;` to compile.
	internal static class NamespacePlaceholder
	{
	}
}
