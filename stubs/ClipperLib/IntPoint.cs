// Stand-in for ClipperLib.IntPoint (Clipper 6): a point in fixed-point units; the double constructor truncates as Clipper 6 does.
namespace ClipperLib
{
	public struct IntPoint
	{
		public long X;
		public long Y;

		public IntPoint(long x, long y)
		{
			X = x;
			Y = y;
		}

		public IntPoint(double x, double y)
		{
			X = (long)x;
			Y = (long)y;
		}
	}
}
