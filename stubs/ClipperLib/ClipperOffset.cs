// Stand-in for ClipperLib.ClipperOffset (Clipper 6, with the game's IntPathPool overload) over Clipper2's ClipperOffset, keeping Clipper 6's arc tolerance (0.25) and its skipping of open paths and closed lines when delta <= 0.
using System.Collections.Generic;

namespace ClipperLib
{
	public class ClipperOffset
	{
		private struct Entry
		{
			public Clipper2Lib.Path64 path;
			public JoinType joinType;
			public EndType endType;
		}

		private readonly List<Entry> _paths = new List<Entry>();
		private readonly Clipper2Lib.ClipperOffset _offset = new Clipper2Lib.ClipperOffset(2.0, 0.25);
		private readonly Clipper2Lib.Paths64 _solution = new Clipper2Lib.Paths64();

		public void Clear()
		{
			_paths.Clear();
		}

		public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
		{
			if (path.Count == 0)
			{
				return;
			}
			_paths.Add(new Entry { path = Clipper2Names.PathOf(path), joinType = joinType, endType = endType });
		}

		public void Execute(ref List<List<IntPoint>> solution, double delta)
		{
			if (solution == null)
			{
				solution = new List<List<IntPoint>>();
			}
			solution.Clear();
			Offset(delta);
			Clipper2Names.CopyPaths(_solution, solution);
		}

		public void Execute(IntPathPool solution, double delta)
		{
			solution.Clear();
			Offset(delta);
			Clipper2Names.CopyPaths(_solution, solution);
		}

		private void Offset(double delta)
		{
			_offset.Clear();
			_solution.Clear();
			for (int i = 0; i < _paths.Count; i++)
			{
				Entry entry = _paths[i];
				// Clipper2 would offset these by |delta|; Clipper 6 leaves them out.
				if (delta <= 0 && (entry.path.Count < 3 || entry.endType != EndType.etClosedPolygon))
				{
					continue;
				}
				_offset.AddPath(entry.path, Clipper2Names.Of(entry.joinType), Clipper2Names.Of(entry.endType));
			}
			_offset.Execute(delta, _solution);
		}
	}
}
