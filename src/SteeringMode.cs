// The vehicle's steering state; None = 0 is the serialized default that input moves to Turn.
public enum SteeringMode
{
	None = 0,
	Turn,
	Drift
}
