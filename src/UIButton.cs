using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A tappable button. The scene wires sigClicked to what a tap does. IsDisabled only marks the
/// look: a disabled button still raises its clicks (RadioButtonGroup shows unselected options as
/// disabled and selects them on click).
/// </summary>
public class UIButton : MonoBehaviour, IPointerClickHandler
{
	public static Action<UIButton> sigGlobalClicked;

	public Action<UIButton> sigClicked;

	[SerializeField]
	bool _isDisabled;

	public bool IsDisabled
	{
		get { return _isDisabled; }
		set { _isDisabled = value; }
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (sigClicked != null)
		{
			sigClicked(this);
		}

		if (sigGlobalClicked != null)
		{
			sigGlobalClicked(this);
		}
	}
}
