/*
 * Fixes TypedPool's list type to ListOf<T>; the capacity constructor fills the pool before
 * InitFunc can be assigned, so those items skip it.
 */
using UnityEngine;

public class Pool<T> : TypedPool<T, ListOf<T>> where T : new()
{
	#region CONSTRUCTORS //**************************************
	public Pool(bool allowResize = true, bool preventDuplicateReturn = false) : base(allowResize, preventDuplicateReturn) {}

	public Pool(int capacity, bool allowResize = true) : base(capacity, allowResize) {}
	#endregion //************************************************	
}
