using UnityEngine;

// Pooled 2D paths, filled from clipper results.
public class PathPool : ListPool<Vector2>
{
}
