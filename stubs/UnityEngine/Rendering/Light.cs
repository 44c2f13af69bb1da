// Stand-in for UnityEngine.Light (engine): keeps its intensity and colour; nothing is lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = Color.white;
	}
}
