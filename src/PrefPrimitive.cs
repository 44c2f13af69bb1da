/// <summary>
/// Seven kinds of preference value: float, int, bool and string, with Secured variants.
/// </summary>
public enum PrefPrimitive
{
	Float,
	SecuredFloat,
	Bool,
	Int,
	SecuredInt,
	SecuredBool,
	String
}
