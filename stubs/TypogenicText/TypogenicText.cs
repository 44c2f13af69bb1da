// Stand-in for TypogenicText (Typogenic bitmap-font text component): keeps its text and colours (nothing is drawn);
// the text shows through the localising function the game hands it, so ids show in the current language.
using System;
using UnityEngine;

public class TypogenicText : MonoBehaviour
{
	[SerializeField]
	private string _text = string.Empty;

	public float Alpha = 1f;
	public Color ColorTopLeft = Color.white;

	public static Func<string, string> Localize;

	public string Text
	{
		get { return Localize != null ? Localize(_text) : _text; }
		set { _text = value ?? string.Empty; }
	}

	// Nothing is drawn: the host reads Text.
	public void RebuildMesh()
	{
	}
}
