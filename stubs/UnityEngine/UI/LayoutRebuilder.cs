// Stand-in for UnityEngine.UI.LayoutRebuilder (engine): there are no layout groups in the stand-in, so a forced rebuild has nothing to lay out.
namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
