// Stand-in for UnityEngine.UI.Slider (engine): a value clamped to its range that sizes its fill rect like a left-to-right slider.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : UIBehaviour
	{
		[SerializeField] RectTransform _fillRect;
		[SerializeField] float _minValue = 0f;
		[SerializeField] float _maxValue = 1f;
		[SerializeField] float _value;

		public RectTransform fillRect
		{
			get { return _fillRect; }
			set { _fillRect = value; UpdateVisuals(); }
		}

		public float value
		{
			get { return _value; }
			set
			{
				_value = Mathf.Clamp(value, _minValue, _maxValue);
				UpdateVisuals();
			}
		}

		public float normalizedValue => Mathf.Approximately(_minValue, _maxValue) ? 0f : (_value - _minValue) / (_maxValue - _minValue);

		void UpdateVisuals()
		{
			if (_fillRect == null)
				return;
			_fillRect.anchorMin = new Vector2(0f, _fillRect.anchorMin.y);
			_fillRect.anchorMax = new Vector2(normalizedValue, _fillRect.anchorMax.y);
		}
	}
}
