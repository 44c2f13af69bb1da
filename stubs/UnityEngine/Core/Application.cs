// Stand-in for UnityEngine.Application: an Android player (not the editor); the host sets persistentDataPath; screen captures are written after a later frame renders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = 18
	}

	public static class Application
	{
		static string _persistentDataPath;

		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string version { get { return "1.0"; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool isShowingSplashScreen { get { return false; } }

		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
				{
					_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RacingGame");
				}
				return _persistentDataPath;
			}
			set { _persistentDataPath = value; }
		}

		internal static void Reset()
		{
			systemLanguage = SystemLanguage.English;
			targetFrameRate = -1;
			_captures.Clear();
		}

		static readonly List<(string file, int frame)> _captures = new List<(string, int)>();

		// The screen is written once a later frame has rendered, as on a phone: a PNG of the screen's
		// size, blank as the stand-in renderer draws nothing.
		public static void CaptureScreenshot(string filename)
		{
			_captures.Add((filename, Time.frameCount));
		}

		internal static void WriteCaptures()
		{
			for (int i = _captures.Count - 1; i >= 0; i--)
			{
				if (_captures[i].frame < Time.frameCount)
				{
					File.WriteAllBytes(_captures[i].file, new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false).EncodeToPNG());
					_captures.RemoveAt(i);
				}
			}
		}
	}
}
