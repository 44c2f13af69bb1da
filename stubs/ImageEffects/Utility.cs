// Stand-in for the UnityStandardAssets.Utility namespace: SimpleUberPostProcess imports it but calls nothing in it.
namespace UnityStandardAssets.Utility
{
	// A namespace needs one type for `using UnityStandardAssets.Utility;` to compile.
	internal static class NamespacePlaceholder
	{
	}
}
