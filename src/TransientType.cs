/// <summary>
/// Kinds of value a transient can hold: string, bool, float, int.
/// </summary>
public enum TransientType
{
	String,
	Bool,
	Float,
	Int
}
