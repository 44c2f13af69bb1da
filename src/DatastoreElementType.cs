/// <summary>
/// Three element kinds, String, Float and Int, numbered 0, 1, 2.
/// </summary>
public enum DatastoreElementType
{
	String,
	Float,
	Int
}
