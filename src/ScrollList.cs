using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// General class for a swiping list of items
/// </summary>
public class ScrollList : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	//! The content where all the list items are added as children
	public Transform listContent;

	//! The effect controlling the scrolling
	protected ScrollView _scrollView;
	
	//! All the items added to this list. They may or may not be active
	protected List<ScrollListItem> _items = new List<ScrollListItem>();
	
	//! The index of the active items
	private List<int> _activeItems = new List<int>();
	
	//! The currently selected item
	[SerializeField] protected int _selectedIx = -1;

	//! The target to lerp to
	[SerializeField] protected int _targetIx;
	
	//! True if we're dragging the scroll
	[SerializeField] protected bool _isDragging;
	
	//! Listeners for selection changes
	public Action<ScrollListItem> sigSelectionChanged;
	
	//! Public access to all the items. Could also be static methods for accessing items
	public List<ScrollListItem> Items { get { return _items; } }
	
	//! Active items (items that are marked as visible)
	public List<int> ActiveItems { get { return _activeItems; } }

	//! How fast we check for going towards the selection
	public float velocityThreshold = 0.25f;
	
	//! How quickly we scroll towards the item
	public float nudgeSpeed = 2.0f;

	//! True if we nudge towards the nearest selection when not scrolling
	public bool nudgeToNearestSelection = true;
	
	//! Public access to the index of the current selected item. Could also be a pass through method
	public int SelectedIx { get { return _selectedIx; } }

	//! Public access to the index of the target item
	public int TargetIx { get { return _targetIx; } }
	
	//! Public access to the currently selected scroll list item
	public ScrollListItem Selected
	{
		get
		{
			// _selectedIx counts active items only, so it is mapped through _activeItems to reach
			// the raw item.
			if (_selectedIx >= 0 && _selectedIx < _activeItems.Count)
			{
				int ix = _activeItems[_selectedIx];
				
				if (ix >= 0 && ix < _items.Count)
				{
					return _items[ix];
				}
			}
		
			return null;
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{	
		// Dragging stops the Update nudge until the pointer is released.
		_isDragging = true;
		
		if (_scrollView != null)
		{
			_scrollView.OnPointerDown(eventData);
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		_isDragging = false;
		
		if (_scrollView != null)
		{
			_scrollView.OnPointerUp(eventData);
		}
	}

	private void InitProperties()
	{
		if (_scrollView == null)
		{
			_scrollView = GetComponent<ScrollView>();
		}
		
		if (_scrollView == null)
		{
			// With no ScrollView present, one is added as a horizontal scroller with low
			// sensitivity.
			_scrollView = gameObject.AddComponent<ScrollView>();
			_scrollView.Horizontal = true;
			_scrollView.HorizontalSensitivity = 10.0f;
		}
	}
	
	// Use this for initialization
	private void OnEnable()
	{
		InitProperties();
		
		if (_scrollView)
		{
			// Subscribed in OnEnable and removed in OnDisable so a disabled list never reacts to
			// scroll changes.
			_scrollView.sigScrollValueChanged += OnScrollValueChanged;	
		}
	}

	private void OnDisable()
	{
		if (_scrollView)
		{
			_scrollView.sigScrollValueChanged -= OnScrollValueChanged;
		}
	}

	// Update is called once per frame
	private void Update ()
	{
		// Only nudge if we're not dragging and there's more than one active item
		if (!_isDragging && nudgeToNearestSelection && _activeItems.Count > 1)
		{
			// Is it slowing down?
			if (Mathf.Abs(_scrollView.Velocity.x) < velocityThreshold)
			{
				_scrollView.Velocity = Vector2.zero;
				
				int ixToUse = _selectedIx;
				
				// A pending target set by SetTarget wins over the item under the centre until
				// selection reaches it.
				if (_targetIx >= 0 && _targetIx != _selectedIx)
				{
					ixToUse = _targetIx;
				}
				
				// Nudge to nearest selection
				float horizScroll = (float)ixToUse / (float)(_activeItems.Count - 1);
				_scrollView.HorizScrollValue = Mathf.Lerp(_scrollView.HorizScrollValue, horizScroll, Time.unscaledDeltaTime * nudgeSpeed);
			}
		}
	}

	public void SetScrollPos(Vector2 scrollPos)
	{
		if (_scrollView != null)
		{
			_scrollView.SetScrollValue(scrollPos);
			_scrollView.Velocity = Vector2.zero;
		}
	}

	//! Removes all the content from the list
	public void Clear()
	{
		// Clear the parent first
		if(listContent != null)
		{
			// Go through in reverse
			for(int i = listContent.childCount - 1; i >= 0; --i)
			{
				Transform child = listContent.GetChild(i);
				// Pool members go back to the pool; other children are only deactivated, not
				// destroyed.
				if (SimplePool.IsPoolMember(child.gameObject))
				{
					SimplePool.Despawn(child.gameObject);
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}
		}
		
		// Clear the internal list
		_items.Clear();
		
		// Empty the active entries too
		_activeItems.Clear();
	}

	//! Adds an item to the list, updates the item so that it knows about the position in the list (through ScrollListItem.Index)
	public void AddItem(ScrollListItem item)
	{
		if (_items.Contains(item))
		{
			Debug.LogError("Item already in list!");
			return;
		}
		
		_items.Add(item);
		// Index is the raw position in _items. It is not updated when an earlier item is removed.
		item.Index = _items.Count - 1;
		item.ParentList = this;
		// Convert to parent position, but keep world scale at (1, 1, 1)
		Vector3 scale = item.transform.localScale;
		// Passing false keeps local values, and the saved scale is then restored.
		item.transform.SetParent(listContent, false);
		item.transform.localScale = scale;
		item.enabled = true;
		item.gameObject.SetActive(true);
		RefreshActiveItems();
	}

	//! Removes an item from the list, deactivates any game objects
	public void RemoveItem(ScrollListItem item)
	{
		if (!_items.Contains(item))
		{
			Debug.LogError("Item not in list!");
			return;
		}
		
		int removedIx = _items.IndexOf(item);
		_items.RemoveAt(removedIx);
		// Raw indexes past the removed item move down one, so the selection stays on its item.
		for (int i = 0; i < _activeItems.Count; ++i)
		{
			if (_activeItems[i] > removedIx)
			{
				_activeItems[i]--;
			}
		}
		item.enabled = false;
		item.gameObject.SetActive(false);
		RefreshActiveItems();
	}
	
	//! Called from the Scroll View, where the value is [0, 1]
	private void OnScrollValueChanged(Vector2 value)
	{
		float hScroll = Mathf.Clamp01(value.x);
		// Worked number: with 5 active items, a scroll of 0.6 rounds to index 2.
		int newIx = Mathf.RoundToInt(hScroll * (_activeItems.Count - 1));
		
		if (newIx != _selectedIx)
		{
			// The target follows the scroll only when no separate target is pending.
			if (_targetIx == _selectedIx)
			{
				SetTarget(newIx);
			}
			
			SetSelection(newIx);
		}
	}
	
	//! Get index of ScrollListItem rather than the active index
	public int IndexOf(ScrollListItem item)
	{
		int rawIx = _items.IndexOf(item);
		
		// Finds the active index
		int activeIx = _activeItems.IndexOf(rawIx);
		
		return activeIx;
	}

	public void SetSelection(ScrollListItem item)
	{
		int rawIx = _items.IndexOf(item);
		int activeIx = _activeItems.IndexOf(rawIx);
		
		if (activeIx >= 0)
		{
			SetSelection(activeIx);
		}
	}
	
	public void SetSelection(int selectedIx)
	{
		if (_selectedIx != selectedIx)
		{
			_selectedIx = selectedIx;

			// Reaching the target clears it, so the nudge goes back to following the selection.
			if (_targetIx == _selectedIx)
			{
				_targetIx = -1;
			}
			
			ScrollListItem selectedItem = null;
			
			if (selectedIx >= 0 && selectedIx < _activeItems.Count)
			{
				int raw = _activeItems[selectedIx];
				
				if (raw >= 0 && raw < _items.Count)
				{
					selectedItem = _items[raw];
				}
			}
			
			if (sigSelectionChanged != null)
			{
				// Listeners get null when the index lies outside the active items.
				sigSelectionChanged(selectedItem);
			}
		}
	}
	
	public void SetTarget(ScrollListItem item)
	{
		int rawIx = _items.IndexOf(item);
		int activeIx = _activeItems.IndexOf(rawIx);
		
		if (activeIx >= 0)
		{
			SetTarget(activeIx);
		}
	}
	
	public void SetTarget(int ix)
	{
		if (_targetIx != ix)
		{
			_targetIx = ix;
		}
	}
	
	//! Sets selection to a specific item and moves the scroll immediately
	public void SetSelectionImmediately(int ix)
	{
		SetTarget(ix);
		SetSelection(ix);
		
		Vector2 pos = Vector2.zero;
		if (_activeItems.Count > 1)
		{
			// With one or no active items the position stays at 0, which avoids dividing by zero.
			pos.x = (float)ix / (float)(_activeItems.Count - 1);
		}
		SetScrollPos(pos);
	}

	//! Updates _activeItems, ordered indexes into _items. Should be called when the active state of items might have changed.
	public void RefreshActiveItems()
	{
		// Save which item is selected, so that we can keep selection after resorting
		int selectedRawIx = -1;
		
		if (_selectedIx >= 0 && _selectedIx < _activeItems.Count)
		{
			selectedRawIx = _activeItems[_selectedIx];
		}
		
		_activeItems.Clear();
		
		// Go through all the items and activate them
		for(int i = 0; i < _items.Count; ++i)
		{
			ScrollListItem item = _items[i];
			
			// An item's enabled flag decides whether it is listed, and its GameObject is switched
			// to match.
			if (item.enabled)
			{
				_activeItems.Add(i);
			}
			
			item.gameObject.SetActive(item.enabled);
		}
		
		// Keep selection on the same one
		int newSelectedIx = Mathf.Max(0, _activeItems.IndexOf(selectedRawIx));
		
		if (selectedRawIx != -1)
		{
			// Resetting both indexes makes SetSelection see a change and fire sigSelectionChanged
			// even when the index stays the same.
			_selectedIx = -1;
			_targetIx = -1;
			SetSelection(newSelectedIx);
		}
	}

	public void RebuildLayout()
	{
		if (_scrollView != null)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollView.Content);
		}
	}
}
