using UnityEngine;

public class CollisionHelper {

	/// <summary>
	/// Determines if line segment crosses the given AABB (x,z components of vectors only).
	/// If not, proceed no further in checking collision; you're done.
	/// http://stackoverflow.com/questions/99353/how-to-test-if-a-line-segment-intersects-an-axis-aligned-rectange-in-2d
	/// </summary>
	public static bool LineIntersectBounds2D(Vector3 p1, Vector3 p2, Bounds bounds)
	{
		float x1 = p1.x;
		float y1 = p1.z;
		float x2 = p2.x;
		float y2 = p2.z;
		
		float left = bounds.min.x;
		float top = bounds.min.z;
		float right = bounds.max.x;
		float bottom = bounds.max.z;

		// Quick rejection: both endpoints on the same outside side of the box means no crossing.
		if (x1 <= left && x2 <= left || y1 <= top && y2 <= top || x1 >= right && x2 >= right || y1 >= bottom && y2 >= bottom) {
			return false;
		}
		
		
		// Works in x/z only; a segment with equal x gives an infinite slope, and one with equal z
		// gives zero, making the x tests divide by zero.
		float m = (y2 - y1) / (x2 - x1);
		
		float y = m * (left - x1) + y1;
		// Strict comparisons, so touching an edge or corner exactly does not count as crossing.
		if (y > top && y < bottom)
			return true;
		y = m * (right - x1) + y1;
		if (y > top && y < bottom)
			return true;
		
		float x = (top - y1) / m + x1;
		if (x > left && x < right)
			return true;
		x = (bottom - y1) / m + x1;
		if (x > left && x < right)
			return true;
		
		return false;
	}
}
