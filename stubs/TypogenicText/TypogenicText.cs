// Stand-in for TypogenicText (Typogenic bitmap-font text component): keeps its text and colours (nothing is drawn).
using UnityEngine;

public class TypogenicText : MonoBehaviour
{
	[SerializeField]
	private string _text = string.Empty;

	public float Alpha = 1f;
	public Color ColorTopLeft = Color.white;

	public string Text
	{
		get { return _text; }
		set { _text = value ?? string.Empty; }
	}

	// Nothing is drawn: the host reads Text.
	public void RebuildMesh()
	{
	}
}
