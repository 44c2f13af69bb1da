/*
 * One row of the race list. It shows a race's name, its number in the active world, best and
 * friend times, best place, mission state, lock state and world color, and it marks itself when
 * RACE_SELECT names its race. SetRace moves the subscriptions to the new race's change events,
 * each of which reruns Refresh; a language change does the same. Awake subscribes once and
 * OnDestroy unsubscribes and releases the race. StartRace starts an unlocked race through
 * RaceManager and GameManager, or opens the store on races when it is locked.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;
using System.Text;

public class RaceListItem : ScrollListItem, ISelectHandler
{
    [SerializeField]
    private TypogenicText _name;
    [SerializeField]
    private TypogenicText _raceNumber;
    [SerializeField]
    private TypogenicText _bestTime;
    [SerializeField]
    private TypogenicText _friendUserName;
    [SerializeField]
    private TypogenicText _friendTime;
    [SerializeField]
    private TypogenicText _notPlaced;
    [SerializeField]
    private TypogenicText _bestPosition;
    [SerializeField]
    private TypogenicText _missionCompleteYes;
    [SerializeField]
    private TypogenicText _missionCompleteNo;

    [SerializeField]
    private List<Graphic> _colorableGraphics = new List<Graphic>();

    [SerializeField]
    private MeshFilter _bestPositionMeshFilter;
    [SerializeField]
    private List<Mesh> _bestPositionMeshes = new List<Mesh>();

    [SerializeField]
    private GameObject _lockedObject;
    [SerializeField]
    private GameObject _unlockedObject;
    [SerializeField]
    private GameObject _selectedObject;

    [SerializeField]
    private Mesh _maximumRaceMesh;

    /// <summary>
    /// This is serialized, so it can hold a race before SetRace is called; SetRace acts only when
    /// the race differs.
    /// </summary>
    [SerializeField]
    private Race _race;
    public Race Race { get { return _race; } }

    public string RaceId { get { return _race.Id; } }

    /// <summary>
    /// This guards Awake's subscriptions so they are added once.
    /// </summary>
    private bool _initialised;

    /// <summary>
    /// The race-number text is built in this buffer, and its Length is reset to 0 before each use.
    /// </summary>
    private StringBuilder _sb = new StringBuilder();

    private void Awake()
    {
        if (!_initialised)
        {
            _initialised = true;

            Transient.AddChangedSignal("RACE_SELECT", OnRaceSelected);
            // The current selection is applied at once, without waiting for the next change.
            OnRaceSelected("RACE_SELECT");

            LocalizationManager.sigLanguageChanged += OnLanguageChanged;
        }
    }

    private void OnDestroy()
    {
        Transient.RemoveChangedSignal("RACE_SELECT", OnRaceSelected);
        LocalizationManager.sigLanguageChanged -= OnLanguageChanged;
        // Setting null unsubscribes from the current race's events, and Refresh then returns
        // early.
        SetRace(null);
    }

    private void OnLanguageChanged()
    {
        Refresh();
    }

    public void SetRace(Race race)
    {
        if (_race != race)
        {
            if (_race != null)
            {
                _race.sigLockedChanged -= OnRaceLockedChanged;
                _race.sigBestPositionChanged -= OnRaceBestPositionChanged;
                _race.sigBestTimeChanged -= OnRaceBestTimeChanged;
                _race.sigMissionStatusChanged -= OnRaceMissionStatusChanged;
            }

            _race = race;

            if (_race != null)
            {
                _race.sigLockedChanged += OnRaceLockedChanged;
                _race.sigBestPositionChanged += OnRaceBestPositionChanged;
                _race.sigBestTimeChanged += OnRaceBestTimeChanged;
                _race.sigMissionStatusChanged += OnRaceMissionStatusChanged;
            }

            Refresh();
        }
    }

    private void Refresh()
    {
        if (_race == null)
        {
            return;
        }

        if (_name != null)
        {
            _name.Text = _race.Id;
        }

        if (_raceNumber != null)
        {
            _sb.Length = 0;
            // Index is zero-based, so index 2 with 8 races in the active world shows "3 / 8"; the
            // total comes from the active world.
            _sb.Append((_race.Index + 1).ToString());
            _sb.Append(" / ");
            _sb.Append(RaceManager.Instance.RaceCountInActiveWorld.ToString());

            _raceNumber.Text = _sb.ToString();
        }

        if (_bestTime != null)
        {
            if (_race.IsBestTimeSet)
            {
                _bestTime.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TIME", _race.BestTime);
            }
            else
            {
                // An unset best time shows the localized NOT_SET_LABEL, while unset friend data
                // leaves both friend labels empty.
                _bestTime.Text = LocalizationManager.Localize("NOT_SET_LABEL");
            }
        }

        if (_friendUserName != null)
        {
            if (_race.IsFriendTimeSet)
            {
                _friendUserName.Text = _race.FriendUserName;
            }
            else
            {
                _friendUserName.Text = string.Empty;
            }
        }

        if (_friendTime != null)
        {
            if (_race.IsFriendTimeSet)
            {
                _friendTime.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TIME", _race.FriendTime);
            }
            else
            {
                _friendTime.Text = string.Empty;
            }
        }

        World world = WorldManager.Instance.GetWorld(_race.World);
        // Every assigned graphic takes the world's UI color; null entries are skipped.
        for (int graphicIx = 0; graphicIx < _colorableGraphics.Count; graphicIx++)
        {
            if (_colorableGraphics[graphicIx] != null)
            {
                _colorableGraphics[graphicIx].color = world.UIColor;
            }
        }

        bool locked = _race.IsLocked;
        // Unity's object-to-bool test is false for both null and destroyed objects.
        if (_lockedObject)
        {
            _lockedObject.SetActive(locked);
        }
        if (_unlockedObject)
        {
            _unlockedObject.SetActive(!locked);
        }

        int bestPos = _race.BestPosition;
        if (_bestPositionMeshFilter)
        {
            Mesh mesh = null;
            // A first-place mission completion overrides the place mesh. Otherwise BestPosition
            // indexes _bestPositionMeshes, so best place 1 with three meshes uses the second. A
            // place outside the list, such as -1, clears the mesh.
            if (_race.MissionStatus == Race.MissionState.CompletedInFirstPlace)
            {
                mesh = _maximumRaceMesh;
            }
            else if (bestPos >= 0 && bestPos < _bestPositionMeshes.Count)
            {
                mesh = _bestPositionMeshes[bestPos];
            }
            _bestPositionMeshFilter.sharedMesh = mesh;
        }

        if (_bestPosition != null)
        {
            // Places 0 to 2 enable this label and every other value enables _notPlaced, so at most
            // one of the two shows. A best place of 5 is shown formatted in _notPlaced, while -1
            // shows NOT_PLACED_LABEL.
            _bestPosition.enabled = ((bestPos >= 0) && (bestPos < 3));
            if (_bestPosition.enabled)
            {
                _bestPosition.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_POSITION_HASH", bestPos);
            }
        }

        if (_notPlaced != null)
        {
            _notPlaced.enabled = (bestPos < 0 || bestPos >= 3);
            if (_notPlaced.enabled)
            {
                if (bestPos < 0)
                {
                    _notPlaced.Text = LocalizationManager.Localize("NOT_PLACED_LABEL");
                }
                else
                {
                    _notPlaced.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_POSITION_HASH", bestPos);
                }
            }
        }

        bool missionComplete = _race.IsMissionComplete;

        if (_missionCompleteYes != null)
        {
            _missionCompleteYes.enabled = missionComplete;
        }

        if (_missionCompleteNo != null)
        {
            _missionCompleteNo.enabled = !missionComplete;
        }

        // The row may have shown another race, so its selected marker is set again.
        OnRaceSelected("RACE_SELECT");
    }

    public void OnSelect(BaseEventData eventData)
    {
        // _parentList comes from ScrollListItem; selection through the event system makes this row
        // the list's target.
        _parentList.SetTarget(this);
    }

    private void OnRaceSelected(string transientId)
    {
        string raceId = Transient.GetString(transientId, string.Empty);

        bool selected = false;
        // With no race or no marker, nothing matches and the marker is hidden.
        if (_selectedObject != null && _race != null)
        {
            selected = _race.Id == raceId;
        }
        if (_selectedObject != null)
        {
            _selectedObject.SetActive(selected);
        }
    }

    private void OnRaceLockedChanged(Race race)
    {
        Refresh();
    }

    private void OnRaceBestPositionChanged(Race race)
    {
        Refresh();
    }

    private void OnRaceBestTimeChanged(Race race)
    {
        Refresh();
    }

    private void OnRaceMissionStatusChanged(Race race)
    {
        Refresh();
    }

    public void StartRace()
    {
        if (_race != null)
        {
            if (!_race.IsLocked)
            {
                // The race is made active by id before GameManager is asked to start.
                RaceManager.Instance.SetRace(_race.Id);

                GameManager.Instance.OnStartRace();
            }
            else
            {
                // A locked race opens the store with only the "Races" flag.
                List<string> storeFlags = new List<string>();
                storeFlags.Add("Races");
                StoreScreen.Instance.ShowWithFlags(storeFlags);
            }
        }
    }
}
