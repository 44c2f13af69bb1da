using System;
using System.Collections.Generic;

[Serializable]
public partial class TypedPool<T, TList> where T : new() where TList : ListOf <T>, new()
{
	/// <summary>
	/// Callback applied to a single item, used for init and clear hooks.
	/// </summary>
	public delegate void PoolFunc(T item);

	#region FIELDS //********************************************
	[UnityEngine.SerializeField]
	private bool _destroyUnused = false;
	[UnityEngine.SerializeField]
	private TList _active = new TList();
	[UnityEngine.SerializeField]
	private TList _inactive = new TList();	
	[UnityEngine.SerializeField]
	private bool _allowResize = true;	

	// initialization and clear logic
	// is called when instances are initialized
	// for the first time and when returning them
	// to the pool respectively
	private PoolFunc _initFunc = null;
	private PoolFunc _clearFunc = null;
	#endregion //*************************************************

	#region CONSTRUCTORS //**************************************
	/// <summary>
	/// Starts empty; items are created later by Resize.
	/// </summary>
	public TypedPool(bool allowResize = true, bool preventDuplicateReturn = false) {
		_allowResize = allowResize;
		_preventDuplicateReturn = preventDuplicateReturn;
	}

	/// <summary>
	/// InitFunc is still null at this point, so items made here skip initialisation.
	/// </summary>
	public TypedPool(int capacity, bool allowResize = true) {
		_allowResize = allowResize;
		Resize(capacity);
	}
	#endregion //************************************************

	#region PROPERTIES //****************************************
	public TList Active {
		get { return _active; }
	}

	public TList Inactive {
		get { return _inactive; }
	}

	public bool DestroyUnused {
		get { return _destroyUnused; }
		set { _destroyUnused = value; }
	}
		
	// a function that is called when instances are initialized
	// for the first time (when the pool is first instantiated or resized)
	public PoolFunc InitFunc {
		get { return _initFunc; }
		set { _initFunc = value; }
	}

	// a function that is called when instances are returned to the pool
	public PoolFunc ClearFunc {
		get { return _clearFunc; }
		set { _clearFunc = value; }
	}
	#endregion //************************************************

	#region METHODS //*******************************************
	/// <summary>
	/// Returns every active item to the pool, running ClearFunc on each.
	/// </summary>
	public void Clear() {
		Return(_active);
	}
		
	public void Resize(int capacity) {
		// Counts items already owned; only the shortfall up to capacity is created, and a smaller
		// capacity removes nothing.
		int diff = _inactive.Count + _active.Count;
		for (int i = diff; i < capacity; i++)
		{
			// For a class T default(T) is null, so a new instance is built; a value type keeps its
			// default.
			T item = (default(T) != null) ? default(T) : new T();
			if (_initFunc != null) {
				_initFunc(item);
			}
			_inactive.Add(item);
		}
	}		

	/// <summary>
	/// Returns default(T) when nothing can be taken.
	/// </summary>
	public T Take() {
		T item;
		TryTake(out item);		
		return item;
	}

	/// <summary>
	/// Appends up to count items and returns how many were added, which can be fewer when TryTake
	/// fails.
	/// </summary>
	public int Fill(List<T> items, int count) {
		int i = 0;
		for (; i < count; ++i)
		{
			T item;
			if (!TryTake(out item)) {
				break;
			}

			items.Add(item);
		}

		return i;
	}

	/// <summary>
	/// True only if every item was returned; one failure makes the result false but the rest are
	/// still tried.
	/// </summary>
	public bool Return(TList items) {
		bool success = true;
		// we're looping backwards, since this collection gets
		// modified internally as we return new items to the pool
		for (int i = items.Count - 1; i >= 0; --i)
		{
			success &= Return(items[i]);
		}		
		return success;
	}
	#endregion //************************************************
}
