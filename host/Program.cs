using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
				Click(string.Join(" ", words.Skip(1)));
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
				Console.WriteLine("Unknown command: " + words[0] + " (wait S, click NAME, key KEY down|up, pointer X Y down|up, screen, buttons, system pause|resume)");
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

	static void Click(string name)
	{
		UIButton button = ActiveButtons().FirstOrDefault(b => b.name == name || PathOf(b.transform).EndsWith("/" + name));
		if (button == null)
		{
			Console.WriteLine("No active button named " + name);
			return;
		}
		ExecuteEvents.Execute(button.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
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
		foreach (TypogenicText label in Object.FindObjectsOfType<TypogenicText>())
		{
			if (label.isActiveAndEnabled && !string.IsNullOrEmpty(label.Text))
			{
				Console.WriteLine("  " + PathOf(label.transform) + ": " + label.Text);
			}
		}
	}
}
