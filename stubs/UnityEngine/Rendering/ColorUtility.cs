// Stand-in for UnityEngine.ColorUtility (engine): parses HTML colour strings (#RGB, #RGBA, #RRGGBB, #RRGGBBAA and colour names).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		static readonly Dictionary<string, string> s_named = new Dictionary<string, string>
		{
			{ "red", "#FF0000" }, { "cyan", "#00FFFF" }, { "blue", "#0000FF" }, { "darkblue", "#0000A0" },
			{ "lightblue", "#ADD8E6" }, { "purple", "#800080" }, { "yellow", "#FFFF00" }, { "lime", "#00FF00" },
			{ "fuchsia", "#FF00FF" }, { "white", "#FFFFFF" }, { "silver", "#C0C0C0" }, { "grey", "#808080" },
			{ "black", "#000000" }, { "orange", "#FFA500" }, { "brown", "#A52A2A" }, { "maroon", "#800000" },
			{ "green", "#008000" }, { "olive", "#808000" }, { "navy", "#000080" }, { "teal", "#008080" },
			{ "aqua", "#00FFFF" }, { "magenta", "#FF00FF" },
		};

		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString))
				return false;
			string s = htmlString.Trim();
			if (s_named.TryGetValue(s.ToLowerInvariant(), out string hex))
				s = hex;
			if (s[0] != '#')
				return false;
			s = s.Substring(1);
			if (s.Length == 3 || s.Length == 4)
			{
				var expanded = new System.Text.StringBuilder();
				foreach (char c in s)
					expanded.Append(c).Append(c);
				s = expanded.ToString();
			}
			if (s.Length != 6 && s.Length != 8)
				return false;
			if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
				return false;
			if (s.Length == 6)
				value = (value << 8) | 0xFF;
			color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			return true;
		}
	}
}
