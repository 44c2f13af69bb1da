using UnityEngine;

/// <summary>
/// Feeds the player's stunts to the combo score (the items of comboitems.csv): a near
/// miss, a takedown and an overtake are one-shot items, a drift is an item for as long as it lasts.
/// Overtakes are a better race position, or in endless a racer passed. Each takedown also counts
/// in STAT_TAKEDOWNS_TOTAL, as SessionStats ties in the other session stats.
/// </summary>
public class PlayerCombos : MonoBehaviour
{
	float _racePosition;

	void Start()
	{
		GetComponent<NearMissMonitor>().sigNearMissSuccess += () => ComboManager.OneShotComboItem("COMBO_NEAR_MISS");
		VehiclePhysics physics = GetComponent<VehiclePhysics>();
		physics.sigOpponentTakedown += opponent =>
		{
			ComboManager.OneShotComboItem("COMBO_TAKEDOWN");
			StatsManager.UpdateStat("STAT_TAKEDOWNS_TOTAL", 1f);
		};
		physics.sigDriftBegin += () => ComboManager.StartComboItem("COMBO_DRIFT");
		physics.sigDriftEnd += () => ComboManager.StopComboItem("COMBO_DRIFT");
		EndlessManager.Instance.sigRacerOvertaken += racer => ComboManager.OneShotComboItem("COMBO_OVERTAKE");
		StatsManager.Instance.GetStatInstanceById("SESSION.STAT_RACE_POSITION").sigOnChanged += OnRacePositionChanged;
	}

	void OnRacePositionChanged(StatInstance stat, float position)
	{
		if (position < _racePosition)
		{
			ComboManager.OneShotComboItem("COMBO_OVERTAKE");
		}
		_racePosition = position;
	}
}
