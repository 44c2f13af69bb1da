using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the current screen and a history of the screens before it. The interstitial (loading)
/// screen is shown over track rebuilds and never enters the history.
/// </summary>
public class UIScreenManager : SingletonBehaviour<UIScreenManager>
{
	[SerializeField]
	UIScreen _interstitialScreen;

	UIScreen _screen;
	readonly List<UIScreen> _prevScreens = new List<UIScreen>();

	Action<UIScreen> _onInterstitialShowCompleted;
	Action<UIScreen> _onInterstitialHideCompleted;

	// new screen, previous screen
	public Action<UIScreen, UIScreen> sigScreenChanged;

	public UIScreen Screen
	{
		get { return _screen; }
	}

	public UIScreen PrevScreen
	{
		get { return _prevScreens.Count > 0 ? _prevScreens[_prevScreens.Count - 1] : null; }
	}

	protected override void Awake()
	{
		base.Awake();

		if (_interstitialScreen != null)
		{
			_interstitialScreen.sigShowCompleted += OnInterstitialShowCompleted;
			_interstitialScreen.sigHideCompleted += OnInterstitialHideCompleted;
		}
	}

	public void SetScreen(UIScreen screen)
	{
		if (screen == _screen)
		{
			return;
		}

		// Going to the screen just left (resuming from pause, closing an overlay) steps back
		// instead of growing the history.
		if (screen != null && screen == PrevScreen)
		{
			_prevScreens.RemoveAt(_prevScreens.Count - 1);
		}
		else if (_screen != null && _screen != _interstitialScreen)
		{
			_prevScreens.Add(_screen);
		}

		ChangeScreen(screen);
	}

	public void BackToPrevScreen()
	{
		if (_prevScreens.Count == 0)
		{
			return;
		}

		UIScreen screen = _prevScreens[_prevScreens.Count - 1];
		_prevScreens.RemoveAt(_prevScreens.Count - 1);
		ChangeScreen(screen);
	}

	public void ClearPrevScreens()
	{
		_prevScreens.Clear();
	}

	/// <summary>
	/// Activates an overlay screen without making it the current screen.
	/// </summary>
	public void ActivateScreen(UIScreen screen)
	{
		screen.gameObject.SetActive(true);
	}

	/// <summary>
	/// Makes the interstitial the current screen. Once it has shown, onShowCompleted gets it (the
	/// caller rebuilds what is behind it and hides it); once it has hidden, onHideCompleted does.
	/// </summary>
	public void ShowInterstitialScreen(Action<UIScreen> onShowCompleted, Action<UIScreen> onHideCompleted)
	{
		if (_interstitialScreen == null)
		{
			Debug.LogError("UIScreenManager.ShowInterstitialScreen - No interstitial screen");
			return;
		}

		_onInterstitialShowCompleted = onShowCompleted;
		_onInterstitialHideCompleted = onHideCompleted;

		if (_screen == _interstitialScreen)
		{
			_interstitialScreen.Show();
		}
		else
		{
			SetScreen(_interstitialScreen);
		}
	}

	void ChangeScreen(UIScreen screen)
	{
		UIScreen prevScreen = _screen;
		_screen = screen;

		if (prevScreen != null)
		{
			if (prevScreen.sigExit != null)
			{
				prevScreen.sigExit();
			}
			prevScreen.Hide();
		}

		if (sigScreenChanged != null)
		{
			sigScreenChanged(screen, prevScreen);
		}

		if (screen != null)
		{
			screen.Show();
			// A show that completes at once can lead its listeners to set another screen.
			if (_screen == screen && screen.sigEnter != null)
			{
				screen.sigEnter();
			}
		}
	}

	void OnInterstitialShowCompleted(UIScreen screen)
	{
		Action<UIScreen> callback = _onInterstitialShowCompleted;
		_onInterstitialShowCompleted = null;
		if (callback != null)
		{
			callback(screen);
		}
	}

	void OnInterstitialHideCompleted(UIScreen screen)
	{
		Action<UIScreen> callback = _onInterstitialHideCompleted;
		_onInterstitialHideCompleted = null;
		if (callback != null)
		{
			callback(screen);
		}
	}
}
