/*
 * Shows one world in the world list: its title, unlock criteria, diorama mesh and tint, with the
 * locked state taken from the world's races. SetWorld stores the id and refreshes. While the race
 * list is empty, InitProperties fetches the world's races and subscribes to their lock changes and
 * to RaceManager's world-criteria signal, both of which refresh the item. sigLockedChanged tells
 * listeners when the locked state flips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WorldListItem : ScrollListItem, ISelectHandler
{
    [SerializeField] TypogenicText _title;
    [SerializeField] TypogenicText _unlockCriteria;
    [SerializeField] MeshFilter _meshFilter;
    MeshRenderer _meshRenderer;

    [SerializeField]
    public Color _lockedTextCol = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [SerializeField]
    public Color _unlockedTextCol = new Color(1f, 1f, 1f, 1f);
    [SerializeField]
    public Color _lockedMeshTint = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [SerializeField]
    public Color _unlockedMeshTint = new Color(1f, 1f, 1f, 0f);

    private string _worldId;
    public string WorldId { get { return _worldId; } }
    
    private MaterialPropertyBlock _matPropBlock;
    private List<Race> _races = new List<Race>();
    private bool _islocked = true;
    public bool IsLocked
    {
        get { return _islocked; }
    }

    public System.Action<WorldListItem> sigLockedChanged;

    private void InitProperties()
    {
        if (_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }

        if (_meshRenderer == null && _meshFilter != null)
        {
            _meshRenderer = _meshFilter.GetComponent<MeshRenderer>();
        }

        // Races are looked up by _worldId, so SetWorld assigns the id before refreshing.
        if (_races.Count == 0)
        {
            _races.Clear();

            RaceManager.Instance.GetRacesForWorld(_worldId, _races);

            for (int i = 0; i < _races.Count; i++)
            {
                _races[i].sigLockedChanged += OnRaceLockedChanged;
            }

            RaceManager.sigWorldLockedCriteriaChanged += OnWorldLockedCriteriaChanged;
        }
    }

    public void SetWorld(string id)
    {
        _worldId = id;
        Refresh();
    }

    void Refresh()
    {
        InitProperties();

        var world = WorldManager.Instance.GetWorld(_worldId);
        UpdateIsLocked();

        if (_title != null)
        {
            _title.Text = _worldId;
            _title.ColorTopLeft = _islocked ? _lockedTextCol : _unlockedTextCol;
        }

        if (_unlockCriteria != null)
        {
            if (_islocked && _races.Count > 0)
            {
                // Uses the first race's criteria; a world with no races has none to show.
                _unlockCriteria.Text = RaceManager.Instance.GetRaceUnlockCriteria(_races[0]);
            }

            // The criteria text is hidden for unlocked worlds, whatever it last held.
            _unlockCriteria.gameObject.SetActive(_islocked);
        }

        if (_meshFilter != null)
        {
            _meshFilter.sharedMesh = world.DioramaMesh;
        }

        if (_meshRenderer != null)
        {
            _meshRenderer.GetPropertyBlock(_matPropBlock);
            // Locked worlds get the grey half-alpha tint and unlocked ones the white zero-alpha
            // tint.
            _matPropBlock.SetColor("_Tint", _islocked ? _lockedMeshTint : _unlockedMeshTint);
            _meshRenderer.SetPropertyBlock(_matPropBlock);
        }
    }

    void UpdateIsLocked()
    {
        // The world stays locked only if every race is locked. With 3 races and one unlocked, the
        // result is false; with no races, the world stays locked.
        bool newLocked = true;
        for (int i = 0; i < _races.Count; i++)
        {
            newLocked &= _races[i].IsLocked;
        }

        // The signal fires only on a change. _islocked starts true, so a fully locked world raises
        // nothing on its first refresh.
        if (_islocked != newLocked)
        {
            _islocked = newLocked;

            if (sigLockedChanged != null)
            {
                sigLockedChanged(this);
            }
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Selection from the event system makes this item its list's target.
        _parentList.SetTarget(this);
    }

    void OnRaceLockedChanged(Race race)
    {
        Refresh();
    }

    void OnWorldLockedCriteriaChanged(string worldId)
    {
        Refresh();
    }
}
