using System;

// Taking, returning and trimming: the other half of TypedPool.
public partial class TypedPool<T, TList>
{
	[UnityEngine.SerializeField]
	private bool _preventDuplicateReturn = false;

	/// <summary>
	/// Grows the pool by one when empty and resizing is allowed; otherwise fails with default(T).
	/// </summary>
	public bool TryTake(out T item)
	{
		if (_inactive.Count == 0 && _allowResize)
		{
			Resize(_active.Count + 1);
		}

		if (_inactive.Count == 0)
		{
			item = default(T);
			return false;
		}

		int last = _inactive.Count - 1;
		item = _inactive[last];
		_inactive.RemoveAt(last);
		_active.Add(item);
		return true;
	}

	/// <summary>
	/// Runs ClearFunc and keeps the item for reuse, unless unused items are destroyed. With
	/// preventDuplicateReturn an item already back in the pool is refused.
	/// </summary>
	public bool Return(T item)
	{
		if (_preventDuplicateReturn && _inactive.Contains(item))
		{
			return false;
		}

		_active.Remove(item);
		if (_clearFunc != null)
		{
			_clearFunc(item);
		}

		if (!_destroyUnused)
		{
			_inactive.Add(item);
		}
		return true;
	}

	/// <summary>
	/// Returns the oldest active items until at most keepCount remain.
	/// </summary>
	public void TrimActive(int keepCount)
	{
		while (_active.Count > Math.Max(keepCount, 0))
		{
			Return(_active[0]);
		}
	}
}
