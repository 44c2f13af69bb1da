// Names are parsed from the tutorial CSV "SetupActions" column.
public enum TutorialSetupAction
{
	SpawnFodder,
	DespawnFodder,
	ShowBoost,
	HideBoost,
	FillBoost,
	DisableBoost,
	ShowMissiles,
	HideMissiles,
	FillMissiles,
	DisableMissiles,
	ShowMansplainBoost,
	HideMansplainBoost,
	ShowMansplainMissiles,
	HideMansplainMissiles
}
