/// <summary>
/// Float draws from System.Random, which the track generators use on worker threads where
/// UnityEngine.Random is not allowed.
/// </summary>
public static class RandomExtensions
{
	// Largest float below 1: rounding a double just under 1 to float would otherwise give 1.
	private const float kBelowOne = 0.99999994f;

	public static float NextFloat(this System.Random random)
	{
		float value = (float)random.NextDouble();
		return value < 1.0f ? value : kBelowOne;
	}

	public static float NextRange(this System.Random random, float min, float max)
	{
		return min + (max - min) * random.NextFloat();
	}
}
