/*
 * Pools List<T> instances; each list is emptied when it is returned, so a list taken again starts
 * with a count of zero.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ListPool<T> : Pool<List<T>>
{
	#region	CONSTRUCTORS //**************************************
	public ListPool() : base (true)
	{
		// pool-specific clear logic
		ClearFunc = delegate(List<T> item)
		{
			item.Clear();
		};
	}	
	#endregion //****************************************************
}
