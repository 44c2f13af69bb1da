/*
 * Resizes its own RectTransform so that it encloses a list of other RectTransforms. A refit runs
 * on enable, on inspector validation, on a text-change callback, and in any frame where a tracked
 * transform reports hasChanged. Each refit collects world-space corners into a bounds, converts
 * the bounds to this rect's local space, adds padding to the max corner and applies the minimum
 * size. It then writes the offsets while keeping the rect's world position.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

[RequireComponent(typeof(RectTransform))]
public class BestFitter : MonoBehaviour {
    /// <summary>
    /// An axis whose value is zero or less is left unclamped.
    /// </summary>
    [SerializeField] private Vector2 _minSize;
    /// <summary>
    /// Added only to the max corner, so padding grows the rect toward positive x and y.
    /// </summary>
    [SerializeField] private Vector2 _padding;
    private RectTransform _rectTransform;
    [SerializeField] private Bounds2D _bounds;
    [SerializeField] private List<RectTransform> _transforms = new List<RectTransform>();
    /// <summary>
    /// Reused buffer that GetWorldCorners fills with four corners.
    /// </summary>
    private Vector3[] _corners = new Vector3[4];

    public BestFitter() {
    }

    private void OnEnable() {
        InitProperties();
        UpdateBestFit();
    }

    private void InitProperties() {
        if (_rectTransform == null) {
            _rectTransform = GetComponent<RectTransform>();
        }
    }

    private void OnValidate() {
        UpdateBestFit();
    }

    private void OnTextChanged(TypogenicText text) {
        UpdateBestFit();
    }

    /// <summary>
    /// Any non-null tracked transform with hasChanged set causes one refit in that frame.
    /// </summary>
    private void Update() {
        bool transformChanged = false;
        for (int i = 0; i < _transforms.Count; i++) {
            RectTransform rectTransform = _transforms[i];
            if (rectTransform == null) {
                continue;
            }

            if (rectTransform.hasChanged) {
                transformChanged = true;
            }
        }

        if (transformChanged) {
            UpdateBestFit();
        }
    }

    private void UpdateBestFit() {
        InitProperties();

        bool first = true;
        for (int i = 0; i < _transforms.Count; i++) {
            RectTransform rectTransform = _transforms[i];
            if (rectTransform == null) {
                continue;
            }

            rectTransform.GetWorldCorners(_corners);

            // Bounds restart from the first entry that is not null, so no earlier result stays in
            // them.
            if (first) {
                first = false;
                _bounds.center = _corners[0];
                _bounds.size = Vector2.zero;
            }

            for (int j = 0; j < _corners.Length; j++) {
                Vector3 corner = _corners[j];
                _bounds.Encapsulate(corner);
            }
        }

        // Up to here the bounds are in world space. If every entry was null, the bounds keep their
        // previous values.
        Vector3 min = _rectTransform.InverseTransformPoint(_bounds.min);
        Vector3 max = _rectTransform.InverseTransformPoint(_bounds.max);
        max = max + new Vector3(_padding.x, _padding.y);

        _bounds.min = min;
        _bounds.max = max;

        // Example: with _minSize (100, 0) and a measured size of (80, 40), the size becomes (100,
        // 40), and y stays unclamped.
        Vector2 size = _bounds.size;
        if (_minSize.x > 0) {
            size.x = Mathf.Max(_minSize.x, size.x);
        }
        if (_minSize.y > 0) {
            size.y = Mathf.Max(_minSize.y, size.y);
        }
        _bounds.size = size;

        // Offsets are written only when they differ. The position is saved and restored so that
        // the rect is resized without moving.
        if (_rectTransform.offsetMin != _bounds.min || _rectTransform.offsetMax != _bounds.max) {
            Vector3 pos = _rectTransform.position;
            _rectTransform.offsetMin = _bounds.min;
            _rectTransform.offsetMax = _bounds.max;
            _rectTransform.position = pos;
        }
    }
}
