/*
 * Sets this object's mesh from a race result: a special mesh for a first-place mission completion,
 * otherwise the mesh for the finishing place. It listens for RaceManager's race-finished signal.
 * When RaceManager exists at Awake, the last result stored in the RACE_POSITION and
 * RACE_MISSION_STATUS transients is applied at once.
 */
using UnityEngine;

using System.Collections.Generic;

public class RacePositionMesh : MonoBehaviour
{
    [SerializeField]
    private Mesh _maximumRaceMesh;

    [SerializeField]
    private List<Mesh> _racePositionMeshes = new List<Mesh>();

    private MeshFilter _meshFilter;

    private bool _initialised;

    void Awake()
    {
        if (!_initialised)
        {
            RaceManager.sigRaceFinished += OnRaceFinished;

            if (RaceManager.Instance != null)
            {
                Race race = RaceManager.Instance.Race;
                int racePosition = Transient.GetInt("RACE_POSITION", 0);
                // The mission status is stored as an int and cast back; a missing key gives 0 for
                // both values.
                Race.MissionState missionStatus = (Race.MissionState)Transient.GetInt("RACE_MISSION_STATUS", 0);
                OnRaceFinished(race, racePosition, missionStatus);
            }

            _initialised = true;
        }
    }

    void OnDestroy()
    {
        RaceManager.sigRaceFinished -= OnRaceFinished;
    }

    private void InitProperties()
    {
        if (_meshFilter == null)
        {
            _meshFilter = GetComponent<MeshFilter>();
        }
    }

    private void OnRaceFinished(Race race, int position, Race.MissionState missionStatus)
    {
        InitProperties();

        // Without a MeshFilter on this object, results are ignored.
        if (_meshFilter == null)
        {
            return;
        }

        Mesh mesh = null;
        if (missionStatus == Race.MissionState.CompletedInFirstPlace)
        {
            mesh = _maximumRaceMesh;
        }
        else if (position < _racePositionMeshes.Count)
        {
            mesh = _racePositionMeshes[position];
        }

        // sharedMesh assigns the mesh asset itself, without an instanced copy.
        _meshFilter.sharedMesh = mesh;
    }
}
