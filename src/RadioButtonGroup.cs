using System.Collections.Generic;
using UnityEngine;

//! Deals with a selection of buttons, only one of which can be selected at a time
public class RadioButtonGroup : MonoBehaviour 
{
	//! Index of currently selected button
	[SerializeField] private int _selected;
	
	//! Transient value to write to/read from
	[SerializeField] private string _transientId;
	
	//! List of buttons that control the radio buttons
	[SerializeField] private List<UIButton> _buttons = new List<UIButton>();

	//! Property for _selected
	private int Selected
	{
		get { return _selected; }
		set { SetSelected(value); }
	}
	
	private void Start()
	{
		if (!string.IsNullOrEmpty(_transientId))
		{
			// The group reads its initial selection from the transient store, so the stored value
			// wins over the serialized _selected.
			Transient.AddChangedSignal(_transientId, OnTransientValue);
			OnTransientValue(_transientId);
		}

		for(int i = 0; i < _buttons.Count; ++i)
		{
			// Clicks never change the selection directly; they write the transient, and the
			// changed signal routes back through OnTransientValue.
			_buttons[i].sigClicked += OnButtonClicked;
		}
		
		UpdateButtons();
	}

	private void OnDestroy()
	{
		if (!string.IsNullOrEmpty(_transientId))
		{
			Transient.RemoveChangedSignal(_transientId, OnTransientValue);
		}
	}

	//! Sets the selected value to the passed value
	private void SetSelected(int selected)
	{
		// We only want to do something if the value is actually different
		if (_selected == selected) { return; }
		
		// Set the selected value
		_selected = selected;
		
		// Update buttons
		UpdateButtons();
	}
	
	//! Updates the UI buttons regarding the selected value and what buttons are available
	private void UpdateButtons()
	{
		for(int i = 0; i < _buttons.Count; ++i)
		{
			// Every button other than the selected one is disabled, so the disabled state marks
			// the unselected options.
			_buttons[i].IsDisabled = (i != _selected);
		}
	}

	//! Listens to transient change and sets it internally
	private void OnTransientValue(string id)
	{
		int set = Transient.GetInt(id);
		SetSelected(set);
	}

	//! Listens to the button being clicked and sets the selected value internally and in the transient system
	private void OnButtonClicked(UIButton button)
	{
		// The button must be in _buttons; IndexOf returns -1 otherwise and that would be stored as
		// the selection.
		int selected = _buttons.IndexOf(button);

		// Update the transient data if we have set the ID
		if (!string.IsNullOrEmpty(_transientId))
		{
			// Without a transient id nothing stores the click, so the selection stays where it
			// was.
			Transient.SetInt(_transientId, selected);
		}
	}
}
