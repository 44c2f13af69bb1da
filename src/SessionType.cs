/// <summary>
/// Kind of session being played; None = 0 is the default value.
/// </summary>
public enum SessionType
{
	None = 0,
	Tutorial,
	Race,
	Endless
}
