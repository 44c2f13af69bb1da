// Stand-in for UnityEngine.UI.Text and UnityEngine.TextGenerator (engine): a label that keeps its string; no glyphs are drawn.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		[SerializeField] string _text = string.Empty;
		[System.NonSerialized] TextGenerator _generator;

		public virtual string text
		{
			get { return _text; }
			set
			{
				if (_text == value)
					return;
				_text = value ?? string.Empty;
				SetVerticesDirty();
			}
		}

		public TextGenerator cachedTextGenerator => _generator ?? (_generator = new TextGenerator());
	}
}

namespace UnityEngine
{
	public class TextGenerator
	{
		// No layout is cached, so there is nothing to drop.
		public void Invalidate() { }
	}
}
