/*
 * Base Graphic for shapes that render through their own Mesh on a MeshFilter and MeshRenderer
 * rather than through the canvas helper. Graphic's dirty-vertices callback runs OnDirtyVertices,
 * which sets _verticesDirty when the rect corners, alpha or color changed. On the later
 * OnPopulateMesh, that flag triggers UpdateVertices, which runs Validate and the subclass's
 * OnPopulateMeshInternal on a private VertexHelper and fills _mesh. Each frame, Update polls the
 * transform for corner changes and advances any fade begun by FadeIn or FadeOut through the Alpha
 * setter.
 */
using Assets.UIShapes.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public abstract class UIShape : Graphic
    {
        [SerializeField]
        protected float _alpha = 1f;
        /// <summary>
        /// Alpha last seen by OnDirtyVertices; a mismatch with _alpha marks the mesh for rebuild.
        /// </summary>
        protected float _prevAlpha = 1f;

        private FadeState _fade;
        private float _fadeDuration;

        private enum FadeState
        {
            None,
            In,
            Out
        }

        /// <summary>
        /// A new value marks vertices dirty, which through Graphic's callback runs OnDirtyVertices;
        /// the same value does nothing.
        /// </summary>
        public float Alpha
        {
            get { return _alpha; }
            set
            {
                if (_alpha != value)
                {
                    _alpha = value;
                    SetVerticesDirty();
                }
            }
        }

        protected bool _verticesDirty = true;

        protected Mesh _mesh;
        protected VertexHelper _vh;
        protected RectTransform _rectTransform;
        protected MeshFilter _meshFilter;
        protected MeshRenderer _meshRenderer;
        protected CanvasRenderer _canvasRenderer;

        /// <summary>
        /// Local rect corners from the latest check and from the last rebuild trigger.
        /// _cornersChanged stays set until OnDirtyVertices copies the first array into the second.
        /// </summary>
        private Vector3[] _corners = new Vector3[4];
        private Vector3[] _prevCorners = new Vector3[4];

        private bool _cornersChanged;

        private Color _prevColor;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removed again in OnDisable, so a disabled shape stops reacting to dirty
            // notifications.
            RegisterDirtyVerticesCallback(OnDirtyVertices);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UnregisterDirtyVerticesCallback(OnDirtyVertices);
        }

        private void OnDirtyVertices()
        {
            InitProperties();

            if (_cornersChanged)
            {
                for (int i = 0; i < _prevCorners.Length; i++)
                    _prevCorners[i] = _corners[i];

                _cornersChanged = false;
                _verticesDirty = true;
            }

            if (_prevAlpha != _alpha)
            {
                _prevAlpha = _alpha;
                _verticesDirty = true;
            }

            if (_prevColor != color)
            {
                _prevColor = color;
                _verticesDirty = true;
            }
        }

        /// <summary>
        /// Lazily creates the helper and mesh and finds or adds the needed components. It runs at
        /// the start of every dirty check, rebuild and Update, so the fields are ready whichever
        /// comes first. The mesh is hidden and not saved with the scene.
        /// </summary>
        protected void InitProperties()
        {
            if (_vh == null)
                _vh = new VertexHelper();

            if (_mesh == null)
            {
                _mesh = new Mesh();
                _mesh.name = "UI Shape";
                _mesh.hideFlags = HideFlags.HideAndDontSave;
            }

            if (_rectTransform == null)
                _rectTransform = GetComponent<RectTransform>();

            if (_meshFilter == null)
                _meshFilter = GetComponent<MeshFilter>();

            if (_meshFilter == null)
                _meshFilter = gameObject.AddComponent<MeshFilter>();

            if (_meshRenderer == null)
                _meshRenderer = GetComponent<MeshRenderer>();

            if (_meshRenderer == null)
                _meshRenderer = gameObject.AddComponent<MeshRenderer>();

            if (_canvasRenderer == null)
                _canvasRenderer = GetComponent<CanvasRenderer>();

            if (_canvasRenderer == null)
                _canvasRenderer = gameObject.AddComponent<CanvasRenderer>();

            // Reassigned on every call, so a material change on the Graphic reaches the renderer.
            _meshFilter.sharedMesh = _mesh;
            _meshRenderer.sharedMaterial = material;
        }

        public void FadeIn(float duration = 1f)
        {
            _fade = FadeState.In;
            _fadeDuration = duration;
        }

        public void FadeOut(float duration = 1f)
        {
            _fade = FadeState.Out;
            _fadeDuration = duration;
        }

        private void UpdateFade(float timeDelta)
        {
            var v = 1f;

            // Per-frame step is a fraction of the full range; e.g. duration 0.5 at 60 fps adds
            // about 0.033 per frame. With duration zero or less the step is the full range, so the
            // fade ends at once.
            if (_fadeDuration > 0f)
                v = (timeDelta / _fadeDuration);

            if (_fade == FadeState.In)
            {
                // Overshoot is clamped: 0.98 plus a step of 0.033 gives 1.013, which is set back
                // to 1, and the fade ends.
                Alpha += v;

                if (_alpha >= 1f)
                {
                    Alpha = 1f;
                    _fade = FadeState.None;
                }
            }
            else if (_fade == FadeState.Out)
            {
                Alpha -= v;

                if (_alpha <= 0f)
                {
                    Alpha = 0f;
                    _fade = FadeState.None;
                }
            }
        }

        private void Update()
        {
            InitProperties();

            // Corners are compared only while no change is pending; once one is found, the flag
            // stays set until OnDirtyVertices consumes it.
            if (transform.hasChanged)
            {
                if (_cornersChanged == false)
                {
                    _rectTransform.GetLocalCorners(_corners);

                    for (int i = 0; i < _prevCorners.Length; i++)
                    {
                        if (_corners[i] != _prevCorners[i])
                        {
                            _cornersChanged = true;
                            break;
                        }
                    }
                }

                OnDirtyVertices();
            }

            UpdateFade(Time.deltaTime);
        }

        /// <summary>
        /// Validate runs before drawing, so subclasses can clamp or copy the fields the draw step
        /// reads.
        /// </summary>
        private void UpdateVertices()
        {
            InitProperties();
            Validate();
            _vh.Clear();
            OnPopulateMeshInternal(_vh);
            _vh.FillMesh(_mesh);
            _verticesDirty = false;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The canvas helper is emptied unconditionally, so the geometry Graphic takes from it
            // is empty and the shape shows only through _mesh.
            vh.Clear();

            if (_verticesDirty)
                UpdateVertices();
        }

        protected abstract void OnPopulateMeshInternal(VertexHelper vh);

        /// <summary>
        /// Marks vertices dirty only when alpha changed and OnDirtyVertices has not yet recorded
        /// it.
        /// </summary>
        protected virtual void Validate()
        {
            if (_prevAlpha != _alpha)
            {
                SetVerticesDirty();
            }
        }
    }
}
