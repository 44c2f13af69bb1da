// Stand-in for UnityEngine.Resources: there are no packed resources, so Load finds nothing.
namespace UnityEngine
{
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			return null;
		}
	}
}
