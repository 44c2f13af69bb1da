// Stand-in for UnityEngine.SocialPlatforms.Impl (Unity Social API): the local user, leaderboard and achievement objects of a platform that never signs in.
using System;

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		public string userName { get { return string.Empty; } }
		public string id { get { return string.Empty; } }
		public UserState state { get { return UserState.Offline; } }
		public bool authenticated { get { return false; } }

		// No platform account exists here, so sign-in always fails.
		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	public class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public TimeScope timeScope { get; set; }
		public IScore[] scores { get; private set; }

		public Leaderboard()
		{
			id = string.Empty;
			timeScope = TimeScope.AllTime;
			scores = new IScore[0];
		}

		public void LoadScores(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	public class Achievement : IAchievement
	{
		public string id { get; set; }
	}
}
