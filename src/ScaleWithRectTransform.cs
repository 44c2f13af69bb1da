using UnityEngine;

/// <summary>
/// Scales transform based off parent Rect Transform
/// Useful for making backgrounds for UI elements
/// 	finalScaleX = (rectTransform.rect.width * _modX) + _offsetX
/// 	finalScaleY = (rectTransform.rect.height * _modY) + _offsetY
/// 
/// Note: If using the anchor presets, make sure you shift-click to also set the pivot, otherwise some strange result will happen
/// Only tested this on unifiedbuttons
/// </summary>
[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class ScaleWithRectTransform : MonoBehaviour 
{
	[SerializeField] private float _offsetX;
	[SerializeField] private float _offsetY;

	private RectTransform _rectTransform;
	
	[SerializeField] private bool _scaleX = true;
	
	[SerializeField] private bool _scaleY = true;
	
	[SerializeField] private float _modX = 1.0f;
	
	[SerializeField] private float _modY = 1.0f;

	/// <summary>
	/// Runs each frame because ExecuteInEditMode can call Update in the editor before the field is
	/// cached.
	/// </summary>
	private void InitProperties()
	{
		if (_rectTransform == null)
		{
			_rectTransform = GetComponent<RectTransform>();
		}
	}
	
	private void Update ()
	{
		InitProperties();

		if (_rectTransform == null) { return; }
		
		Vector3 scale = _rectTransform.localScale;
		
		if (_scaleX)
		{
			// The scale comes from this object's own rect size, so a 200 wide rect with mod 0.01
			// and offset 0 gives scale.x of 2.
			scale.x = (_modX * _rectTransform.rect.width) + _offsetX;
		}
		
		if (_scaleY)
		{
			scale.y = (_modY * _rectTransform.rect.height) + _offsetY;
		}
		
		// Any axis left unscaled keeps its current localScale value.
		_rectTransform.localScale = scale;
	}
}
