// Stand-in for UnityEngine.Social (Unity Social API): the local user never signs in, so reports and loads answer false and the game keeps its data local.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	public static class Social
	{
		private static readonly LocalUser _localUser = new LocalUser();

		public static ILocalUser localUser
		{
			get { return _localUser; }
		}

		public static ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		public static IAchievement CreateAchievement()
		{
			return new Achievement();
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Answer(callback, false);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Answer(callback, false);
		}

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			if (callback != null)
			{
				callback(new IUserProfile[0]);
			}
		}

		public static void ShowLeaderboardUI()
		{
		}

		public static void ShowAchievementsUI()
		{
		}

		internal static void Answer(Action<bool> callback, bool result)
		{
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
