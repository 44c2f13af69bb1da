using System;
using UnityEngine;

/// <summary>
/// A screen of the game's UI. Show and hide play through the Animator's "Show" bool, whose clips
/// end with the animation events OnShowCompleted and OnHideCompleted, as AlertPrefab does; a screen
/// without a playing Animator completes at once. UIScreenManager raises sigEnter and sigExit when
/// it makes the screen current or leaves it.
/// </summary>
public class UIScreen : MonoBehaviour
{
	public Action sigEnter;
	public Action sigExit;
	public Action<UIScreen> sigShow;
	public Action<UIScreen> sigShowCompleted;
	public Action<UIScreen> sigHide;
	public Action<UIScreen> sigHideCompleted;

	Animator _animator;
	bool _isShowing;
	bool _isHiding;

	public Animator Animator
	{
		get
		{
			if (_animator == null)
			{
				_animator = GetComponent<Animator>();
			}
			return _animator;
		}
	}

	public bool IsHiding
	{
		get { return _isHiding; }
	}

	public bool IsHidden
	{
		get { return !gameObject.activeSelf; }
	}

	protected virtual void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public void Show()
	{
		// Already shown or on its way: the show in progress completes as it is.
		if (_isShowing && gameObject.activeSelf)
		{
			return;
		}

		gameObject.SetActive(true);
		_isShowing = true;
		_isHiding = false;

		if (sigShow != null)
		{
			sigShow(this);
		}

		if (Animator != null && Animator.isActiveAndEnabled)
		{
			Animator.SetBool("Show", true);
		}
		else
		{
			OnShowCompleted();
		}
	}

	public void Hide()
	{
		if (_isHiding || !gameObject.activeSelf)
		{
			return;
		}

		_isShowing = false;
		_isHiding = true;

		if (sigHide != null)
		{
			sigHide(this);
		}

		// With "Show" already false no clip would play, so the hide completes here.
		if (Animator != null && Animator.isActiveAndEnabled && Animator.GetBool("Show"))
		{
			Animator.SetBool("Show", false);
		}
		else
		{
			OnHideCompleted();
		}
	}

	// Animation event at the end of the Show clip.
	public void OnShowCompleted()
	{
		if (sigShowCompleted != null)
		{
			sigShowCompleted(this);
		}
	}

	// Animation event at the end of the Hide clip.
	public void OnHideCompleted()
	{
		_isHiding = false;
		gameObject.SetActive(false);

		if (sigHideCompleted != null)
		{
			sigHideCompleted(this);
		}
	}
}
