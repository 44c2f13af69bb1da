using System;
using System.Collections.Generic;

/// <summary>
/// A List that Unity can serialize when nested (a List of Lists is not serialized directly).
/// </summary>
[Serializable]
public class ListOf<T> : List<T>
{
	public ListOf() {}

	public ListOf(int capacity) : base(capacity) {}
}
