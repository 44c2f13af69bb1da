namespace Scripts.Core.Tools.UIShapes
{
	/// <summary>
	/// Cars' damage fills use HorizontalGradient, red on the left and green on the right.
	/// </summary>
	public enum TFillMode
	{
		Solid,
		HorizontalGradient,
		VerticalGradient,
		FourCorners
	}
}
