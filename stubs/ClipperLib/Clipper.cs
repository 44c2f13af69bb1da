// Stand-in for ClipperLib.Clipper (Clipper 6, with the game's IntPathPool overload) over Clipper2's Clipper64; collinear points are removed as in Clipper 6.
using System.Collections.Generic;

namespace ClipperLib
{
	public class Clipper
	{
		private readonly Clipper2Lib.Clipper64 _clipper = new Clipper2Lib.Clipper64();
		private readonly Clipper2Lib.Paths64 _solution = new Clipper2Lib.Paths64();

		public Clipper()
		{
			_clipper.PreserveCollinear = false;
		}

		public void Clear()
		{
			_clipper.Clear();
		}

		// Clipping open paths needs Clipper 6's PolyTree output, which the game never uses.
		public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
		{
			if (!closed)
			{
				throw new ClipperException("AddPath: open paths are not supported by this stand-in.");
			}
			if (path.Count < 3)
			{
				return false;
			}
			if (polyType == PolyType.ptSubject)
			{
				_clipper.AddSubject(Clipper2Names.PathOf(path));
			}
			else
			{
				_clipper.AddClip(Clipper2Names.PathOf(path));
			}
			return true;
		}

		// Clipper2 takes one fill rule for both; the game always passes the same for subject and clip.
		public bool Execute(ClipType clipType, IntPathPool solution, PolyFillType subjFillType, PolyFillType clipFillType)
		{
			solution.Clear();
			_solution.Clear();
			bool succeeded = _clipper.Execute(Clipper2Names.Of(clipType), Clipper2Names.Of(subjFillType), _solution);
			Clipper2Names.CopyPaths(_solution, solution);
			return succeeded;
		}
	}
}
