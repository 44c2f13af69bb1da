/*
 * Each frame, places this object on the track beside the player proxy, at the proxy's lateral
 * offset and shifted along the track by offset. It cuts a piece of the global track path starting
 * one point behind the proxy and offsets that piece sideways by the proxy's lateral offset. It
 * then finds the proxy's nearest point on that shifted piece, turns it into a distance, and
 * samples position and, if requested, rotation further along by offset. The four scratch paths and
 * caches are cleared and refilled each frame, so nothing carries over between frames.
 */
using UnityEngine;
using MiniJSON;

public class SnapToTrackPath : MonoBehaviour
{
    //--------------
    // Editor Exposed
    //--------------
    public Track track = null;
    public VehicleProxy parentProxy = null;

    public float offset = 0;
    public bool applyRotation = false;

    //--------------
    // Private
    //--------------
    [SerializeField] private TrackPosition _trackPosition;

    /// <summary>
    /// Scratch buffers reused on every Update, so no new path lists are allocated each frame.
    /// </summary>
    private ListOfVector2 _tempPath = new ListOfVector2();
    private PathUtility.Cache _tempCache = new PathUtility.Cache();

    private ListOfVector2 _offsetPath = new ListOfVector2();
    private PathUtility.Cache _offsetCache = new PathUtility.Cache();

    //--------------
    // Methods
    //--------------

    // Use this for initialization
    void Start ()
    {
        if (track == null)
        {
            track = Track.Instance;
        }
    }

    // Update is called once per frame
    void Update () 
    {
        if (parentProxy == null && GameManager.Instance != null)
        {
            parentProxy = GameManager.Instance.PlayerProxy;
        }

        // Any missing input, or an empty track path, skips the frame and leaves the transform
        // where it was.
        if (track == null || track.TrackPath.Count == 0 || parentProxy == null)
        {
            return;
        }

        _tempPath.Clear();
        _tempCache.Clear();

        _offsetPath.Clear();
        _offsetCache.Clear();

        Vector3 currentWorldPosition = parentProxy.transform.position;
        _trackPosition = parentProxy.TrackPosition;

        // Get the nearest track section on the lateral position
        int nearestIndex = Mathf.Max(_trackPosition.trackIx - 1, 0);
        // This gives how far past that path point the proxy is. For example, trackDistance 212
        // with point 4 at 200 along the path gives 12.
        float nearestAlpha = _trackPosition.trackDistance - PathUtility.DistanceAtPoint(track.TrackPath, nearestIndex, 0, track.TrackPathCache);

        // Create a piece of path to work on
        PathUtility.Extract(_tempPath, _tempCache, track.TrackPath, nearestIndex, nearestAlpha + offset, track.TrackPathCache);
        PathUtility.Offset(_offsetPath, _tempPath, _trackPosition.offset, PathUtility.PathType.Open, _tempCache);

        // Reposition the player on new section of track
        PathUtility.GetNearestPoint(Handy.Vector3DToVector2D(currentWorldPosition), _offsetPath, PathUtility.PathType.Open, out nearestIndex, out nearestAlpha );
        // The nearest index and segment fraction are turned into a distance along the offset
        // piece, so the offset can be added in path units.
        nearestAlpha = PathUtility.DistanceAtPoint(_offsetPath, nearestIndex, nearestAlpha, _offsetCache);

        transform.position = PathUtility.PositionAtDistance(_offsetPath, nearestAlpha + offset, PathUtility.PathType.Open, _offsetCache);

        if (applyRotation)
        {
            transform.rotation = PathUtility.RotationAtDistance(_offsetPath, nearestAlpha + offset, PathUtility.PathType.Open, _offsetCache);
        }
    }
}
