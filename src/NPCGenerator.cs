using System;

[Serializable]
public class NPCGenerator : ThingProcessor<Section, Pool<NPCSetup>> {

	public NPCGenerator() : base("NPCGenerator") { }

	public override void Start() {
		base.Start();
	}

	private void Clear() {
	}

	protected override bool ProcessThing(Section section, Pool<NPCSetup> npcPool) {
		this.Clear();

		return true;
	}

	protected override bool FinalizeThing(Section section, Pool<NPCSetup> npcPool) {
		SectionBlueprintInstance instance = section.BlueprintInstance;
		Random random = instance.Random;
		// Next's upper bound is exclusive, so the +1 makes maxNPCs reachable.
		int numNPCs = random.Next(instance.minNPCs, instance.maxNPCs + 1);

		for (int i = 0; i < numNPCs; ++i) {
			// Take may return null, and then that NPC is skipped.
			NPCSetup npc = npcPool.Take();

			if (npc != null) {
				npc.distance = random.NextFloat() * section.Blueprint.distance;
				npc.isOncoming = random.Next(0, 2) == 0;
				int l = 0;
				if (npc.isOncoming) {
					// Lane numbers are 1-based: negative for oncoming lanes, positive for forward
					// ones, and 0 is never used. An empty lane list of the chosen direction makes
					// Next return 0.
					l = 0 - (random.Next(section.paths.OncomingLanes.Count) + 1);
				} else {
					l = random.Next(section.paths.ForwardLanes.Count) + 1;
				}
				npc.lane = l;
				npc.speed = random.NextFloat();
			}
		}

		return true;
	}

}
