using Belvivia;
using UnityEngine;

/// <summary>
/// Lays out one section's track nodes from a blueprint. It also limits runs of same-way turns
/// across sections, so its state carries between calls until Reset.
/// </summary>
[System.Serializable]
public class SectionGenerator : ThingProcessor<SectionBlueprintInstance, Section> {

	public float distanceBetweenNodes = 100.0f;
	private int _maxTurns = 3;
	private int _turnMonitor = 0;
	private float _maxTurnAngle = 160.0f;
	private float _turnAngleMonitor = 0.0f;

	public SectionGenerator() : base("SectionGenerator") { }

	public override void Reset() {
		base.Reset();
		this._turnMonitor = 0;
		this._turnAngleMonitor = 0.0f;
	}

	protected override bool ProcessThing(SectionBlueprintInstance blueprintInstance, Section section) {
		SectionBlueprint blueprint = blueprintInstance.Blueprint;
		section.BlueprintInstance = blueprintInstance;

		System.Random random = blueprintInstance.Random;

		int numNodes = Mathf.CeilToInt(blueprint.distance / this.distanceBetweenNodes) + 1;

		bool isLeft = random.Next(2) == 0;
		float exitRotation = random.NextRange(blueprint.minExitRotation, blueprint.maxExitRotation);

		// Turning the other way from the running streak resets it.
		if (this._turnMonitor != 0 && isLeft == this._turnMonitor > 0) {
			this._turnMonitor = 0;
			this._turnAngleMonitor = 0;
		}

		this._turnMonitor += isLeft ? -1 : 1;
		this._turnAngleMonitor += isLeft ? -exitRotation : exitRotation;

		// After 3 same-way turns, or more than 160 degrees of accumulated rotation, the turn is
		// forced the other way and the tally restarts.
		if (Mathf.Abs(this._turnMonitor) >= this._maxTurns || Mathf.Abs(this._turnAngleMonitor) > this._maxTurnAngle) {
			this._turnMonitor = 0;
			this._turnAngleMonitor = 0;
			isLeft = !isLeft;
		}

		if (isLeft) {
			exitRotation = -exitRotation;
		}

		section.ExitRotation = exitRotation;

		// Generate new section nodes
		Vector2 currentPos = Vector2.zero;
		Vector2 direction = Vector2.up;

		float remainingDistance = blueprint.distance;

		for (int i = 0; i < numNodes; ++i) {
			// With numNodes at 1 this divides 0 by 0. Otherwise t goes from 0 at the first node to
			// 1 at the last.
			float t = i / (float)(numNodes - 1);
			// The last step is shortened so the total length equals blueprint.distance exactly.
			// For example, 250 at 100 spacing gives 4 nodes with steps of 100, 100 and 50.
			float stepDistance = Mathf.Min(this.distanceBetweenNodes, remainingDistance);

			if (i == 0) {
				section.TrackPath.Add(currentPos);
			} else {
				section.TrackPath.Add(currentPos + direction * stepDistance);
				remainingDistance -= stepDistance;
			}

			float rot = exitRotation * t;
			direction = Handy.Vector3DToVector2D(Quaternion.Euler(new Vector3(0.0f, rot, 0.0f)) * Vector3.forward);
			currentPos = section.TrackPath[i];
		}
		section.UpdateBounds();
		
		section.State = Section.BuildState.NodesComplete;
		return true;
	}

}
