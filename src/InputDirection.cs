/// <summary>
/// Two values only: Left, numbered 0, and Right, numbered 1.
/// </summary>
public enum InputDirection
{
	Left,
	Right
}
