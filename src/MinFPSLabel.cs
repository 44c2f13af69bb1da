/*
 * Shows the lowest smoothed frame rate seen since Start and rewrites the label only when a new
 * minimum appears.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

[RequireComponent(typeof(Text))]
public class MinFPSLabel : MonoBehaviour
{
    public string prefix;

	private Text _text;
	private float _deltaTime = 0.0f;
	/// <summary>
	/// Starts at float.MaxValue so the first frame always sets it; the average warms up from zero,
	/// so early readings run high.
	/// </summary>
	private float _minFPS = float.MaxValue;

	[SerializeField]
	private StringBuilder _stringBuilder = new StringBuilder();

	void Start()
    {
		_text = GetComponent<Text>();
    }

    void Update()
    {
		_deltaTime += ((Time.unscaledDeltaTime - _deltaTime) * 0.1f);
		float currentFPS = Mathf.Min(_minFPS, (1.0f / _deltaTime));

		if (_minFPS != currentFPS)
		{
			_minFPS = currentFPS;
			_stringBuilder.Length = 0;
			_stringBuilder.Append(prefix);
			_stringBuilder.Append(_minFPS);

			_text.text = _stringBuilder.ToString();
		}
    }
}
