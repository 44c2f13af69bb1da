/*
 * Holds open polylines for one road section and the derived distances, normals and points along
 * them. SectionPath keeps its points together with a PathUtility cache, answers every query by
 * passing both to PathUtility as an open path, and clears the cache whenever it replaces or
 * empties its points. SectionPaths groups a centre line, two road edges, two terrain edges, the
 * widths and three lane lists. It also owns a pool that TakePath draws extra paths from; its Clear
 * resets each of these at once.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class SectionPath
{
    //--------------
    // Private
    //--------------
    private ListOfVector2 _points = new ListOfVector2();
    /// <summary>
    /// Must be cleared whenever _points changes, as Clear and SetPoints do. Points returns the list
    /// itself, so edits made through it are not followed by a cache clear here.
    /// </summary>
    private PathUtility.Cache _cache = new PathUtility.Cache();

    //--------------
    // Public
    //--------------
    public SectionPath()
    {

    }

    //--------------
    // Getters / Setters
    //--------------
    public ListOfVector2 Points { get { return _points; } }
    public PathUtility.Cache Cache { get { return _cache; } }

    /// <summary>
    /// These are recomputed through PathUtility on each access; only the shared cache keeps
    /// repeated calls from redoing the work.
    /// </summary>
    public List<float> Distances { get { return PathUtility.GenerateDistances(_points, _cache); } }
    public float Distance { get { return PathUtility.GenerateTotalDistance(_points, PathUtility.PathType.Open, _cache); } }
    public List<Vector2> Normals { get { return PathUtility.GenerateNormals(_points, PathUtility.PathType.Open, _cache); } }

    //--------------
    // Methods
    //--------------

    public void Clear()
    {
        _points.Clear();
        _cache.Clear();
    }

    /// <summary>
    /// Points are copied one by one, so later changes to the caller's list do not reach this path.
    /// The cache is cleared only after the copy, so no stale lengths survive.
    /// </summary>
    public void SetPoints(List<Vector2> points)
    {
        _points.Clear();
        for (int i = 0; i < points.Count; ++i)
        {
            _points.Add(points[i]);
        }
        _cache.Clear();
    }

    /// <summary>
    /// Distance is measured along the open polyline from its first point, in the same units as
    /// Distance.
    /// </summary>
    public Vector2 PointAtDistance(float distance)
    {
        return PathUtility.PointAtDistance(_points, distance, PathUtility.PathType.Open, _cache);
    }

    public Vector2 ForwardAtDistance(float distance)
    {
        return PathUtility.ForwardAtDistance(_points, distance, PathUtility.PathType.Open, _cache);
    }

    public Vector2 NormalAtDistance(float distance)
    {
        return PathUtility.NormalAtDistance(_points, distance, PathUtility.PathType.Open, _cache);
    }
}

[System.Serializable]
public class SectionPaths
{
    //--------------
    // Types
    //--------------
    public class PathHit
    {
        //--------------
        // Public
        //--------------
        public float alpha;
        public float distance;
        public Vector2 point;
    }

    //--------------
    // Paths
    public enum PathType
    {
        CentreLine
    }

    //--------------
    // Paths
    public SectionPath centerLine;
    /// <summary>
    /// Both edge arrays always hold two entries; the constructor fills every slot so Clear can call
    /// into each without null checks.
    /// </summary>
    public SectionPath[] roadEdges = new SectionPath[2];
    public SectionPath[] terrainEdges = new SectionPath[2];
    public float maxRoadWidth;
    public float terrainWidth;

    // Lanes
    private List<SectionPath> _laneMarkers = new List<SectionPath>();
    private List<SectionPath> _forwardLanes = new List<SectionPath>();
    private List<SectionPath> _oncomingLanes = new List<SectionPath>();


    // Pools
    [SerializeField][HideInInspector]
    private Pool<SectionPath> _sectionPathPool;


    public SectionPaths()
    {
        centerLine = new SectionPath();
        roadEdges[0] = new SectionPath();
        roadEdges[1] = new SectionPath();
        terrainEdges[0] = new SectionPath();
        terrainEdges[1] = new SectionPath();

        // Each path returned to the pool is emptied through SectionPath.Clear, so a reused path
        // never keeps points or cached values from its last use.
        _sectionPathPool = new Pool<SectionPath>(true);
        _sectionPathPool.ClearFunc = path=>path.Clear();
    }


    #region Getters/Setters
    //--------------
    // Getters / Setters
    //--------------

    public List<SectionPath> LaneMarkers { get { return _laneMarkers; } }
    public List<SectionPath> ForwardLanes { get { return _forwardLanes; } }
    public List<SectionPath> OncomingLanes { get { return _oncomingLanes; } }

    #endregion Getters/Setters

    #region Methods
    //--------------
    // Methods
    //--------------
    public void Clear()
    {
        centerLine.Clear();
        roadEdges[0].Clear();
        roadEdges[1].Clear();
        terrainEdges[0].Clear();
        terrainEdges[1].Clear();

        _laneMarkers.Clear();
        _forwardLanes.Clear();
        _oncomingLanes.Clear();
        // This runs after the lane lists are emptied; it resets the pool, which also holds the
        // paths TakePath handed out.
        _sectionPathPool.Clear();

        maxRoadWidth = 0;
        terrainWidth = 0;
    }

    // Take a section path
    public SectionPath TakePath()
    {
        // The returned path comes from the pool, so its lifetime ends at the next Clear of this
        // object.
        return _sectionPathPool.Take();
    }


    #endregion Methods

}
