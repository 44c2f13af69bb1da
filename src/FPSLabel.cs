/*
 * Shows a smoothed frame rate, after a configurable prefix, in the attached UI Text and rebuilds
 * the text every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

[RequireComponent(typeof(Text))]
public class FPSLabel : MonoBehaviour
{
	public string prefix;

	protected Text _text;
	protected float _deltaTime = 0.0f;

	[SerializeField]
	private StringBuilder _stringBuilder = new StringBuilder();

	void Start()
	{
		_text = GetComponent<Text>();
	}

	protected virtual void Update()
	{
		// Moving average of unscaled frame time with weight 0.1: from 0.02 s, a 0.03 s frame gives
		// 0.021 s, which is shown as 47.
		_deltaTime += ((Time.unscaledDeltaTime - _deltaTime) * 0.1f);
		int fps = Mathf.FloorToInt(1.0f / _deltaTime);

		_stringBuilder.Length = 0;
		_stringBuilder.Append('\0');
		_stringBuilder.Length = 0;
		_stringBuilder.Append(prefix);
		_stringBuilder.ConcatFormat("{0}", fps);

		_text.text = _stringBuilder.ToGarbageFreeString();

		_text.cachedTextGenerator.Invalidate();
	}
}
