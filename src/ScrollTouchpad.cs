using UnityEngine;
using UnityEngine.EventSystems;

//! Drag outside the scroll view, but let the scrollview handle it (passes pointerdown + uup to scroll view)
public class ScrollTouchpad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	//! Scrollview target
	[SerializeField] private ScrollView _scrollView;
	
	private void Start () 
	{
		if (_scrollView == null)
		{
			_scrollView = GetComponentInParent<ScrollView>();
		}
	}
	
	#region IPointerDown implementation

	/// <summary>
	/// Forwards presses so dragging on this area drives the scroll view it points at.
	/// </summary>
	public void OnPointerDown (PointerEventData eventData)
	{
		if (_scrollView != null)
		{
			_scrollView.OnPointerDown(eventData);
		}
	}

	#endregion

	#region IPointerUp implementation

	public void OnPointerUp (PointerEventData eventData)
	{
		if (_scrollView != null)
		{
			_scrollView.OnPointerUp(eventData);
		}
	}

	#endregion
}
