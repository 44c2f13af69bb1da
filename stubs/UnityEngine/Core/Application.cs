// Stand-in for UnityEngine.Application: an Android player (not the editor); the host sets persistentDataPath.
using System;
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
		}

		// No screen to capture: the request is logged.
		public static void CaptureScreenshot(string filename)
		{
			Debug.Log("CaptureScreenshot: " + filename);
		}
	}
}
