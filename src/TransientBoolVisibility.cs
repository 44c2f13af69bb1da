/*
 * Shows its game object only while the boolean Transient value named by id equals showWhenValueIs,
 * re-subscribing whenever id changes and re-evaluating on every change signal.
 */
using UnityEngine;

public class TransientBoolVisibility : MonoBehaviour 
{

	public string id;
	private string _id;
	
	public bool showWhenValueIs;
	
	[SerializeField]
	private bool _value;
	
	void Awake()
	{
		Update();	
	}
	
	void Update ()
	{
		if(_id != id)
		{
			if(_id != null)
			{
				Transient.RemoveChangedSignal(_id, OnChanged);
			}
			_id = id;
			if(_id != null)
			{
				Transient.AddChangedSignal(_id, OnChanged);
			}
			OnChanged(id);
		}	
	}
	
	void OnChanged(string id)
	{
		_value = Transient.GetBool(id);
		
		bool show = _value == showWhenValueIs;
		
		gameObject.SetActive (show);
	}
}
