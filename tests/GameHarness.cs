using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host program does (a fresh engine, a fresh save folder, the splash scene)
/// and plays it as a player would: frames, taps on buttons by name, the current screen and labels.
/// </summary>
public sealed class GameHarness : IDisposable
{
	public const float FrameTime = 1f / 60f;

	public string DataFolder { get; }

	public GameHarness(string dataFolder = null)
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "racing-game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataFolder);
		Engine.Reset();
		// The same random world every run, as a test needs.
		UnityEngine.Random.InitState(1);
		ResetGameStatics();
		Application.persistentDataPath = DataFolder;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Frames(1);
	}

	/// <summary>
	/// Starts the game for a player who has finished the tutorial (so the start screen shows) and runs
	/// it for the given time. A folder that already holds prefs (a restart) is played as it is.
	/// </summary>
	public static GameHarness ReturningPlayer(string folder = null, string extraPrefs = "", float wait = 1f)
	{
		folder = folder ?? Path.Combine(Path.GetTempPath(), "racing-game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		string prefs = Path.Combine(folder, "playerprefs.txt");
		if (!File.Exists(prefs))
		{
			File.WriteAllText(prefs, "TUTORIAL_COMPLETED\ti\t1\n" + extraPrefs);
		}
		var game = new GameHarness(folder);
		if (wait > 0f)
		{
			game.Wait(wait);
		}
		return game;
	}

	/// <summary>What the game writes to the console while the action runs.</summary>
	public static string CaptureLog(Action action)
	{
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	static Dictionary<FieldInfo, object> _gameStatics;

	/// <summary>
	/// Puts the game's static fields back as a new process has them: signals lose the listeners of
	/// the last test's objects, static stores and lists (Transient, pauses) are emptied.
	/// </summary>
	static void ResetGameStatics()
	{
		if (_gameStatics == null)
		{
			_gameStatics = new Dictionary<FieldInfo, object>();
			foreach (Type type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsLiteral && !field.IsInitOnly)
					{
						_gameStatics[field] = field.GetValue(null);
					}
				}
			}
			return;
		}
		foreach (KeyValuePair<FieldInfo, object> entry in _gameStatics)
		{
			entry.Key.SetValue(null, entry.Value);
			if (entry.Value is System.Collections.IDictionary dictionary)
			{
				dictionary.Clear();
			}
			else if (entry.Value is System.Collections.IList list && !(entry.Value is Array))
			{
				list.Clear();
			}
		}
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Frame(FrameTime);
		}
	}

	public void Wait(float seconds)
	{
		Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));
	}

	/// <summary>Runs frames until the condition holds, failing after the given game time.</summary>
	public void WaitFor(Func<bool> condition, float seconds, string what)
	{
		for (float t = 0f; !condition(); t += 0.1f)
		{
			Xunit.Assert.True(t < seconds, "Still waiting for " + what + " on " + ScreenName);
			Wait(0.1f);
		}
	}

	public void WaitForScreen(float seconds, params string[] screens)
	{
		WaitFor(() => screens.Contains(ScreenName), seconds, string.Join(" or ", screens));
	}

	/// <summary>After a race: waits for the results, taking the win screen's prize, until the finished screen shows.</summary>
	public void WaitForRaceFinishedScreen()
	{
		WaitFor(() => ScreenName == "RaceWinScreen" || ScreenName == "RaceFinishedScreen", 10f, "the results");
		if (ScreenName == "RaceWinScreen")
		{
			WaitFor(() => ButtonNames().Contains("ContinueButton") || ScreenName == "RaceFinishedScreen", 10f, "the prize");
			if (ScreenName == "RaceWinScreen")
			{
				Click("ContinueButton");
			}
			WaitFor(() => ScreenName == "RaceFinishedScreen", 10f, "the finished screen");
		}
	}

	public List<UIButton> Buttons()
	{
		return UnityEngine.Object.FindObjectsOfType<UIButton>().Where(b => b.isActiveAndEnabled).ToList();
	}

	public List<string> ButtonNames()
	{
		return Buttons().Select(b => b.name).ToList();
	}

	/// <summary>Taps the active button with this GameObject name (or path ending) and runs a frame.</summary>
	public void Click(string name)
	{
		UIButton button = Buttons().FirstOrDefault(b => b.name == name || PathOf(b.transform).EndsWith("/" + name));
		if (button == null)
		{
			throw new InvalidOperationException("No active button named " + name + " (active: " + string.Join(", ", ButtonNames()) + ")");
		}
		ExecuteEvents.Execute(button.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
		Frames(1);
	}

	public UIScreen CurrentScreen
	{
		get { return UIScreenManager.Instance != null ? UIScreenManager.Instance.Screen : null; }
	}

	public string ScreenName
	{
		get { return CurrentScreen != null ? CurrentScreen.name : null; }
	}

	/// <summary>The active labels' texts by path, e.g. "UI/HomeScreen/Cash".</summary>
	public Dictionary<string, string> Labels()
	{
		var labels = new Dictionary<string, string>();
		foreach (TypogenicText label in UnityEngine.Object.FindObjectsOfType<TypogenicText>())
		{
			if (label.isActiveAndEnabled)
			{
				labels[PathOf(label.transform)] = label.Text;
			}
		}
		return labels;
	}

	/// <summary>The text of the active label whose path ends with this name (e.g. "HomeScreen/Cash").</summary>
	public string Label(string name)
	{
		return Labels().Where(l => l.Key == name || l.Key.EndsWith("/" + name)).Select(l => l.Value).FirstOrDefault();
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	public void Dispose()
	{
		Engine.Reset();
	}
}
