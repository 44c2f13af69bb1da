/*
 * Drives a ScrollList of the worlds from RaceManager. Start builds one WorldListItem per world,
 * keeps the selection on the current race's world and rebuilds the layout. Whenever the selection
 * or a world's lock state changes, it publishes the selected world's id and lock state as the
 * "WORLD_SELECT" and "WORLD_LOCKED" transients.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollList))]
public class WorldList : MonoBehaviour
{
    public WorldListItem itemPrefab;

    ScrollList _scrollList;

    private bool _initialised;

    void OnEnable()
    {
        // OnEnable runs before Start, so the ScrollList reference must be fetched here as well.
        InitProperties();
        _scrollList.sigSelectionChanged += OnSelectionChanged;
    }

    void OnDisable()
    {
        _scrollList.sigSelectionChanged -= OnSelectionChanged;
    }

    void Start()
    {
        InitProperties();

        if (itemPrefab != null)
        {
            // Remove all existing items if in hierarchy
            _scrollList.Clear();

            var worlds = RaceManager.Instance.Worlds;
            for (int i = 0; i < worlds.Count; i++)
            {
                var item = Instantiate<WorldListItem>(itemPrefab);
                item.SetWorld(worlds[i]);
                item.sigLockedChanged += OnWorldLockedChanged;

                _scrollList.AddItem(item);
            }
        }

        _scrollList.RebuildLayout();

        RaceManager.sigRaceChanged += OnRaceChanged;
        OnRaceChanged(RaceManager.Instance.Race);

        // Transient updates are ignored until the items are built and the race's world is
        // selected, then run once here.
        _initialised = true;
        UpdateTransientValues();
    }

    void InitProperties()
    {
        if (_scrollList == null)
        {
            _scrollList = GetComponent<ScrollList>();
        }
    }

    void OnWorldLockedChanged(WorldListItem item)
    {
        UpdateTransientValues();
    }

    void OnSelectionChanged(ScrollListItem item)
    {
        UpdateTransientValues();
    }

    void UpdateTransientValues()
    {
        if (!_initialised)
        {
            return;
        }

        InitProperties();

        // Update Transient values - should be done differently
        var selected = _scrollList.Selected;
        if (selected != null)
        {
            var worldItem = selected.GetComponent<WorldListItem>();
            if (worldItem != null)
            {
                Transient.SetString("WORLD_SELECT", worldItem.WorldId);
                Transient.SetBool("WORLD_LOCKED", worldItem.IsLocked);
            }
        }
    }

    void OnRaceChanged(Race race)
    {
        var worldList = RaceManager.Instance.Worlds;
        // FindIndex gives -1 when the race's world is not in the list, and that index is still
        // passed on.
        int raceWorldIx = worldList.FindIndex((string x) => { return x == race.World; });
        if (_scrollList.SelectedIx != raceWorldIx)
        {
            _scrollList.SetSelectionImmediately(raceWorldIx);
        }
    }
}
