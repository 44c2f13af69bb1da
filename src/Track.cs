/*
 * Keeps the ordered chain of spawned section instances and turns it into one track. Distances are
 * absolute: every section's start is the distance of removed sections (the archived distance) plus
 * the lengths of the instances before it. Adding, removing or moving sections rebuilds one merged
 * track path and raises sigTrackPathChanged. World positions are mapped to a track position by
 * finding the containing section and the nearest point on its path. Distances, with an optional
 * lateral offset, are mapped back to world space, and lane queries map a distance onto per-section
 * lane paths. The most recently awoken or reloaded instance is exposed as Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;


public class Track : MonoBehaviour, IScriptReloadListener
{

    //-------------
    // Editor Per
    //-------------

    public GameObject sectionPrefab;

    //-------------
    // Private
    //-------------

    protected static Track _instance = null;



    /// <summary>
    /// Sum of the distances of every instance removed so far, so distances of the remaining
    /// sections stay unchanged after the front of the track is dropped.
    /// </summary>
    private float _archivedTrackDistance = 0;

    /// <summary>
    /// Kept in track order: AddSection appends at the end, and every distance and index lookup
    /// walks this list from the front.
    /// </summary>
    [SerializeField] protected List<SectionInstance> _sectionInstances = new List<SectionInstance>();
    public int sectionInstancePoolCapacity = 10;


    //--------------
    // Track Path
    //--------------
    [SerializeField][HideInInspector]
    private ListOfVector2 _trackPath = new ListOfVector2();

    /// <summary>
    /// Cleared together with _trackPath in UpdateTrackPath, so cached lengths always match the
    /// merged points.
    /// </summary>
    private PathUtility.Cache _trackPathCache = new PathUtility.Cache();
    //--------------
    // Track Path
    //--------------

    private List<int> _nearInstances = new List<int>();

    #region Events

    //--------------
    // Events
    //--------------
    [Header("Events")]
    public Action sigTrackPathChanged = null;
    /// <summary>
    /// Raised after the instance is despawned and the track path rebuilt, with the Section it held.
    /// </summary>
    public Action<Section> sigSectionRemoved = null;
    //--------------
    // Events
    //--------------

    #endregion Events

    #region Getters/Setters

    //--------------
    // Getters / Setters
    //--------------

    public static Track Instance { get { return _instance; } }
    public List<SectionInstance> SectionInstances { get { return _sectionInstances; } }
    public float ArchivedTrackDistance { get { return _archivedTrackDistance; } }
    public ListOfVector2 TrackPath { get { return _trackPath; } }
    /// <summary>
    /// Total distance since the start, including removed sections: archived distance plus each live
    /// instance's Distance.
    /// </summary>
    public float TrackDistance
    {
        get
        {
            float distance = _archivedTrackDistance;

            for (int i = 0; i < _sectionInstances.Count; i++)
            {
                distance += _sectionInstances[i].Distance;
            }

            return distance;
        }
    }
    public PathUtility.Cache TrackPathCache { get { return _trackPathCache; } }

    #endregion Getters/Setters

    #region Methods

    //--------------
    // Methods
    //--------------

    void Awake()
    {
        // The last Track to wake or reload becomes Instance; the other components here fall back
        // to it when no track is assigned.
        _instance = this;
    }

    public void OnScriptReload()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // The prefab's transform is reset before preloading, so pooled copies spawn from an
        // identity transform.
        sectionPrefab.transform.position = Vector3.zero;
        sectionPrefab.transform.rotation = Quaternion.identity;
        sectionPrefab.transform.localScale = Vector3.one;

        SimplePool.Preload(sectionPrefab, sectionInstancePoolCapacity);
    }

    /// <summary>
    /// All instances are moved first and the merged path is rebuilt afterwards, because it is
    /// copied from their paths.
    /// </summary>
    public void OnTranslate(Vector3 delta)
    {
        for (int i = 0; i < _sectionInstances.Count; ++i)
        {
            _sectionInstances[i].OnTranslate(delta);
        }

        UpdateTrackPath();
    }

    /// <summary>
    /// Adding the removed length to the archived distance before removal keeps TrackDistance and
    /// every later section's start distance unchanged. The Section is read before SetSection(null)
    /// so it can still be passed to sigSectionRemoved.
    /// </summary>
    public void RemoveSectionInstance(SectionInstance sectionInstance)
    {
        Section removedSection = sectionInstance.Section;

        _archivedTrackDistance += (sectionInstance.Distance);

        sectionInstance.SetSection(null);
        SimplePool.Despawn(sectionInstance.gameObject);
        _sectionInstances.Remove(sectionInstance);

        UpdateTrackPath();

        if (sigSectionRemoved != null)
        {
            sigSectionRemoved(removedSection);
        }
    }

    /// <summary>
    /// The new instance is placed relative to the current last instance before it is appended, then
    /// the merged path is rebuilt to include it.
    /// </summary>
    public void AddSection(Section section)
    {
        GameObject instance = SimplePool.Spawn(sectionPrefab, Vector3.zero, Quaternion.identity);
        SectionInstance sectionInstance = instance.GetComponent<SectionInstance>();

        sectionInstance.SetSection(section);

        instance.transform.parent = transform;

        // Apply the transformation due to previous sections
        if (_sectionInstances.Count > 0)
        {
            SectionInstance prevInstance = _sectionInstances[_sectionInstances.Count - 1];
            sectionInstance.TranslateToOtherSectionExit(prevInstance);
        }

        _sectionInstances.Add(sectionInstance);

        UpdateTrackPath();
    }

    /// <summary>
    /// The section must already have an instance in the track, which AddSection creates.
    /// </summary>
    public void DisplaySection(Section section)
    {
        SectionInstance sectionInstance = FindInstanceForSection(section);
        sectionInstance.EnableDisplay();
    }

    private SectionInstance FindInstanceForSection(Section section)
    {
        for (int i = 0; i < _sectionInstances.Count; i++)
        {
            if (_sectionInstances[i].Section == section)
            {
                return _sectionInstances[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the merged path from every instance in order, taking all but the last point of
    /// each. For instances with 5 and 4 points this gives 4 + 3 = 7 points.
    /// GetTrackPathIndexForSection counts with the same Count - 1 rule, so its indices line up with
    /// this path.
    /// </summary>
    private void UpdateTrackPath()
    {
        _trackPath.Clear();
        _trackPathCache.Clear();

        SectionInstance currInstance = null;
        for (int instanceIx = 0; instanceIx < SectionInstances.Count; instanceIx++)
        {
            currInstance = SectionInstances[instanceIx];
            for (int i = 0; i < (currInstance.TrackPath.Count - 1); i++)
            {
                _trackPath.Add(currInstance.TrackPath[i]);
            }
        }


        if (sigTrackPathChanged != null)
        {
            sigTrackPathChanged();
        }
    }

    //-----
    // World-to-Track Transform
    //-----
    public void WorldToTrackPosition(ref TrackPosition trackPosition, Vector3 worldPosition)
    {
        // First collects every instance whose 2D bounds contain the point into the _nearInstances
        // scratch list; bounds may overlap, so more than one can match.
        Vector2 worldPosition2d = Handy.Vector3DToVector2D(worldPosition);

        for (int instanceIx = 0; instanceIx < _sectionInstances.Count; instanceIx++)
        {
            SectionInstance currInstance = _sectionInstances[instanceIx];
            Bounds2D bounds = currInstance.Bounds;

            if (bounds.Contains(worldPosition2d))
            {
                _nearInstances.Add(instanceIx);
            }
        }



        // With no match this stays -1 and trackPosition is left as it was; one match is taken
        // directly, and several are compared by true distance to their paths.
        int nearestInstanceIx = -1;

        if (_nearInstances.Count == 1)
        {
            nearestInstanceIx = _nearInstances[0];
        }
        else if (_nearInstances.Count > 1)
        {
            float minDistance = float.MaxValue;

            for(int instanceIx = 0; instanceIx < _nearInstances.Count; instanceIx++)
            {
                int currIx = _nearInstances[instanceIx];
                ListOfVector2 points = _sectionInstances[currIx].TrackPath;


                // The nearest point on each candidate's path decides between overlapping bounds.
                // For example, candidates 2.0 and 0.5 away choose the second.
                Vector2 nearestPoint = PathUtility.GetNearestLinearPoint(worldPosition2d, points, PathUtility.PathType.Open);
                float distance = (nearestPoint - worldPosition2d).magnitude;

                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestInstanceIx = currIx;
                }
            }
        }


        if (nearestInstanceIx >= 0)
        {
            SectionInstance nearestInstance = _sectionInstances[nearestInstanceIx];
            ListOfVector2 nearestPoints = nearestInstance.TrackPath;
            PathUtility.Cache nearestCache = nearestInstance.TrackPathCache;

            int nearestIndex;
            float nearestAlpha;
            float nearestOffset;
            // Index, segment fraction and point come from the winning section's own path; the
            // steps below convert them to distances and to indices in the merged track.
            Vector2 nearestPoint = PathUtility.GetNearestLinearPoint(worldPosition2d, nearestInstance.TrackPath, PathUtility.PathType.Open, out nearestIndex, out nearestAlpha, out nearestOffset);

            float instanceStartDistance = GetStartDistanceForSection(nearestInstance);
            float distanceAlpha = PathUtility.GetDistanceForIndex(nearestPoints, nearestIndex, nearestAlpha, nearestCache);
            Vector2 tangentAlpha = PathUtility.ForwardAtDistance(nearestInstance.TrackPath, distanceAlpha, PathUtility.PathType.Open, nearestInstance.TrackPathCache);
            Vector2 normalAlpha = PathUtility.NormalAtDistance(nearestInstance.TrackPath, distanceAlpha, PathUtility.PathType.Open, nearestInstance.TrackPathCache);

            Vector2 nearestOffset2d = (worldPosition2d - nearestPoint);
            Vector2 nearestOffsetNormalized = nearestOffset2d.normalized;
            float angDiffNormal = Vector2.Angle(normalAlpha, nearestOffsetNormalized);
            float angDiffTangent = Vector2.Angle(tangentAlpha, nearestOffsetNormalized);

            // The sign says which side of the path the point lies on. An offset at 10° to the
            // normal and 80° to the forward vector gives +1. One at 170° to the normal and 90° to
            // the forward vector gives -1.
            float offsetSign = angDiffTangent <= angDiffNormal ? -1 : 1;

            // distance is absolute, trackDistance is measured from the start of the merged
            // _trackPath (archived part excluded), and trackIx is the index in that merged path.
            trackPosition.distance = instanceStartDistance + distanceAlpha;
            trackPosition.position = Handy.Vector2DToVector3D(nearestPoint, 0);
            trackPosition.offset = offsetSign * nearestOffset2d.magnitude;
            trackPosition.trackDistance = instanceStartDistance + distanceAlpha - _archivedTrackDistance;
            trackPosition.trackIx = GetTrackPathIndexForSection(nearestInstance) + nearestIndex;
            trackPosition.trackAlpha = nearestAlpha;
        }

        // The scratch list is emptied on every call, including when nothing matched, so the next
        // call starts fresh.
        _nearInstances.Clear();
    }

    /// <summary>
    /// Returns a default TrackPosition when no section's bounds contain the position.
    /// </summary>
    public TrackPosition WorldToTrackPosition(Vector3 worldPosition)
    {
        TrackPosition trackPosition = new TrackPosition();
        WorldToTrackPosition(ref trackPosition, worldPosition);
        return trackPosition;        
    }
    //-----
    // World-to-Track Transform
    //-----

    //-----
    // Track-to-World Transform
    //-----
    public Vector3 TrackToWorldPosition(TrackPosition trackPosition, float offset = 0)
    {
        // The tangent is the road's sideways direction (PathUtility's tangent is the path normal), so
        // the offset moves the point across the road, as WorldToTrackPosition measures it.
        Vector3 position = GetWorldPositionForDistance(trackPosition.distance + offset);
        position += (GetWorldTangentForDistance(trackPosition.distance + offset) * trackPosition.offset);

        return position;
    }

    /// <summary>
    /// The offset shifts the sampled distance along the track; the lateral offset is not applied to
    /// the normal.
    /// </summary>
    public Vector3 TrackToWorldNormal(TrackPosition trackPosition, float offset = 0)
    {
        return GetWorldNormalForDistance(trackPosition.distance + offset);
    }

    public Vector3 TrackToWorldForward(TrackPosition trackPosition, float offset = 0)
    {
        return GetWorldForwardForDistance(trackPosition.distance + offset);
    }
    //-----
    // Track-to-World Transform
    //-----

    //-----
    // Distance to/from position
    //-----
    public float DistanceAtPosition(TrackPosition trackPosition)
    {
        return trackPosition.distance;
    }
    //-----
    // Distance to/from position
    //-----

    //-----
    // Section / Section Path fetching
    //-----
    public float GetStartDistanceForSection(SectionInstance instance)
    {
        // Walks instances from the front, adding each length until the requested one is met. An
        // instance not in the list logs an error and yields 0.
        float distance = _archivedTrackDistance;

        for (int i = 0; i < _sectionInstances.Count; i++)
        {
            if (_sectionInstances[i] != instance)
            {
                distance += _sectionInstances[i].Distance;
            }
            else
            {
                return distance;
            }
        }

        Debug.LogError("Track.GetStartDistanceForSection - Section not found in track!");
        return 0;
    }

    public int GetTrackPathIndexForSection(SectionInstance instance)
    {
        // Each earlier instance adds Count - 1 points, matching how UpdateTrackPath builds the
        // merged path; an instance not found logs an error and yields 0.
        int pathIx = 0;

        for (int i = 0; i < _sectionInstances.Count; i++)
        {
            if (_sectionInstances[i] != instance)
            {
                pathIx += (_sectionInstances[i].TrackPath.Count - 1);
            }
            else
            {
                return pathIx;
            }
        }

        Debug.LogError("Track.GetTrackPathIndexForSection - Section not found in track!");
        return 0;
    }

    /// <summary>
    /// With archived distance 100 and sections of 50 and 30: distance 170 leaves 70, then 20, which
    /// falls inside the second section.
    /// </summary>
    public SectionInstance GetSectionInstanceForDistance(float distance)
    {
        SectionInstance sectionInstance = null;
        float curDistance = distance - _archivedTrackDistance;

        for (int i = 0; i < _sectionInstances.Count; i++)
        {
            float sectionDistance = _sectionInstances[i].Distance;

            if (sectionDistance > curDistance)
            {
                sectionInstance = _sectionInstances[i];
                break;
            }
            else
            {
                curDistance -= sectionDistance;
            }
        }

        // Distances past the end clamp to the last instance. Distances before the archived start
        // fall into the first instance with a negative local distance, and an empty track returns
        // null.
        if (sectionInstance == null && curDistance >= 0 && _sectionInstances.Count > 0)
        {
            // Return last instance
            sectionInstance = _sectionInstances[_sectionInstances.Count - 1];
        }

        return sectionInstance;
    }
    //-----
    // Section / Section Path fetching
    //-----

    //-----
    // Distance-based track access
    //-----
    public Vector3 GetWorldPositionForDistance(float distance)
    {
        // Points stay at the origin when no section exists; the 2D result is lifted into world
        // space at this object's height.
        Vector2 point = Vector2.zero;

        SectionInstance instance = GetSectionInstanceForDistance(distance);
        
        if (instance != null)
        {
            float instanceDistance = GetStartDistanceForSection(instance);
            float sectionDistance = distance - instanceDistance;

            point = PathUtility.PointAtDistance(instance.TrackPath, sectionDistance, PathUtility.PathType.Open, instance.TrackPathCache);
        }

        return Handy.Vector2DToVector3D(point, transform.position.y);
    }


    public Vector3 GetWorldNormalForDistance(float distance)
    {
        Vector2 normal = Vector2.zero;

        SectionInstance instance = GetSectionInstanceForDistance(distance);
        if (instance != null)
        {
            float instanceDistance = GetStartDistanceForSection(instance);
            float sectionDistance = distance - instanceDistance;

            normal = PathUtility.NormalAtDistance(instance.TrackPath, sectionDistance, PathUtility.PathType.Open, instance.TrackPathCache);
        }

        return Handy.Vector2DToVector3D(normal, 0);
    }

    public Vector3 GetWorldTangentForDistance(float distance)
    {
        Vector2 tangent = Vector2.zero;

        SectionInstance instance = GetSectionInstanceForDistance(distance);
        if (instance != null)
        {
            float instanceDistance = GetStartDistanceForSection(instance);
            float sectionDistance = distance - instanceDistance;

            tangent = PathUtility.TangentAtDistance(instance.TrackPath, sectionDistance, PathUtility.PathType.Open, instance.TrackPathCache);
        }

        return Handy.Vector2DToVector3D(tangent, 0);
    }

    /// <summary>
    /// Rotates the normal a quarter turn in the XZ plane, (x, z) to (-z, x). For example, a normal
    /// of (1, 0, 0) becomes (0, 0, 1).
    /// </summary>
    public Vector3 GetWorldForwardForDistance(float distance)
    {
        Vector3 forward = GetWorldNormalForDistance(distance);
        float tmp = forward.x;
        forward.x = -forward.z;
        forward.z = tmp;

        return forward;
    }
    //-----
    // Distance-based track access
    //-----

    //-----
    // Lanes
    //-----
    private SectionPath GetPathForLane(float distance, int lane, out float laneDistance, out Transform laneTransform)
    {
        // Lane 0 and distances outside any section return null with zero distance and no
        // transform; callers then fall back to their defaults.
        SectionPath path = null;
        laneDistance = 0;
        laneTransform = null;

        SectionInstance instance = GetSectionInstanceForDistance(distance);

        if (instance != null && lane != 0)
        {
            SectionPath derivedPath = instance.Section.paths.centerLine;

            float instanceDistance = GetStartDistanceForSection(instance);
            float sectionDistance = distance - instanceDistance;

            // We can approximate because although centerline and lane
            // lengths are different, they're of the same curvature
            float sectionAlpha = sectionDistance / derivedPath.Distance;

            // Positive lanes index ForwardLanes from 1 and negative lanes index OncomingLanes from
            // -1. Lane 2 maps to ForwardLanes[1], and lane -2 to OncomingLanes[1].
            if (lane > 0)
            {
                int laneIx = lane - 1;
                path = instance.Section.paths.ForwardLanes[laneIx];
            }
            else
            {
                int laneIx = 0 - lane - 1;
                path = instance.Section.paths.OncomingLanes[laneIx];
            }

            // The fraction along the centre line is reapplied to the lane's own length. A local
            // distance of 25 on a 100-long centre line, with a 110-long lane, gives 27.5.
            laneDistance = sectionAlpha * path.Distance;
            laneTransform = instance.transform;
        }

        return path;
    }

    public Vector3 GetLanePosition(float distance, int lane, float offset = 0)
    {
        Vector3 laneOffset = Vector3.zero;

        // Shift the distance towards the edge of the lane
        float modDistance = distance;
        // Forward lanes move ahead by offset and oncoming lanes move back by it, so a positive
        // offset always points in that lane's travel direction.
        modDistance += lane > 0 ? offset : -offset;

        Transform laneTransform;
        float laneDistance = 0;
        SectionPath path = GetPathForLane(modDistance, lane, out laneDistance, out laneTransform);

        if (path != null)
        {
            Vector2 laneLocalOffset = path.PointAtDistance(laneDistance);
            laneOffset = Handy.Vector2DToVector3D(laneLocalOffset, 0);
            // Lane points are in the section instance's local space and are mapped to world space
            // with its transform.
            laneOffset = laneTransform.TransformPoint(laneOffset);
        }

        // Height always comes from TrackGenerator, including the lane 0 case, which returns (0,
        // RoadHeight, 0).
        laneOffset.y = TrackGenerator.Instance.RoadHeight;
        return laneOffset;
    }

    public Vector3 GetLaneForward(float distance, int lane)
    {
        Vector3 laneForward = Vector3.forward;

        Transform laneTransform;
        float laneDistance = 0;
        SectionPath path = GetPathForLane(distance, lane, out laneDistance, out laneTransform);

        if (path != null)
        {
            Vector2 laneLocalForward = path.ForwardAtDistance(laneDistance);
            laneForward = Handy.Vector2DToVector3D(laneLocalForward, 0);
            laneForward = laneTransform.TransformVector(laneForward);

            // Oncoming lane paths are stored in the forward direction, so the vector is flipped to
            // point the way that traffic drives.
            if (lane < 0)
            {
                laneForward = -laneForward;
            }
        }

        return laneForward;
    }

    public Vector3 GetLaneNormal(float distance, int lane)
    {
        Vector3 laneNormal = Vector3.forward;

        Transform laneTransform;
        float laneDistance = 0;
        SectionPath path = GetPathForLane(distance, lane, out laneDistance, out laneTransform);

        if (path != null)
        {
            Vector2 laneLocalNormal = path.NormalAtDistance(laneDistance);
            laneNormal = Handy.Vector2DToVector3D(laneLocalNormal, 0);
            laneNormal = laneTransform.TransformVector(laneNormal);

            // Flipped for oncoming lanes, as in GetLaneForward.
            if (lane < 0)
            {
                laneNormal = -laneNormal;
            }
        }

        return laneNormal;
    }

    public float GetLaneOffset(float distance, int lane)
    {
        float laneOffset = 0;

        if (lane == 0)
        {
            return laneOffset;
        }

        SectionInstance instance = GetSectionInstanceForDistance(distance);

        if (instance != null)
        {
            float instanceDistance = GetStartDistanceForSection(instance);
            // Unlike GetPathForLane, the same local distance is sampled on the lane path and the
            // centre line, without rescaling by their lengths.
            float sectionDistance = distance - instanceDistance;

            SectionPath lanePath = null;
            if (lane > 0)
            {
                int laneIx = lane - 1;
                lanePath = instance.Section.paths.ForwardLanes[laneIx];
            }
            else
            {
                int laneIx = 0 - lane - 1;
                lanePath = instance.Section.paths.OncomingLanes[laneIx];
            }

            // The implicit conversions put both points in XY, so this is the planar distance
            // between lane and centre line, negated for oncoming lanes.
            Vector3 lanePosition = lanePath.PointAtDistance(sectionDistance);
            Vector3 centerPosition = instance.Section.paths.centerLine.PointAtDistance(sectionDistance);

            laneOffset = (lanePosition - centerPosition).magnitude;

            if (lane < 0)
            {
                laneOffset = -laneOffset;
            }
        }

        return laneOffset;
    }
    //-----
    // Lanes
    //-----

    #endregion Methods

    //--------------
    // Queries
    //--------------
    public bool CheckForSectionOverlap(SectionInstance sectionInstance)
    {
        // The loop stops before instanceIx - 1, so the instance directly before this one is never
        // tested. Hidden instances are skipped, and an instance not in the list gives -1, so the
        // loop does not run and the result is false.
        int instanceIx = _sectionInstances.FindIndex(x=>x==sectionInstance);

        for (int i = 0; i < (instanceIx - 1); ++i)
        {
            if (_sectionInstances[i].DisplayEnabled == false)
            {
                continue;
            }

            if (sectionInstance == _sectionInstances[i])
            {
                continue;
            }

            if (_sectionInstances[i].Bounds.Intersects(sectionInstance.Bounds))
            {
                return true;
            }
        }

        return false;
    }
}
