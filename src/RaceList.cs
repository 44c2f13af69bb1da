/*
 * Shows the races of the selected world in a scroll list and keeps the WORLD_SELECT, RACE_SELECT
 * and RACE_LOCKED transients in step. A change of world rebuilds the rows and selects a suggested
 * race. A change of the active race in RaceManager writes its world and moves the list selection.
 * Selecting a row publishes its race id. RACE_LOCKED follows the active race held in _race and
 * that race's lock events.
 */
using UnityEngine;

using System.Collections.Generic;

[RequireComponent(typeof(ScrollList))]
public class RaceList : MonoBehaviour
{
    public RaceListItem itemPrefab;

    private ScrollList _scrollList;
    private Race _race;

    private string _worldSelectId = "WORLD_SELECT";

    /// <summary>
    /// This buffer is reused on every rebuild, and row index equals index in this list.
    /// </summary>
    private List<Race> _races = new List<Race>();

    void OnEnable()
    {
        InitProperties();

        _scrollList.sigSelectionChanged += OnSelectionChanged;
        Transient.AddChangedSignal(_worldSelectId, OnWorldChanged);
        RaceManager.sigRaceChanged += OnRaceChanged;

        // Syncs the world and selection on each enable; if the race is unchanged, OnRaceChanged
        // does nothing.
        OnRaceChanged(RaceManager.Instance.Race);
    }

    void OnDisable()
    {
        _scrollList.sigSelectionChanged -= OnSelectionChanged;
        Transient.RemoveChangedSignal(_worldSelectId, OnWorldChanged);
        RaceManager.sigRaceChanged -= OnRaceChanged;
    }

    void Start()
    {
        InitProperties();

        if (itemPrefab != null)
        {
            Refresh();
        }

        _scrollList.SetScrollPos(Vector2.zero);

        OnRaceChanged(RaceManager.Instance.Race);
    }

    private void InitProperties()
    {
        if (_scrollList == null)
        {
            _scrollList = GetComponent<ScrollList>();
        }
    }

    private void OnWorldChanged(string id)
    {
        Refresh();

        // The pick starts at the first row. The loop takes the first unlocked race not placed in
        // the top three, meaning BestPosition below 0 or 3 and up. Unlocked races with best places
        // 0, 1 and -1 give index 2. If every race is locked or placed, the pick stays at 0.
        int selectIx = 0;
        for (int raceIx = 0; raceIx < _races.Count; raceIx++)
        {
            if (!_races[raceIx].IsLocked)
            {
                if (_races[raceIx].BestPosition < 0 || _races[raceIx].BestPosition >= 3)
                {
                    selectIx = raceIx;
                    break;
                }
            }
        }
        _scrollList.SetSelectionImmediately(selectIx);
        // The handler is called directly so that RACE_SELECT gets the chosen race's id.
        OnSelectionChanged(_scrollList.Selected);
    }

    private void OnRaceChanged(Race race)
    {
        if (_race != race)
        {
            // OnWorldChanged listens on this key.
            Transient.SetString(_worldSelectId, race.World);

            if (_race != null)
            {
                _race.sigLockedChanged -= OnRaceLockedChanged;
            }

            _race = race;

            if (_race != null)
            {
                _race.sigLockedChanged += OnRaceLockedChanged;
            }

            // The rebuild above read the previous race's flag, so it is read again for this one.
            UpdateRaceLockedTransient();

            // FindIndex gives -1 when the race is not among the current rows.
            int selectIx = _races.FindIndex(x => x == race);
            if (_scrollList.SelectedIx != selectIx)
            {
                _scrollList.SetSelectionImmediately(selectIx);
            }
        }
    }

    private void Refresh()
    {
        InitProperties();

        _scrollList.Clear();

        // Races
        string world = Transient.GetString(_worldSelectId, string.Empty);
        // The buffer is emptied before GetRacesForWorld fills it for the selected world.
        _races.Clear();
        RaceManager.Instance.GetRacesForWorld(world, _races);
        for (int raceIx = 0; raceIx < _races.Count; raceIx++)
        {
            // Rows are taken from SimplePool rather than instantiated.
            GameObject itemGo = SimplePool.Spawn(itemPrefab.gameObject, Vector3.zero, Quaternion.identity);
            RaceListItem raceItem = itemGo.GetComponent<RaceListItem>();
            raceItem.SetRace(_races[raceIx]);
            _scrollList.AddItem(raceItem);
        }

        UpdateRaceLockedTransient();
    }

    private void OnSelectionChanged(ScrollListItem item)
    {
        if (item != null)
        {
            RaceListItem raceItem = item.GetComponent<RaceListItem>();
            if (raceItem != null)
            {
                Transient.SetString("RACE_SELECT", raceItem.RaceId);

                // RACE_LOCKED is rewritten from the active race, not from the row just selected.
                UpdateRaceLockedTransient();
            }
        }
    }

    private void OnRaceLockedChanged(Race race)
    {
        if (_race == race)
        {
            UpdateRaceLockedTransient();
        }
    }

    private void UpdateRaceLockedTransient()
    {
        // With no active race, locked is reported as true.
        bool locked = true;
        if (_race != null)
        {
            locked = _race.IsLocked;
        }
        Transient.SetBool("RACE_LOCKED", locked);
    }
}
