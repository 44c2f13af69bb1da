/// <summary>
/// Three race trigger kinds: start line, finish line and Begin.
/// </summary>
public enum RaceTriggerType
{
	StartLine,
	FinishLine,
	Begin
}
