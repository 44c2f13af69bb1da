// Stand-in for UnityEngine.TextAsset: a text file's contents handed to the game.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string _text;

		public TextAsset() : this("") { }

		public TextAsset(string text) { _text = text ?? ""; }

		public string text { get { return _text; } }

		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(_text); } }

		public override string ToString() { return _text; }
	}
}
