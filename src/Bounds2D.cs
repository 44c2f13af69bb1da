/*
 * Stores only the centre and half-size; size, min and max are computed from those two fields.
 * Setting min or max rebuilds both fields through SetMinMax, keeping the other corner where it
 * was.
 */
using System;
using UnityEngine;

// An axis-aligned box in 2D, held as centre and extents like UnityEngine.Bounds.
[Serializable]
public struct Bounds2D
{
	[SerializeField]
	private Vector2 _center;
	[SerializeField]
	private Vector2 _extents;

	public Vector2 center
	{
		get { return _center; }
		set { _center = value; }
	}

	public Vector2 size
	{
		get { return _extents * 2f; }
		set { _extents = value * 0.5f; }
	}

	public Vector2 min
	{
		get { return _center - _extents; }
		set { SetMinMax(value, max); }
	}

	public Vector2 max
	{
		get { return _center + _extents; }
		set { SetMinMax(min, value); }
	}

	void SetMinMax(Vector2 min, Vector2 max)
	{
		// For example, min (0,0) and max (4,2) give extents (2,1) and centre (2,1).
		_extents = (max - min) * 0.5f;
		_center = min + _extents;
	}

	public void Encapsulate(Vector2 point)
	{
		SetMinMax(Vector2.Min(min, point), Vector2.Max(max, point));
	}

	public bool Contains(Vector2 point)
	{
		Vector2 lo = min;
		Vector2 hi = max;
		return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y;
	}

	public bool Intersects(Bounds2D other)
	{
		Vector2 lo = min;
		Vector2 hi = max;
		Vector2 otherLo = other.min;
		Vector2 otherHi = other.max;
		// Edges count as overlap, so boxes that only touch still intersect.
		return lo.x <= otherHi.x && hi.x >= otherLo.x && lo.y <= otherHi.y && hi.y >= otherLo.y;
	}
}
