/*
 * Turns pointer drags into a scroll value per axis, where 0 and 1 are the two ends of the content,
 * and positions the content RectTransform from it. Each Update reads the content's current
 * position back into a scroll value and adds an offset from the drag, an auto-scroll rate or a
 * slowing fling velocity. When the pointer is up, values past either end are pulled back, and the
 * result goes to SetScrollValue. SetScrollValue is the only caller of SyncContentPosition, so
 * HorizScrollValue and outside callers move the content and raise sigScrollValueChanged the same
 * way. Press state comes only from OnPointerDown and OnPointerUp, which other components may
 * forward here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//! Scroll behaviour for scrolling between items. Each item is a certain width (when horizontal) and you magnetise to a specific item
public class ScrollView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField] private RectTransform _viewport;
    private Vector2 _viewportSize; //! Used to prevent gc allocation per frame

    [SerializeField] private RectTransform _content;
    private Vector2 _contentSize;

    [SerializeField] private bool _horizontal = true;
    public bool Horizontal {
        get { return _horizontal; }
        set { _horizontal = value; }
    }

    /// <summary>
    /// Each frame's drag offset is the pointer's movement as a fraction of screen width times this
    /// value, so a drag across the whole screen moves about this many content units before
    /// smoothing.
    /// </summary>
    [SerializeField] private float _horizontalSensitivity = 100.0f;
    public float HorizontalSensitivity {
        get { return _horizontalSensitivity; }
        set { _horizontalSensitivity = value; }
    }

    [SerializeField] private bool _vertical = false;
    public bool Vertical {
        get { return _vertical; }
        set { _vertical = value; }
    }

    [SerializeField] private float _verticalSensitivity = 100.0f;
    public float VerticalSensitivity {
        get { return _verticalSensitivity; }
        set { _verticalSensitivity = value; }
    }

    //! Friction factor. How quickly scrolling slows
    [SerializeField] private float _friction = 1.2f;

    //! Decrease this to scroll the content more slowly
    [SerializeField] private float _inputDamping = 10.0f;

    //! How much of a correction occurs when the content goes out of its bounds
    [SerializeField] private float _elasticity = 10.0f;

    [SerializeField] private Vector2 _scrollValue;
    public Vector2 ScrollValue { get { return _scrollValue; } }

    public float HorizScrollValue
    {
        get { return _scrollValue.x; }
        set { SetHorizScrollValue(value); }
    }

    [SerializeField] private Vector2 _velocity;

    /// <summary>
    /// Gets or sets the velocity.
    /// </summary>
    /// <value>The velocity.</value>
    public Vector2 Velocity
    {
        get { return _velocity; }
        set { _velocity = value; }
    }

    /// <summary>
    /// Content units per second, applied while no pointer is down; while it is nonzero, friction
    /// and the stored velocity are not applied.
    /// </summary>
    [SerializeField] private Vector2 _autoScroll;

    [SerializeField] private bool _isDown;

    [SerializeField] private bool _isDragging;
	
	public System.Action<Vector2> sigScrollValueChanged;

    /// <summary>
    /// Set by OnPointerDown so that the first UpdateDeltaPosition after a press returns zero rather
    /// than the distance from wherever the pointer was last sampled.
    /// </summary>
    private bool _isJustDown;
    private Vector2 _prevInputPosition;
    
    public RectTransform Viewport {
        get {
            return _viewport;
        }
        set {
            _viewport = value;
        }
    }

    public RectTransform Content {
        get {
            return _content;
        }
        set {
            _content = value;
        }
    }

    // Use this for initialization
    private void Start () {
        
    }

    /// <summary>
    /// Unchanged values are ignored, so listeners hear only about real movement; the signal is
    /// raised before the content is moved.
    /// </summary>
    public void SetScrollValue(Vector2 scrollValue) {
        if (_scrollValue != scrollValue) {
            _scrollValue = scrollValue;
			
			if (sigScrollValueChanged != null)
			{
				sigScrollValueChanged.Invoke(_scrollValue);
			}
			
            SyncContentPosition();
        }
    }

    private void SetHorizScrollValue(float value)
    {
        if (_scrollValue.x != value)
        {
            Vector2 sv = _scrollValue;
            sv.x = value;
            SetScrollValue(sv);
        }
    }

    private Vector2 GetInputPosition() {
        Vector2 pos = Vector2.zero;

        // The first touch wins over the mouse, so on touch devices only one finger drives
        // scrolling.
        if (Input.touches.Length > 0) {
            pos = Input.touches[0].position;
        } else {
            pos = Input.mousePosition;
        }

        return pos;
    }

    private Vector2 UpdateDeltaPosition() {
        Vector2 delta = Vector2.zero;
        Vector2 pos = GetInputPosition();

        if (!_isJustDown) {
            delta = pos - _prevInputPosition;
        } else {
            _isJustDown = false;
        }

        _prevInputPosition = pos;

        return delta;
    }

    // Update is called once per frame
    void Update () {
        if (_viewport == null || _content == null) {
            Debug.LogFormat("ScrollView Invalid setup viewport={0} content={1}", _viewport, _content);
            return;
        }

        // Unscaled time keeps scrolling, friction and the elastic pull running while timeScale is
        // 0.
        float dt = Time.unscaledDeltaTime;

        _viewportSize = _viewport.rect.size;
        _contentSize = _content.rect.size;

        Vector2 deltaPosition = UpdateDeltaPosition();
        // The value is read back from the content position each frame, so any outside change to
        // the content's localPosition is picked up here.
        Vector2 scrollValue = CalculateCurrentScrollValue();
        Vector2 offset;

        if (_isDown) {
            Vector2 velocity = Vector2.zero;

            if(_horizontal) {
                // Negated so that moving the pointer left scrolls forward: -19.2 px on a 1920-wide
                // screen with sensitivity 100 gives velocity.x 1.0, i.e. one content unit this
                // frame.
                velocity.x = -(deltaPosition.x / Screen.width) * _horizontalSensitivity;
            }

            if (_vertical) {
                velocity.y = -(deltaPosition.y / Screen.height) * _verticalSensitivity;
            }

            offset = velocity;

            // The per-frame offset divided by dt gives units per second for a fling. When the
            // stored speed is larger, it is eased toward the new one by _inputDamping * dt instead
            // of dropping at once, so slowing the finger just before release keeps some momentum.
            Vector2 deltaVelocity = velocity / dt;

            if (_velocity.magnitude > deltaVelocity.magnitude) {
                deltaVelocity = Vector2.Lerp(_velocity, deltaVelocity, _inputDamping * dt);
            }

            _velocity = deltaVelocity;
        } else if (_autoScroll.magnitude > 0.0f) {
            offset = _autoScroll * dt;
        } else {
            // Friction uses unscaled time as the motion does, so a fling slows while the game is
            // paused.
            _velocity = _velocity - (_velocity * _friction * dt);

            // With _friction 1.2 at dt 0.02, each frame keeps 97.6% of the velocity, so a fling
            // decays smoothly toward zero.
            offset = _velocity * dt;
        }

        if (_horizontal && _contentSize.x != 0.0f) {
            // Offsets are in content units and become a fraction of the content size here; an
            // empty axis has no size to scroll over.
            scrollValue.x += offset.x / _contentSize.x;
        }

        if (_vertical && _contentSize.y != 0.0f) {
            scrollValue.y += offset.y / _contentSize.y;
        }

        // Make sure we're not outside the range (for elasticity)
        if (!_isDown) {
            // Only after release: an axis past either end loses its velocity and moves the
            // fraction _elasticity * dt back toward the nearer end each frame, e.g. 1.1 with
            // elasticity 10 at dt 0.02 becomes 1.08.
            if (scrollValue.x < 0.0f || scrollValue.x > 1.0f) {
                float target = (scrollValue.x > 1.0f) ? 1.0f : 0.0f;
                _velocity.x = 0.0f;
                scrollValue.x = Mathf.Lerp(scrollValue.x, target, _elasticity * Time.unscaledDeltaTime);
            }

            if (scrollValue.y < 0.0f || scrollValue.y > 1.0f) {
                float target = (scrollValue.y > 1.0f) ? 1.0f : 0.0f;
                _velocity.y = 0.0f;
                scrollValue.y = Mathf.Lerp(scrollValue.y, target, _elasticity * Time.unscaledDeltaTime);
            }
        }

        SetScrollValue(scrollValue);
    }

    private void SyncContentPosition() {
        Vector2 vCorner = new Vector2(_viewport.rect.width * 0.5f, _viewport.rect.height * 0.5f);

        Vector2 newPosition = _content.localPosition;
        // Inverse of CalculateCurrentScrollValue: with a 200-wide viewport and 1000-wide content,
        // x runs from -100 at 0 to -900 at 1, so 0.5 gives -500. LerpUnclamped lets out-of-range
        // values place content past the ends, which Update's elastic pull then corrects.
        newPosition.x = Mathf.LerpUnclamped(-vCorner.x, -_content.rect.width + vCorner.x, _scrollValue.x);
        newPosition.y = Mathf.LerpUnclamped(-vCorner.y, -_content.rect.height + vCorner.y, _scrollValue.y);

        _content.localPosition = newPosition;
    }

    private Vector2 CalculateCurrentScrollValue() {
        // Scroll value can be: (0 < x < 1)
        Vector2 contentPosition = _content.localPosition;

        Vector2 lockCorner = _viewportSize * 0.5f;

        Vector2 minCorner = -lockCorner;
        Vector2 maxCorner = -_contentSize + lockCorner;

        Vector2 scrollValue = Vector2.zero;

        // Reverses SyncContentPosition: content at -500 with the sizes above gives (-500 + 100) /
        // (-900 + 100) = 0.5. When content and viewport are the same size on an axis the range is
        // zero and that axis reads 0.
        if (Mathf.Abs(maxCorner.x - minCorner.x) > Mathf.Epsilon) {
            scrollValue.x = (contentPosition.x - minCorner.x) / (maxCorner.x - minCorner.x);
        }

        if (Mathf.Abs(maxCorner.y - minCorner.y) > Mathf.Epsilon) {
            scrollValue.y = (contentPosition.y - minCorner.y) / (maxCorner.y - minCorner.y);
        }

        return scrollValue;
    }

    #region IBeginDragHandler implementation
    public void OnBeginDrag (PointerEventData eventData)
    {
        _isDragging = true;
    }
    #endregion

    #region IDragHandler implementation
    public void OnDrag (PointerEventData eventData)
    {
    }
    #endregion

    #region IEndDragHandler implementation
    public void OnEndDrag (PointerEventData eventData)
    {
        _isDragging = false;
    }
    #endregion

    #region IPointerDownHandler implementation
    public void OnPointerDown (PointerEventData eventData)
    {
        // Update reads both flags: _isDown switches it from the friction path to drag input until
        // OnPointerUp clears it.
        _isDown = true;
        _isJustDown = true;
    }
    #endregion

    #region IPointerUpHandler implementation
    public void OnPointerUp (PointerEventData eventData)
    {
        _isDown = false;
    }
    #endregion
}
