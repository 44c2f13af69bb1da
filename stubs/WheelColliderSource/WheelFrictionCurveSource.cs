// Stand-in for WheelFrictionCurveSource (community wheel-collider script): a tyre's grip; stiffness scales the friction force.
public struct WheelFrictionCurveSource
{
	public float stiffness;

	public WheelFrictionCurveSource(float stiffness)
	{
		this.stiffness = stiffness;
	}
}
