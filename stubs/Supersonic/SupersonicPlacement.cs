// Stand-in for SupersonicPlacement (Supersonic ad SDK): the placement a rewarded video was shown for.
public class SupersonicPlacement
{
	private readonly string _placementName;

	public SupersonicPlacement(string placementName)
	{
		_placementName = placementName;
	}

	public string getPlacementName()
	{
		return _placementName;
	}
}
