/*
 * Tags scene objects with a category and gives access to an optional mesh LOD selector; both are
 * set in the Inspector and exposed read-only.
 */
using UnityEngine;
using MiniJSON;

// Classifies the types of instances
public enum TrackObjectType
{
    FollowLookAtSpot,
    TrackAnim,
    PlayerProxy
}

public class TrackObject : MonoBehaviour
{
    //--------------
    // Types
    //--------------
    #region Member Variables
    //--------------
    // Data Members
    //--------------
    [SerializeField]
    private TrackObjectType _type;
    /// <summary>
    /// Private serialized fields, editable in the Inspector but readable only through the getters
    /// below.
    /// </summary>
    [SerializeField]
    private MeshLODSelector _meshLODSelector = null;
    #endregion Member Variables
    #region Getters/Setters
    //--------------
    // Getters / Setters
    //--------------

    public TrackObjectType Type { get { return _type; } }
    public MeshLODSelector MeshLODSelector { get { return _meshLODSelector; } }
    #endregion Getters/Setters
    //--------------
    // Public
    //--------------
}
