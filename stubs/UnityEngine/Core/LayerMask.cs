// Stand-in for UnityEngine.LayerMask: the project's layer table (Unity's built-in layers plus the scene's).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] _names = new string[32];

		static LayerMask()
		{
			_names[0] = "Default";
			_names[1] = "TransparentFX";
			_names[2] = "Ignore Raycast";
			_names[4] = "Water";
			_names[5] = "UI";
			_names[8] = "HUD - Canvas Space";
			_names[9] = "UI - Takedown";
			_names[10] = "BotRacer";
			_names[11] = "Ground";
		}

		int _mask;

		public int value
		{
			get { return _mask; }
			set { _mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask._mask; }

		public static implicit operator LayerMask(int intVal) { LayerMask m = default(LayerMask); m._mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < _names.Length; i++)
			{
				if (_names[i] != null && _names[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
