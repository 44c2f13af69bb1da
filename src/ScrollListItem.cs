using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A single item in a ScrollList
/// </summary>
public class ScrollListItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	//! List this item is part of
	protected ScrollList _parentList;
	
	//! Index of this item in the custom list
	private int _index;
	
	//! True if we're dragging it around
	private bool _isDragging;

	//! Where the press began
	private Vector2 _pressPosition;
	
	//! The parent list (it will pass control events there)
	public ScrollList ParentList
	{
		set { _parentList = value; }
	}
	
	//! Index of the object in the "full" list. Note that the ScrollList may have a different index, this doesn't save this data
	public int Index
	{
		get { return _index; }
		set { _index = value; }
	}

	private void Start()
	{
		if (_parentList == null)
		{
			_parentList = GetComponentInParent<ScrollList>();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (_parentList != null)
		{
			// Presses are forwarded to the list so dragging on an item scrolls the whole list.
			_parentList.OnPointerDown(eventData);

		}
		
		// A press is a drag only if the pointer is let go away from here.
		_pressPosition = eventData.position;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		if (_parentList != null)
		{
			_parentList.OnPointerUp(eventData);
		}

		_isDragging = eventData.position != _pressPosition;
		// The select event fires only for a tap, not for a press that dragged the list.
		if (!_isDragging)
		{
			// Select is raised on this GameObject so an ISelectHandler here can act on the tap.
			ExecuteEvents.Execute<ISelectHandler>(gameObject, eventData, ExecuteEvents.selectHandler);
		}
		
		_isDragging = false;
	}
}
