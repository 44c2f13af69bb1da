// Names are parsed from the leaderboards CSV "Format" column.
public enum LeaderboardFormat
{
	Integer,
	TimeMilliseconds
}
