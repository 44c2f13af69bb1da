// Stand-in for the VoxelBusters.NativePlugins types (VoxelBusters Native Plugins) that the demo screens declare fields of; nothing reads those fields.
using System;

namespace VoxelBusters.NativePlugins
{
	public class AddressBookContact
	{
	}

	public class Leaderboard
	{
	}

	public enum eLeaderboardTimeScope
	{
		TODAY,
		WEEK,
		ALL_TIME
	}

	[Flags]
	public enum NotificationType
	{
		NONE = 0,
		BADGE = 1,
		SOUND = 2,
		ALERT = 4
	}
}
