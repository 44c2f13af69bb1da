// Stand-in for UnityEngine.PlayerPrefs: kept in playerprefs.txt under Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each line: escaped key, tab, type (i, f or s), tab, escaped value.
		const string FileName = "playerprefs.txt";

		static Dictionary<string, KeyValuePair<char, string>> _prefs;
		static string _loadedPath;

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			KeyValuePair<char, string> v;
			return Prefs.TryGetValue(key, out v) && v.Key == 'i' ? int.Parse(v.Value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }

		public static float GetFloat(string key, float defaultValue)
		{
			KeyValuePair<char, string> v;
			return Prefs.TryGetValue(key, out v) && v.Key == 'f' ? float.Parse(v.Value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			KeyValuePair<char, string> v;
			return Prefs.TryGetValue(key, out v) && v.Key == 's' ? v.Value : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }

		public static void DeleteKey(string key)
		{
			if (Prefs.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}

		public static void Save()
		{
			string dir = Application.persistentDataPath;
			Directory.CreateDirectory(dir);
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in Prefs)
			{
				sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value.Key).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
			}
			File.WriteAllText(Path.Combine(dir, FileName), sb.ToString());
		}

		// Forget the cache so the next access reads the file again (a new "process").
		internal static void Reset()
		{
			_prefs = null;
			_loadedPath = null;
		}

		static void Set(string key, char type, string value)
		{
			Prefs[key] = new KeyValuePair<char, string>(type, value);
			Save();
		}

		static Dictionary<string, KeyValuePair<char, string>> Prefs
		{
			get
			{
				string dir = Application.persistentDataPath;
				if (_prefs == null || _loadedPath != dir)
				{
					_prefs = new Dictionary<string, KeyValuePair<char, string>>();
					_loadedPath = dir;
					string file = Path.Combine(dir, FileName);
					if (File.Exists(file))
					{
						foreach (string line in File.ReadAllLines(file))
						{
							string[] parts = line.Split('\t');
							if (parts.Length == 3 && parts[1].Length == 1)
							{
								_prefs[Unescape(parts[0])] = new KeyValuePair<char, string>(parts[1][0], Unescape(parts[2]));
							}
						}
					}
				}
				return _prefs;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
