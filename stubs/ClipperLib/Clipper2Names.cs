// Part of the ClipperLib stand-in: converts Clipper 6 names and paths to and from Clipper2's.
using System.Collections.Generic;

namespace ClipperLib
{
	// Maps the Clipper 6 names onto Clipper2's (their numeric values differ).
	internal static class Clipper2Names
	{
		public static Clipper2Lib.ClipType Of(ClipType clipType)
		{
			switch (clipType)
			{
				case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
				case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
				case ClipType.ctXor: return Clipper2Lib.ClipType.Xor;
				default: return Clipper2Lib.ClipType.Difference;
			}
		}

		public static Clipper2Lib.FillRule Of(PolyFillType fillType)
		{
			switch (fillType)
			{
				case PolyFillType.pftNonZero: return Clipper2Lib.FillRule.NonZero;
				case PolyFillType.pftPositive: return Clipper2Lib.FillRule.Positive;
				case PolyFillType.pftNegative: return Clipper2Lib.FillRule.Negative;
				default: return Clipper2Lib.FillRule.EvenOdd;
			}
		}

		public static Clipper2Lib.JoinType Of(JoinType joinType)
		{
			switch (joinType)
			{
				case JoinType.jtRound: return Clipper2Lib.JoinType.Round;
				case JoinType.jtMiter: return Clipper2Lib.JoinType.Miter;
				default: return Clipper2Lib.JoinType.Square;
			}
		}

		public static Clipper2Lib.EndType Of(EndType endType)
		{
			switch (endType)
			{
				case EndType.etClosedLine: return Clipper2Lib.EndType.Joined;
				case EndType.etOpenButt: return Clipper2Lib.EndType.Butt;
				case EndType.etOpenSquare: return Clipper2Lib.EndType.Square;
				case EndType.etOpenRound: return Clipper2Lib.EndType.Round;
				default: return Clipper2Lib.EndType.Polygon;
			}
		}

		public static Clipper2Lib.Path64 PathOf(List<IntPoint> path)
		{
			Clipper2Lib.Path64 result = new Clipper2Lib.Path64(path.Count);
			for (int i = 0; i < path.Count; i++)
			{
				result.Add(new Clipper2Lib.Point64(path[i].X, path[i].Y));
			}
			return result;
		}

		public static void CopyPath(Clipper2Lib.Path64 path, List<IntPoint> result)
		{
			for (int i = 0; i < path.Count; i++)
			{
				result.Add(new IntPoint(path[i].X, path[i].Y));
			}
		}

		public static void CopyPaths(Clipper2Lib.Paths64 paths, List<List<IntPoint>> result)
		{
			for (int i = 0; i < paths.Count; i++)
			{
				List<IntPoint> path = new List<IntPoint>(paths[i].Count);
				CopyPath(paths[i], path);
				result.Add(path);
			}
		}

		public static void CopyPaths(Clipper2Lib.Paths64 paths, IntPathPool result)
		{
			for (int i = 0; i < paths.Count; i++)
			{
				CopyPath(paths[i], result.Take());
			}
		}
	}
}
