/// <summary>
/// How a session ends: completed, cancelled, or its mission failed.
/// </summary>
public enum SessionResult
{
	Completed,
	Cancelled,
	MissionFailed
}
