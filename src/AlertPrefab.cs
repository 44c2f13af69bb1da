/*
 * Drives one alert view and its show and hide cycle. Init writes the title, message and icon into
 * whichever of the labels and renderer are assigned, then leaves the object inactive. Show and
 * Hide set the Animator's "Show" bool, and the matching completion handlers raise the sig
 * callbacks; without an Animator they run at once. SetBackgroundColor tints the listed texts and
 * shapes. GetChildBounds2D walks the RectTransform hierarchy to build a box in this object's local
 * space, which OnDrawGizmos draws as a diagonal line.
 */
using System;
using System.Collections.Generic;
using Scripts.Core.Tools.UIShapes;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class AlertPrefab : MonoBehaviour {

    public Animator Animator {
        get { return _animator; }
    }

    /// <summary>
    /// Completion and start hooks that listeners add to with +=; MessageBox subscribes to the two
    /// completion hooks. Each is raised only from the handler of the same name.
    /// </summary>
    public Action sigShowCompleted;
    public Action sigHideStarted;
    public Action sigHideCompleted;

    public TypogenicText titleLabel;
    public TypogenicText messageLabel;
    public SpriteRenderer iconRenderer;

    /// <summary>
    /// Stays null when the object has no Animator, which is what makes Show and Hide complete at
    /// once.
    /// </summary>
    Animator _animator;
    RectTransform _rectTransform;

    /// <summary>
    /// Only the background shapes use this; it replaces the alpha of the colour passed to
    /// SetBackgroundColor, while the texts keep the caller's alpha.
    /// </summary>
    [Range(0,1)]
    public float backgroundOpacity = 0.5f;

    public List<UIShape> backgroundShapes = new List<UIShape>();

    [SerializeField]
    List<TypogenicText> _colorizedText = new List<TypogenicText>();

    void Awake() {
        InitProperties();
    }

    void Update() {

    }

    /// <summary>
    /// Fetches only what is still null, so it can be called again from Awake, OnDrawGizmos or
    /// elsewhere without repeating the lookups.
    /// </summary>
    void InitProperties() {
        if(_animator == null) {
            _animator = GetComponent<Animator>();
        }

        if(_rectTransform == null) {
            _rectTransform = GetComponent<RectTransform>();
        }
    }

    public void Init(string message, string title, Sprite icon) {
        if(titleLabel != null) {
            titleLabel.Text = title;
            titleLabel.RebuildMesh();
        }
        if(messageLabel != null) {
            messageLabel.Text = message;
            messageLabel.RebuildMesh();
        }
        if(iconRenderer != null) {
            iconRenderer.sprite = icon;
        }

        // The alert starts hidden and only becomes visible when Show is called.
        gameObject.SetActive(false);
    }

    public void SetBackgroundColor(Color color) {

        // Null entries are skipped, and only the top-left corner colour of each text is set.
        for(int i = 0; i < _colorizedText.Count; ++i) {
            var textObject = _colorizedText[i];
            if(textObject == null) {
                continue;
            }

            textObject.ColorTopLeft = color;
        }

        // Color is a struct, so changing alpha here does not alter the texts set above. For
        // example, (1,0,0,1) with opacity 0.5 gives the shapes (1,0,0,0.5).
        color.a = this.backgroundOpacity;
        for(int i = 0; i < backgroundShapes.Count; ++i) {
            if(backgroundShapes[i] == null) {
                continue;
            }

            backgroundShapes[i].color = color;
        }
    }

    public void Show() {
        gameObject.SetActive(true);

        if(_animator != null) {
            _animator.SetBool("Show", true);
            // Evaluates the Animator with zero elapsed time, so the new bool applies in this frame
            // rather than at the Animator's next update.
            _animator.Update(0);
        } else {
            // Without an Animator no animation event ends the show, so it completes at once.
            this.OnShowCompleted();
        }
    }

    public void OnShowCompleted() {
        if(this.sigShowCompleted != null) {
            sigShowCompleted();
        }
    }

    public void Hide() {
        if(_animator != null) {
            _animator.SetBool("Show", false);
        }
        // Raised before any completion, including the immediate completion below when there is no
        // Animator.
        if(this.sigHideStarted != null) {
            this.sigHideStarted();
        }
        // Without an Animator no animation event ends the hide, so it completes at once.
        if(_animator == null) {
            this.OnHideCompleted();
        }
    }

    /// <summary>
    /// Skips the Animator and sigHideStarted; it only deactivates the object and raises
    /// sigHideCompleted.
    /// </summary>
    public void HideImmediately() {
        this.OnHideCompleted();
    }

    public void OnHideCompleted() {
        // The object is deactivated before listeners run, so they already see it inactive.
        gameObject.SetActive(false);
        if(this.sigHideCompleted != null) {
            sigHideCompleted();
        }
    }

    public Bounds2D GetChildBounds2D() {
        Bounds2D bounds = new Bounds2D();
        // The box is seeded at the rect's minimum corner, so that point is always included even if
        // every corner is skipped.
        bounds.center = _rectTransform.rect.min;

        // The inverse of this transform's local-to-world matrix maps world points back into this
        // object's own local space.
        bounds = this.GetChildBounds2DRecurse(_rectTransform, bounds, _rectTransform.localToWorldMatrix.inverse);

        return bounds;
    }

    /// <summary>
    /// Takes a corner in a child's rect space, moves it to world space with the child's matrix,
    /// then into the base space. Callers always store the returned bounds.
    /// </summary>
    protected Bounds2D EncapsulatePoint(Bounds2D bounds, Vector2 point, Matrix4x4 localToWorld, Matrix4x4 worldToBase) {
        Vector3 point3d = localToWorld.MultiplyPoint(point);
        point3d = worldToBase.MultiplyPoint(point3d);
        bounds.Encapsulate(point3d);
        return bounds;
    }

    protected Bounds2D GetChildBounds2DRecurse(RectTransform rectTransform, Bounds2D bounds, Matrix4x4 worldToBase) {
        var rect = rectTransform.rect;
        var matrix = rectTransform.localToWorldMatrix;
        // A transform with zero scale on any axis adds none of its own corners, but its active
        // children are still visited.
        if(rectTransform.localScale.x != 0) {
            if(rectTransform.localScale.y != 0) {
                if(rectTransform.localScale.z != 0) {
                    bounds = this.EncapsulatePoint(bounds, new Vector2(rect.xMin, rect.yMin), matrix, worldToBase);
                    bounds = this.EncapsulatePoint(bounds, new Vector2(rect.xMin, rect.yMax), matrix, worldToBase);
                    bounds = this.EncapsulatePoint(bounds, new Vector2(rect.xMax, rect.yMin), matrix, worldToBase);
                    bounds = this.EncapsulatePoint(bounds, new Vector2(rect.xMax, rect.yMax), matrix, worldToBase);
                }
            }
        }

        for(int i = 0; i < rectTransform.childCount; ++i) {
            var child = rectTransform.GetChild(i).GetComponent<RectTransform>();
            // Children whose own active flag is off are skipped along with their whole subtree.
            if(child != null && child.gameObject.activeSelf) {
                bounds = this.GetChildBounds2DRecurse(child, bounds, worldToBase);
            }
        }
        return bounds;
    }

    void OnDrawGizmos() {

        // In the editor Awake may not have run, so the cached components are fetched here before
        // the bounds walk uses them.
        this.InitProperties();
        var b = this.GetChildBounds2D();

        var originalMatrix = Gizmos.matrix;

        // The bounds are in local space, so the gizmo matrix is switched to this transform and
        // restored afterwards to leave other gizmo drawing unaffected.
        Gizmos.matrix = this.transform.localToWorldMatrix;

        Gizmos.DrawLine(b.min, b.max);

        Gizmos.matrix = originalMatrix;
    }
}
