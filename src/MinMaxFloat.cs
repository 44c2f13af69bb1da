using System;

[Serializable]
public struct MinMaxFloat
{
	public float min;
	public float max;

	public MinMaxFloat(float min, float max)
	{
		this.min = min;
		this.max = max;
	}

	// min may be larger than max; t = 0 still gives min.
	public float Lerp(float t)
	{
		return UnityEngine.Mathf.Lerp(min, max, t);
	}

	public float Random
	{
		get { return UnityEngine.Random.Range(min, max); }
	}
}
