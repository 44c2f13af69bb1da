/*
 * Shows or hides its object by comparing a float or int Transient value, selected by
 * _transientType, against target using criteria. It subscribes to the change signal for id and
 * moves the subscription when id changes. The result drives an Animator's "Show" bool when one is
 * present, otherwise the object's active state.
 */
using UnityEngine;

public class TransientVisibility : MonoBehaviour 
{
	public string id;
	private string _id;	
	
	public float target;
	
	[SerializeField]
	private float _value;
	
	[SerializeField]
	private TransientType _transientType = TransientType.Float;
	
	public enum Criteria
	{
		ShowWhenLT,
		ShowWhenLTEq,
		ShowWhenEq,
		ShowWhenGTEq,
		ShowWhenGT,
	}
	public Criteria criteria;
	
	private Animator _animator;
	
	// Use this for initialization
	void Awake ()
	{
		InitProperties ();
		Update ();
	}
	
	void InitProperties()
	{
		if (_animator == null) 
		{
			_animator = GetComponent<Animator>();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(_id != id)
		{
			if(!string.IsNullOrEmpty(_id))
			{
				Transient.RemoveChangedSignal(_id, OnChanged);
			}
			_id = id;
			
			Transient.AddChangedSignal(_id, OnChanged);
			OnChanged(_id);
		}	
	}
	
	void OnChanged(string transientId)
	{
		bool show = false;
		
		// For any type other than Float or Int, _value keeps its previous reading.
		if(_transientType == TransientType.Float)
		{
			_value = Transient.GetFloat(_id);
		}
		else if(_transientType == TransientType.Int)
		{
			// The int is widened to float, so with ShowWhenGT a value of 3 against a target of 2.5
			// shows.
			_value = Transient.GetInt(_id);
		}
		
		if(criteria == Criteria.ShowWhenLT)
		{
			show = _value < target;
		}
		if(criteria == Criteria.ShowWhenLTEq)
		{
			show = _value <= target;
		}
		if(criteria == Criteria.ShowWhenEq)
		{
			show = _value == target;
		}
		if(criteria == Criteria.ShowWhenGTEq)
		{
			show = _value >= target;
		}
		if(criteria == Criteria.ShowWhenGT)
		{
			show = _value > target;
		}
		
		if(_animator == null)
		{
			gameObject.SetActive(show);
		}
		else
		{
			_animator.SetBool("Show", show);
		}
	}
}
