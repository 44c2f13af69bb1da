// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): no Google Play here, so Activate leaves UnityEngine.Social as it is.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform _instance;

		public static bool DebugLogEnabled { get; set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			if (_instance == null)
			{
				_instance = new PlayGamesPlatform();
			}
			return _instance;
		}
	}
}
