// None comes first so the first SetUIVisibility(Menu) differs from the default and applies.
public enum UIVisibility
{
	None = 0,
	Menu,
	Intro,
	Game,
	Takedown
}
