/*
 * Draws a rounded rectangle as a border ring in BorderColor around an inner fill in Graphic color,
 * all in one vertex list and one index list sent to the helper at the end. Draw sets the shared
 * _drawColor before each part, because AddVertex stamps every vertex with it. Each part is skipped
 * when its alpha, after scaling by _alpha, is zero. The ring is a triangle strip of outer and
 * inner points along four quarter arcs, and the fill is a fan from the center through points width
 * inside those arcs.
 */
using System;
using System.Collections.Generic;
using Scripts.Core.Tools.Render;
using Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes
{
    public class UIRoundRectBorder : UIShape
    {
        /// <summary>
        /// Left unset, the color is all zeros, so its alpha is 0 and Draw leaves the border out.
        /// </summary>
        [SerializeField]
        private Color _borderColor;
        /// <summary>
        /// Current vertex color, written by SetDrawColor and read by AddVertex.
        /// </summary>
        private Color _drawColor;

        public Color BorderColor
        {
            get{return _borderColor;}
            set{_borderColor = value;}
        }

        public float width = 10f;

        /// <summary>
        /// Last applied groupRadius; a changed groupRadius overwrites the four corner radii once in
        /// Validate.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public float _groupRadius;
        public float groupRadius = 10f;

        public float radiusUpLeft = 10f;
        public float radiusUpRight = 10f;
        public float radiusBottomRight = 10f;
        public float radiusBottomLeft = 10f;

        [Range(1, 50)] 
        public int steps = 10;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var size = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height) * 0.5f;
            var pivot = new Vector2(-_rectTransform.pivot.x * _rectTransform.rect.width, -_rectTransform.pivot.y * _rectTransform.rect.height);
            var center = size;
            pivot += size;
            Draw(vh, center, pivot, size);
        }

        private readonly List<UIVertex> list = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        private void SetDrawColor(Color col)
        {
            _drawColor = col;
            _drawColor.a *= _alpha;
        }

        public void Draw(VertexHelper vh, Vector2 center, Vector2 pivot, Vector2 size)
        {
            // The helper is not cleared here, because UIShape.UpdateVertices clears it before
            // calling OnPopulateMeshInternal; list and indices are emptied for this pass.
            list.Clear();
            indices.Clear();

            SetDrawColor(_borderColor);

            if (_drawColor.a > 0f)
            {
                var minSize = Mathf.Min(_rectTransform.rect.width * 0.5f, _rectTransform.rect.height * 0.5f);
                var radiusUpRight = Mathf.Min(minSize, this.radiusUpRight);
                var radiusUpLeft = Mathf.Min(minSize, this.radiusUpLeft);
                var radiusBottomLeft = Mathf.Min(minSize, this.radiusBottomLeft);
                var radiusBottomRight = Mathf.Min(minSize, this.radiusBottomRight);
                // Each arc adds steps + 1 outer and inner pairs, 88 vertices for steps 10. The two
                // vertices after the arcs repeat the first pair to close the ring, making 90.
                AddBorderArc(new Vector2(size.x - radiusUpRight, size.y - radiusUpRight) + pivot, radiusUpRight, 0f);
                AddBorderArc(new Vector2(-size.x + radiusUpLeft, size.y - radiusUpLeft) + pivot, radiusUpLeft, Math2Utils.Pi2 * 0.25f);
                AddBorderArc(new Vector2(-size.x + radiusBottomLeft, -size.y + radiusBottomLeft) + pivot, radiusBottomLeft, Math2Utils.Pi2 * 0.5f);
                AddBorderArc(new Vector2(size.x - radiusBottomRight, -size.y + radiusBottomRight) + pivot, radiusBottomRight, Math2Utils.Pi2 * 0.75f);
                AddVertex(new Vector2(size.x, size.y - radiusUpRight) + pivot);
                AddVertex(new Vector2(size.x - width, size.y - radiusUpRight) + pivot);
                ShapeTopology.TriangleStrip(indices, 0, list.Count);
            }

            SetDrawColor(this.color);

            if (_drawColor.a > 0f)
            {
                // Fill indices start after the ring vertices, so both index ranges refer to the
                // same list.
                var start = list.Count;
                DrawInnerRect(vh, center, pivot, size);
                ShapeTopology.TriangleFan(indices, start, list.Count);
            }

            vh.AddUIVertexStream(list, indices);
        }

        public void DrawInnerRect(VertexHelper vh, Vector2 center, Vector2 pivot, Vector2 size)
        {
            // Fan center at the rect's center; the closing vertex repeats the top-right arc's
            // first inner point.
            AddVertex(pivot);

            // Uses the same caps as Draw, so ring and fill follow the same corners.
            var minSize = Mathf.Min(_rectTransform.rect.width * 0.5f, _rectTransform.rect.height * 0.5f);
            var radiusUpRight = Mathf.Min(minSize, this.radiusUpRight);
            var radiusUpLeft = Mathf.Min(minSize, this.radiusUpLeft);
            var radiusBottomLeft = Mathf.Min(minSize, this.radiusBottomLeft);
            var radiusBottomRight = Mathf.Min(minSize, this.radiusBottomRight);

            AddInnerArc(new Vector2(size.x - radiusUpRight, size.y - radiusUpRight) + pivot, radiusUpRight, 0f);
            AddInnerArc(new Vector2(-size.x + radiusUpLeft, size.y - radiusUpLeft) + pivot, radiusUpLeft, Mathf.PI * 0.5f);
            AddInnerArc(new Vector2(-size.x + radiusBottomLeft, -size.y + radiusBottomLeft) + pivot, radiusBottomLeft, Mathf.PI);
            AddInnerArc(new Vector2(size.x - radiusBottomRight, -size.y + radiusBottomRight) + pivot, radiusBottomRight, Mathf.PI * 1.5f);

            AddVertex(new Vector2(size.x - width, size.y - radiusUpRight) + pivot);
        }

        private void AddBorderArc(Vector3 center, float radius, float from)
        {
            // 90° in radians split into steps parts, with both ends sampled.
            var step = 90 * Mathf.Deg2Rad / steps;

            for (int i = 0; i < steps + 1; i++)
            {
                var angle = from + i * step;
                var x = Mathf.Cos(angle);
                var y = Mathf.Sin(angle);
                var p = new Vector3(x, y);
                var v0 = center + p * radius;
                // Inner point lies width closer to the arc center. When a radius is below width,
                // radius - width is negative and the point falls on the far side of that center.
                var v1 = center + p * (radius - width);
                AddVertex(v0);
                AddVertex(v1);
            }
        }

        private void AddInnerArc(Vector3 center, float radius, float from)
        {
            var step = 90 * Mathf.Deg2Rad / steps;
            for (int i = 0; i < steps + 1; i++)
            {
                var angle = from + i * step;
                var x = Mathf.Cos(angle);
                var y = Mathf.Sin(angle);
                var p = new Vector3(x, y);
                var v0 = center + p * (radius - width);
                AddVertex(v0);
            }
        }

        private void AddVertex(Vector3 position)
        {
            UIVertex vert = UIVertex.simpleVert;
            vert.position = position;
            vert.uv0 = new Vector2(0.5f + position.x / _rectTransform.rect.width, 0.5f + position.y / _rectTransform.rect.height);
            vert.color = _drawColor;
            list.Add(vert);
        }

        /// <summary>
        /// Clamps values but, unlike UIRoundRect, keeps the radii in the public fields that Draw
        /// reads directly.
        /// </summary>
        protected override void Validate()
        {
            groupRadius = Mathf.Max(0f, groupRadius);

            if (_groupRadius != groupRadius)
            {
                _groupRadius = groupRadius;
                radiusBottomLeft = groupRadius;
                radiusBottomRight = groupRadius;
                radiusUpLeft = groupRadius;
                radiusUpRight = groupRadius;
            }

            steps = Math.Max(1, steps);
            radiusBottomLeft = Mathf.Max(0f, radiusBottomLeft);
            radiusBottomRight = Mathf.Max(0f, radiusBottomRight);
            radiusUpLeft = Mathf.Max(0f, radiusUpLeft);
            radiusUpRight = Mathf.Max(0f, radiusUpRight);
        }
    }
}
