using System;
using UnityEngine;

/// <summary>
/// One lane across the road, left to right. The sprite U range is kept as plain floats because the
/// ground generator reads it on its worker thread.
/// </summary>
[Serializable]
public class LaneBlueprint
{
	public enum Type
	{
		Center,
		Forward,
		Oncoming
	}

	public Type type = Type.Forward;
	public float width = 4.0f;

	[SerializeField]
	private float _minSpriteU = 0.0f;
	[SerializeField]
	private float _maxSpriteU = 1.0f;

	public float MinSpriteU { get { return _minSpriteU; } }
	public float MaxSpriteU { get { return _maxSpriteU; } }
}
