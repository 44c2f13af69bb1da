/// <summary>
/// Three music playback modes: single clip, random clip, or intro then loop.
/// </summary>
public enum MusicPlaybackType
{
	SingleClip,
	RandomClip,
	IntroThenLoop
}
