using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A kind of track section: its length, how far it may turn, its lanes, fences and traffic, and
/// the race triggers (start line, finish line, begin) laid across its road.
/// </summary>
[CreateAssetMenu]
public class SectionBlueprint : ScriptableObject
{
	[Serializable]
	public class RaceTriggerPlacement
	{
		public RaceTriggerType type;
		/// <summary>Distance along the section's centre line.</summary>
		public float distance;
	}

	public float distance = 200.0f;
	/// <summary>Degrees; SectionGenerator picks the turn's side.</summary>
	public float minExitRotation = 0.0f;
	public float maxExitRotation = 0.0f;
	public List<LaneBlueprint> lanes = new List<LaneBlueprint>();
	public List<FenceBlueprint> fences = new List<FenceBlueprint>();
	public int minNPCs = 0;
	public int maxNPCs = 0;
	public List<RaceTriggerPlacement> raceTriggers = new List<RaceTriggerPlacement>();
}
