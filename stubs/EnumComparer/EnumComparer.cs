// Stand-in for EnumComparer<T> (community snippet): compares enum dictionary keys without boxing them.
using System;
using System.Collections.Generic;

public class EnumComparer<T> : IEqualityComparer<T> where T : struct, Enum
{
	// On .NET the default comparer of an enum type compares the underlying values without boxing.
	public bool Equals(T x, T y)
	{
		return EqualityComparer<T>.Default.Equals(x, y);
	}

	public int GetHashCode(T obj)
	{
		return EqualityComparer<T>.Default.GetHashCode(obj);
	}
}
