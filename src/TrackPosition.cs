using System;
using UnityEngine;

/// <summary>
/// A point on the track: whole-track distance, signed lateral offset (positive is the right-hand,
/// forward-lane side) and where it falls in Track.TrackPath. Filled by Track.WorldToTrackPosition.
/// </summary>
[Serializable]
public struct TrackPosition
{
	public float distance;
	public float offset;
	public Vector3 position;
	public float trackDistance;
	public int trackIx;
	public float trackAlpha;
}
