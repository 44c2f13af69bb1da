// Stand-in for SupersonicError (Supersonic ad SDK): an error code and its description.
public class SupersonicError
{
	private readonly int _code;
	private readonly string _description;

	public SupersonicError(int code, string description)
	{
		_code = code;
		_description = description;
	}

	public int getCode()
	{
		return _code;
	}

	public string getDescription()
	{
		return _description;
	}
}
