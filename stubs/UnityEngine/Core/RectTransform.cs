// Stand-in for UnityEngine.RectTransform (engine): a Transform placed by anchors, pivot, anchoredPosition and sizeDelta within its parent's rect.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 _pivot = new Vector2(0.5f, 0.5f);
		Vector2 _sizeDelta = new Vector2(100f, 100f);
		Vector2 _anchoredPosition;
		float _z;

		public Vector2 anchorMin
		{
			get { return _anchorMin; }
			set { _anchorMin = value; hasChanged = true; }
		}

		public Vector2 anchorMax
		{
			get { return _anchorMax; }
			set { _anchorMax = value; hasChanged = true; }
		}

		public Vector2 pivot
		{
			get { return _pivot; }
			set { _pivot = value; hasChanged = true; }
		}

		public Vector2 sizeDelta
		{
			get { return _sizeDelta; }
			set { _sizeDelta = value; hasChanged = true; }
		}

		public Vector2 anchoredPosition
		{
			get { return _anchoredPosition; }
			set { _anchoredPosition = value; hasChanged = true; }
		}

		public Vector2 offsetMin
		{
			get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
			set
			{
				Vector2 max = offsetMax;
				_sizeDelta = max - value;
				_anchoredPosition = value + Vector2.Scale(_sizeDelta, _pivot);
				hasChanged = true;
			}
		}

		public Vector2 offsetMax
		{
			get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
			set
			{
				Vector2 min = offsetMin;
				_sizeDelta = value - min;
				_anchoredPosition = min + Vector2.Scale(_sizeDelta, _pivot);
				hasChanged = true;
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect().size, _anchorMax - _anchorMin) + _sizeDelta;
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		// Corners in order: bottom left, top left, top right, bottom right.
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
			{
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
			}
		}

		// The pivot's position in the parent is the anchor point (interpolated by the pivot) plus anchoredPosition.
		internal override Vector3 GetLocalPosition()
		{
			Vector2 p = AnchorReference() + _anchoredPosition;
			return new Vector3(p.x, p.y, _z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			_anchoredPosition = (Vector2)value - AnchorReference();
			_z = value.z;
		}

		Vector2 AnchorReference()
		{
			Rect parentRect = ParentRect();
			Vector2 anchor = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
			return parentRect.min + Vector2.Scale(parentRect.size, anchor);
		}

		Rect ParentRect()
		{
			RectTransform p = _parent as RectTransform;
			return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
		}

		internal void CopyLayoutFrom(RectTransform other)
		{
			_anchorMin = other._anchorMin;
			_anchorMax = other._anchorMax;
			_pivot = other._pivot;
			_sizeDelta = other._sizeDelta;
			_anchoredPosition = other._anchoredPosition;
			_z = other._z;
		}

		// A GameObject given a RectTransform swaps its Transform for one, keeping pose, parent and children.
		internal static RectTransform ReplaceTransform(GameObject go)
		{
			RectTransform existing = go._transform as RectTransform;
			if (existing != null)
			{
				return existing;
			}
			Transform old = go._transform;
			RectTransform rt = new RectTransform();
			rt._gameObject = go;
			rt._parent = old._parent;
			if (old._parent != null)
			{
				old._parent._children[old._parent._children.IndexOf(old)] = rt;
			}
			foreach (Transform child in old._children)
			{
				child._parent = rt;
				rt._children.Add(child);
			}
			rt._localRotation = old._localRotation;
			rt._localScale = old._localScale;
			rt.SetLocalPosition(old._localPosition);
			go._components[go._components.IndexOf(old)] = rt;
			go._transform = rt;
			old._destroyed = true;
			rt._awoken = old._awoken;
			rt._isActive = old._isActive;
			return rt;
		}
	}
}
