using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part on a phone: starts the first scene, runs the frames, hands on the player's
/// input from standard input and shows the screen as text.
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 60f;

	public static int Main(string[] args)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RacingGame");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--data")
			{
				dataFolder = args[i + 1];
			}
		}
		Directory.CreateDirectory(dataFolder);
		Application.persistentDataPath = dataFolder;

		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		RunFrames(1);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line.Trim());
			try
			{
				Run(words);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e);
			}
		}
		return 0;
	}

	static void Run(string[] words)
	{
		switch (words[0])
		{
			case "wait":
				RunFrames(Mathf.Max(1, Mathf.RoundToInt(float.Parse(words[1]) / FrameTime)));
				break;
			case "click":
				string target = string.Join(" ", words.Skip(1));
				int inAt = target.IndexOf(" in ");
				Click(inAt < 0 ? target : target.Substring(0, inAt), inAt < 0 ? null : target.Substring(inAt + 4));
				break;
			case "drag":
				Drag(string.Join(" ", words[1 .. ^2]), float.Parse(words[^2]), float.Parse(words[^1]));
				break;
			case "key":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words[2] == "down");
				RunFrames(1);
				break;
			case "pointer":
				Pointer(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f), words[3] == "down");
				break;
			case "screen":
				ShowScreen();
				break;
			case "buttons":
				foreach (UIButton button in ActiveButtons())
				{
					Console.WriteLine("  " + button.name);
				}
				break;
			case "system":
				Engine.ApplicationPause(words[1] == "pause");
				RunFrames(1);
				break;
			default:
				Console.WriteLine("Unknown command: " + words[0] + " (wait S, click NAME [in TEXT], drag NAME DX DY, key KEY down|up, pointer X Y down|up, screen, buttons, system pause|resume)");
				break;
		}
	}

	static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Frame(FrameTime);
		}
	}

	static List<UIButton> ActiveButtons()
	{
		return Object.FindObjectsOfType<UIButton>().Where(b => b.isActiveAndEnabled).ToList();
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>
	/// The active objects that take a tap (a button, a list row, a list) named NAME, its path ending, or,
	/// for a pooled or instantiated copy, its prefab's name ("Race Row" for "Race Row (2)").
	/// </summary>
	static List<GameObject> Tappable(string name)
	{
		return Object.FindObjectsOfType<MonoBehaviour>()
			.Where(c => c.isActiveAndEnabled && (c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler))
			.Select(c => c.gameObject).Distinct()
			.Where(go => go.name == name || PathOf(go.transform).EndsWith("/" + name) || Regex.Replace(go.name, @" ?\((Clone|\d+)\)$", "") == name)
			.ToList();
	}

	/// <summary>Whether the row the object sits in (or, outside a list, its parent) shows an active label with this text.</summary>
	static bool ShowsLabel(GameObject go, string text)
	{
		ScrollListItem row = go.GetComponentInParent<ScrollListItem>();
		Transform scope = row != null ? row.transform : go.transform.parent ?? go.transform;
		return Labels().Any(l => l.Value == text && (l.Key == scope || l.Key.IsChildOf(scope)));
	}

	/// <summary>A finger's tap: pointer down, then up and click.</summary>
	static void Click(string name, string inLabel)
	{
		GameObject target = Tappable(name).FirstOrDefault(go => inLabel == null || ShowsLabel(go, inLabel));
		if (target == null)
		{
			Console.WriteLine("No active button or row named " + name + (inLabel == null ? "" : " in " + inLabel));
			return;
		}
		var pointer = new PointerEventData(null);
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerDownHandler);
		RunFrames(1);
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler);
		RunFrames(1);
	}

	/// <summary>A finger pressed on the named list, moved by DX, DY pixels over a few frames and lifted.</summary>
	static void Drag(string name, float dx, float dy)
	{
		GameObject target = Tappable(name).FirstOrDefault();
		if (target == null)
		{
			Console.WriteLine("No active list named " + name);
			return;
		}
		const int Steps = 10;
		Vector3 start = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
		var pointer = new PointerEventData(null) { position = start };
		Input.SetMouse(start, true);
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerDownHandler);
		for (int i = 1; i <= Steps; i++)
		{
			RunFrames(1);
			pointer.position = start + new Vector3(dx, dy, 0f) * i / Steps;
			Input.SetMouse(pointer.position, true);
		}
		RunFrames(1);
		Input.SetMouse(pointer.position, false);
		ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerUpHandler);
		RunFrames(1);
	}

	static void Pointer(Vector3 position, bool down)
	{
		Input.SetMouse(position, down);
		RunFrames(1);
	}

	static void ShowScreen()
	{
		UIScreen screen = UIScreenManager.Instance != null ? UIScreenManager.Instance.Screen : null;
		Console.WriteLine("Screen: " + (screen != null ? screen.name : "(none)"));
		foreach (var label in Labels())
		{
			if (!string.IsNullOrEmpty(label.Value))
			{
				Console.WriteLine("  " + PathOf(label.Key) + ": " + label.Value);
			}
		}
	}

	/// <summary>The active labels, Typogenic and UI text, with what they show.</summary>
	static List<KeyValuePair<Transform, string>> Labels()
	{
		return Object.FindObjectsOfType<TypogenicText>().Where(l => l.isActiveAndEnabled).Select(l => new KeyValuePair<Transform, string>(l.transform, l.Text))
			.Concat(Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(l => l.isActiveAndEnabled).Select(l => new KeyValuePair<Transform, string>(l.transform, l.text)))
			.ToList();
	}
}
