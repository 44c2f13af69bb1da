// Names are parsed from the tutorial CSV "Type" column.
public enum TutorialMessageType
{
	Instruction,
	Dialog
}
