// Stand-in for UnityEngine.UI.Graphic (engine): a UI element whose vertices, once marked dirty, are rebuilt at the end of the frame into a mesh handed to its CanvasRenderer.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		// Graphics waiting for their rebuild (Unity's canvas update registry).
		internal static readonly List<Graphic> s_dirty = new List<Graphic>();

		[SerializeField] Color _color = Color.white;
		[SerializeField] Material _material;
		[System.NonSerialized] Mesh _graphicMesh;
		[System.NonSerialized] bool _vertsDirty;
		[System.NonSerialized] UnityAction _onDirtyVertsCallback;
		// Instantiate copies every field of a stand-in component; runtime state belongs to the instance that made it.
		[System.NonSerialized] int _runtimeOwner;

		public virtual Color color
		{
			get { return _color; }
			set
			{
				if (_color == value)
					return;
				_color = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material
		{
			get { return _material; }
			set { _material = value; }
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				var renderer = GetComponent<CanvasRenderer>();
				return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		// The mesh of the last rebuild (stand-in only: Unity keeps it inside the canvas).
		public Mesh mesh => _graphicMesh;

		public void RegisterDirtyVerticesCallback(UnityAction action)
		{
			ClaimRuntimeState();
			_onDirtyVertsCallback += action;
		}

		public void UnregisterDirtyVerticesCallback(UnityAction action)
		{
			ClaimRuntimeState();
			_onDirtyVertsCallback -= action;
		}

		void ClaimRuntimeState()
		{
			if (_runtimeOwner == GetInstanceID())
				return;
			_runtimeOwner = GetInstanceID();
			_graphicMesh = null;
			_vertsDirty = false;
			_onDirtyVertsCallback = null;
		}

		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
		}

		public virtual void SetVerticesDirty()
		{
			if (!isActiveAndEnabled)
				return;
			_vertsDirty = true;
			if (!s_dirty.Contains(this))
				s_dirty.Add(this);
			_onDirtyVertsCallback?.Invoke();
		}

		protected override void OnEnable()
		{
			ClaimRuntimeState();
			base.OnEnable();
			SetAllDirty();
		}

		protected override void OnDisable()
		{
			s_dirty.Remove(this);
			base.OnDisable();
		}

		internal void Rebuild()
		{
			if (!_vertsDirty)
				return;
			UpdateGeometry();
			_vertsDirty = false;
		}

		protected virtual void UpdateGeometry()
		{
			ClaimRuntimeState();
			var vh = new VertexHelper();
			OnPopulateMesh(vh);
			if (_graphicMesh == null)
				_graphicMesh = new Mesh();
			vh.FillMesh(_graphicMesh);
			canvasRenderer.SetMesh(_graphicMesh);
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}

		// Called by the frame hook after Update and the animators.
		internal static void RebuildDirty()
		{
			var dirty = s_dirty.ToArray();
			s_dirty.Clear();
			foreach (var graphic in dirty)
			{
				if (graphic != null && graphic.isActiveAndEnabled)
					graphic.Rebuild();
			}
		}
	}
}
