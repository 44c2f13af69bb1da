/// <summary>
/// Two sound-effect groups, Game and UI.
/// </summary>
public enum SFX
{
	Game,
	UI
}
