// Stand-in for UnityEngine.Random (engine): one seedable generator shared by all threads (behind a lock).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly object _lock = new object();
		static System.Random _random = new System.Random();

		public static void InitState(int seed)
		{
			lock (_lock)
			{
				_random = new System.Random(seed);
			}
		}

		// 0..1, both ends included.
		public static float value
		{
			get
			{
				lock (_lock)
				{
					return (float)(_random.Next(0, 16777217) / 16777216.0);
				}
			}
		}

		// min..max, both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min..max-1; with max < min the result lies in max+1..min; equal bounds give min.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			lock (_lock)
			{
				if (min < max)
				{
					return (int)_random.NextInt64(min, max);
				}
				return (int)_random.NextInt64((long)max + 1, (long)min + 1);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				lock (_lock)
				{
					double z = _random.NextDouble() * 2.0 - 1.0;
					double angle = _random.NextDouble() * 2.0 * Math.PI;
					double r = Math.Sqrt(1.0 - z * z);
					return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
				}
			}
		}
	}
}
