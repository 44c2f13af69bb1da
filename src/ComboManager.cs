/*
 * Tracks a running combo of style items. Item definitions are loaded once from CSV into a lookup
 * by id. Static Start/Stop calls from gameplay turn an id into a pooled instance, stacking onto an
 * existing instance of the same item where the item type allows it. Each instance reports
 * increases back through sigIncreased, which raises the multiplier on its first increase and adds
 * bonus cash scaled by the multiplier. The combo is cleared when every started item has stopped
 * and the display timer has run out, or at once when the session ends or the player is damaged.
 * Multiplier and bonus cash reach the HUD as Transient integers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class ComboManager : SingletonBehaviour<ComboManager>
{
  public float comboItemAlertDuration = 1.0f;
  public TextAsset csvComboItems;

  public AlertManager itemAlertManager;
  public GameObject itemAlertPrefab;

  public AlertManager runningScoreAlertManager;
  public GameObject runningScoreAlertPrefab;
  /// <summary>
  /// Created in IncreaseComboMultiplier when the multiplier steps from 1 to 2, and hidden and
  /// dropped in Clear.
  /// </summary>
  AlertInstance _runningScoreAlertInstance;

  public AlertManager cashAlertManager;
  public GameObject cashAlertPrefab;

  [Header("Audio")]
  public SFXPreset comboIncreaseSFX;
  public SFXPreset comboCompleteSFX;
  public SFXPreset comboLostSFX;

  /// <summary>
  /// Definitions keyed by id; a later CSV row with the same id replaces an earlier one, because
  /// LoadComboItems assigns through the indexer.
  /// </summary>
  Dictionary<string, ComboItem> _items = new Dictionary<string, ComboItem>();
  /// <summary>
  /// Ids that were started but not yet stopped, each mapped to the instance it feeds; several ids
  /// can share one stacked instance.
  /// </summary>
  Dictionary<string, ComboItemInstance> _activeInstances = new Dictionary<string, ComboItemInstance>();
  /// <summary>
  /// Active holds every instance of the current combo, including ones already ended by a stop,
  /// until Clear empties it. GetBasePoints and stacking both search it.
  /// </summary>
  Pool<ComboItemInstance> _instances;

  /// <summary>
  /// Seconds the combo stays up after items stop: raised to the largest timeoutDelay of any stopped
  /// item and counted down in Update.
  /// </summary>
  float _timer;
  int _comboMultiplier;
  int _bonusCash;

  VehiclePhysics _vehiclePhysics;
  string _comboMultiplerTransientId = "COMBO_MULTIPLIER";

  void Start()
  {
    // Ids must be loaded before any StartComboItem can find them.
    LoadComboItems(csvComboItems.text);

    _instances = new Pool<ComboItemInstance>(true);
    _instances.ClearFunc = (item) =>
      {
        item.Clear();
      };

    // The damage subscription is made once here, so it follows whichever vehicle is the player at
    // start.
    if (_vehiclePhysics == null)
    {
      _vehiclePhysics = GameManager.Instance.PlayerPhysics;
    }
    _vehiclePhysics.sigOnVehicleDamaged += OnPlayerDamaged;

    GameManager.sigSessionIntroFinished += OnSessionStarted;
    GameManager.sigSessionFinished += OnSessionFinished;

    // _comboMultiplier already defaults to 0, so this call sees no change and writes nothing to
    // Transient.
    SetComboMultiplier(0);
  }

  void Update()
  {
    // No combos
    if (_instances.Active.Count == 0)
    {
      return;
    }

    // Time up
    if (!GameManager.Instance.InSession && _activeInstances.Count > 0)
    {
      OnComboTimedOut();
    }

    // Update timer
    if (_timer > 0.0f)
    {
      _timer -= Time.deltaTime;
    }

    // Complete combo
    if (_timer <= 0.0f && _activeInstances.Count == 0)
    {
      OnComboTimedOut();
    }
  }

  // Controls text on HUD
  void SetComboMultiplier(int comboMultiplier)
  {
    // Transient is written only on a change, so repeated resets to 0 cost nothing.
    if (_comboMultiplier != comboMultiplier)
    {
      _comboMultiplier = comboMultiplier;
      Transient.SetInt(_comboMultiplerTransientId, _comboMultiplier);
    }
  }

  void Clear()
  {
    if (_runningScoreAlertInstance != null)
    {
      _runningScoreAlertInstance.Hide();
      _runningScoreAlertInstance = null;
    }

    _activeInstances.Clear();
    _instances.Clear();
    // Back to 0, so the next combo's first multiplier step goes 0 to 1 and creates no
    // running-total alert.
    SetComboMultiplier(0);
  }

  void OnSessionStarted(SessionType session)
  {
    Clear();
    // Bonus cash is kept across combos and reset only here, at the start of each session.
    SetBonusCash(0);
  }

  void OnSessionFinished(SessionType session, SessionResult result)
  {
    OnComboTimedOut();
  }

  void OnPlayerDamaged(VehiclePhysics vehiclePhysics)
  {
    CancelCombo();
  }

  public void CancelCombo()
  {
    OnComboTimedOut();
  }

  int GetBasePoints()
  {
    int basePoints = 0;

    for (int i = 0; i < _instances.Active.Count; ++i)
    {
      ComboItemInstance instance = _instances.Active[i];

      basePoints += instance.Points;
    }

    return basePoints;
  }

  int GetMultiplier()
  {
    // A multiplier of 0 or 1 pays points unscaled; for example 50 points at multiplier 0 pays 50,
    // at multiplier 3 pays 150.
    return Mathf.Max(_comboMultiplier, 1);
  }

  void OnComboTimedOut()
  {
    // A combo of fewer than two multiplier steps is not celebrated, but it is cleared all the same.
    if (_comboMultiplier >= 2)
    {
      SFXManager.PlaySFX(comboCompleteSFX);
    }

    Clear();
  }

  void LoadComboItems(string csvText)
  {
    List<Dictionary<string, string>> items = new List<Dictionary<string, string>>();
    CSVTools.ParseCSV(csvText, items);
    for (int i = 0; i < items.Count; ++i)
    {
      Dictionary<string, string> itemData = items[i];

      ComboItem item = new ComboItem(itemData, itemAlertPrefab);

      _items[item.id] = item;
    }
  }

  void IncreaseComboMultiplier()
  {
    // The alert opens on the second step: the first increasing item takes 0 to 1, the second takes
    // 1 to 2 and creates it.
    if (_comboMultiplier == 1 && runningScoreAlertManager != null && runningScoreAlertPrefab != null)
    {
      _runningScoreAlertInstance = runningScoreAlertManager.CreateAlertInstance(runningScoreAlertPrefab, "RUNNING TOTAL", string.Empty, null, 0.0f);
      _runningScoreAlertInstance.priority = 1000;
    }

    SetComboMultiplier(_comboMultiplier + 1);
  }

  public static void OneShotComboItem(string id)
  {
    // Start and stop in one call: the instance begins and ends at once, its points go to the style
    // stat and the timer is raised by its timeoutDelay.
    if (Instance != null)
    {
      Instance.StartComboItemInternal(id);
      Instance.StopComboItemInternal(id);
    }
  }

  public static void StartComboItem(string id)
  {
    if (Instance != null)
    {
      Instance.StartComboItemInternal(id);
    }
  }

  public static void StopComboItem(string id)
  {
    if (Instance != null)
    {
      Instance.StopComboItemInternal(id);
    }
  }

  bool CanCombo()
  {
    // Each check is ANDed in, so any single failing condition blocks the combo.
    bool canCombo = true;

    // Only if in session.
    canCombo &= GameManager.Instance.InSession;

    // Not in tutorial session.
    canCombo &= GameManager.Instance.Session != SessionType.Tutorial;

    // Not if damaged.
    canCombo &= !GameManager.Instance.PlayerPhysics.IsDamaged;

    // Not if still in the intro.
    canCombo &= !GameManager.Instance.IsSessionIntro;

    return canCombo;
  }

  ComboItemInstance FindStackableItemInstance(ComboItem item)
  {
    // Stat items cannot stack.
    if (item.type == ComboItem.Type.Stat)
    {
      return null;
    }

    ComboItemInstance stackableInstance = null;

    // Returns the first match; stopped instances stay in Active until Clear, so they can still be
    // found and stacked onto.
    for (int i = 0; i < _instances.Active.Count; ++i)
    {
      if (_instances.Active[i].Item == item)
      {
        stackableInstance = _instances.Active[i];
        break;
      }
    }

    return stackableInstance;
  }

  void StartComboItemInternal(string id)
  {
    if (!CanCombo())
    {
      return;
    }

    if (!_items.ContainsKey(id))
    {
      Debug.LogError("ComboManager.StartComboItem - No item with id=" + id);
      return;
    }

    // An id can run only once at a time; a second start before its stop is logged and ignored.
    if (_activeInstances.ContainsKey(id))
    {
      Debug.LogError("ComboManager.StartComboItem - Already an active item with id=" + id);
      return;
    }

    ComboItem item = _items[id];
    ComboItemInstance instance = FindStackableItemInstance(item);

    if (instance != null)
    {
      instance.StackItem(item, comboItemAlertDuration);
    }
    else
    {
      instance = _instances.Take();
      instance.sigIncreased += OnComboItemIncreased;
      instance.Begin(item, itemAlertManager, comboItemAlertDuration);
    }

    // Recorded for stacked items too, so the stop for this id finds the shared instance.
    _activeInstances[id] = instance;
  }

  void StopComboItemInternal(string id)
  {
    // The same gate as on start, except for an id still active: its stop always ends it. (Damage
    // and the session end clear the combo, so their later stops find nothing to end.)
    if (!CanCombo() && !_activeInstances.ContainsKey(id))
    {
      return;
    }

    if (!_items.ContainsKey(id))
    {
      Debug.LogError("ComboManager.StopComboItem - No item with id=" + id);
      return;
    }

    if (!_activeInstances.ContainsKey(id))
    {
      Debug.LogError("ComboManager.StopComboItem - No active item with id=" + id);
      return;
    }

    ComboItemInstance instance = _activeInstances[id];

    StatsManager.UpdateStat("STAT_STYLE_TOTAL", instance.Points);

    instance.End();

    _activeInstances.Remove(id);

    // Update remaining display time.
    _timer = Mathf.Max(_timer, instance.Item.timeoutDelay);
  }

  void OnComboItemIncreased(ComboItemInstance instance, int timesIncreased)
  {
    // Only an instance's first increase counts toward the multiplier; later increases of the same
    // instance pay cash only.
    if (instance.Item.IncreaseCombo && timesIncreased == 0)
    {
      IncreaseComboMultiplier();
    }

    if (cashAlertManager != null && cashAlertPrefab != null)
    {
      Vector3 v = cashAlertManager.transform.localPosition;
      // Places cash alerts 0.3 above the top of the player's collision bounds.
      v.y = _vehiclePhysics.SetupInstance.Setup.collisionBounds.size.y + 0.3f;
      cashAlertManager.transform.localPosition = v;

      // Cash is only awarded while the cash alert manager and prefab are both assigned; for
      // example item points 40 at multiplier 2 adds 80.
      int points = instance.Item.points * GetMultiplier();

      if (points > 0)
      {
        SFXManager.PlaySFX(comboIncreaseSFX);

        string formattedPoints = StatsManager.Instance.FormatUnitValue("UNIT_CASH", points);

        cashAlertManager.CreateAlertInstance(cashAlertPrefab, formattedPoints, null, null, 0.5f);
        SetBonusCash(_bonusCash + points);
      }
    }
  }

  void SetBonusCash(int bonusCash)
  {
    if (_bonusCash != bonusCash)
    {
      _bonusCash = bonusCash;
      Transient.SetInt("CASH_BONUS", _bonusCash);
    }
  }
}
