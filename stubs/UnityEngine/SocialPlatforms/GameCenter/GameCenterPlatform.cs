// Stand-in for UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform (Unity Social API): no Game Center here, so resetting achievements fails.
using System;

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ResetAllAchievements(Action<bool> callback)
		{
			Social.Answer(callback, false);
		}
	}
}
