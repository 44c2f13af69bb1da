// Stand-in for the MiniJSON namespace: four game files import it but call nothing in it.
namespace MiniJSON
{
	// A namespace needs one type for `using MiniJSON;` to compile.
	internal static class NamespacePlaceholder
	{
	}
}
