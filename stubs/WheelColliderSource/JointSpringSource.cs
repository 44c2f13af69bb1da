// Stand-in for the suspension spring of WheelColliderSource (community wheel-collider script): a class, so callers set its values through the property.
[System.Serializable]
public class JointSpringSource
{
	public float Spring;
	public float Damper;
	// Rest point along the suspension travel: 0 fully compressed, 1 fully extended.
	public float TargetPosition = 0.5f;
}
