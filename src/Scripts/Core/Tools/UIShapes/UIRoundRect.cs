/*
 * Fills the rect with a rounded rectangle built as one triangle fan around the rect's center.
 * Validate copies the public inspector radii into the private fields that Draw reads. It runs
 * inside UIShape's rebuild just before OnPopulateMeshInternal, so edited radii reach the mesh
 * through that path. Draw places a center vertex, four quarter arcs counterclockwise from
 * top-right, and one closing vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Core.Tools.Render;
using Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes
{
    public class UIRoundRect : UIShape
    {
        [SerializeField]
        [HideInInspector]
        private float _groupRadius;

        /// <summary>
        /// When this changes, Validate overwrites all four corner radii with it. _groupRadius keeps
        /// the last applied value, so single-corner edits survive until groupRadius changes again.
        /// </summary>
        public float groupRadius = 10f;

        private float _radiusUpLeft;
        public float radiusUpLeft = 10f;

        private float _radiusUpRight;
        public float radiusUpRight = 10f;

        private float _radiusBottomRight;
        public float radiusBottomRight = 10f;

        private float _radiusBottomLeft;
        public float radiusBottomLeft = 10f;

        private int _steps;
        [Range(1, 50)]
        public int steps = 10;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var size = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height) * 0.5f;

            var center = size;
            var pivot = new Vector2(-_rectTransform.pivot.x * _rectTransform.rect.width, 
                                    -_rectTransform.pivot.y * _rectTransform.rect.height);
            pivot += size;
            Draw(vh, center, pivot, size);
        }

        private readonly List<UIVertex> list = new List<UIVertex>();

        public void Draw(VertexHelper vh, Vector2 center, Vector2 pivot, Vector2 size)
        {
            vh.Clear();
            list.Clear();

            AddVertex(pivot);

            // Each radius is capped at half the shorter side. A 100 × 40 rect gives minSize 20, so
            // a radius of 30 is drawn as 20 and the short sides become full semicircles.
            var minSize = Mathf.Min(_rectTransform.rect.width * 0.5f, _rectTransform.rect.height * 0.5f);
            var radiusUpRight = Mathf.Min(minSize, this._radiusUpRight);
            var radiusUpLeft = Mathf.Min(minSize, this._radiusUpLeft);
            var radiusBottomLeft = Mathf.Min(minSize, this._radiusBottomLeft);
            var radiusBottomRight = Mathf.Min(minSize, this._radiusBottomRight);

            // Each arc center is inset by its radius from its corner, and the arc's first and last
            // samples touch the two adjacent edges. The straight edges therefore come from the fan
            // triangles joining one arc's last sample to the next arc's first.
            AddArc(new Vector2(size.x - radiusUpRight, size.y - radiusUpRight) + pivot, radiusUpRight, 0f);

            AddArc(new Vector2(-size.x + radiusUpLeft, size.y - radiusUpLeft) + pivot, radiusUpLeft, Math2Utils.Pi2 * 0.25f);

            AddArc(new Vector2(-size.x + radiusBottomLeft, -size.y + radiusBottomLeft) + pivot, radiusBottomLeft, Math2Utils.Pi2 * 0.5f);

            AddArc(new Vector2(size.x - radiusBottomRight, -size.y + radiusBottomRight) + pivot, radiusBottomRight, Math2Utils.Pi2 * 0.75f);

            // Repeats the top-right arc's first point to close the fan. With steps 10 the list
            // holds 1 + 4 × 11 + 1 = 46 vertices, and TriangleFan gets 44.
            AddVertex(new Vector2(size.x, size.y - radiusUpRight) + pivot);

            vh.AddUIVertexStream(list, ShapeTopology.TriangleFan(list.Count - 2).ToList());
        }


        private void AddVertex(Vector2 position)
        {
            UIVertex vert = UIVertex.simpleVert;
            vert.position = position;
            vert.uv0 = new Vector2(0.5f + position.x / _rectTransform.rect.width, 0.5f + position.y / _rectTransform.rect.height);
            var col = this.color;
            col.a *= _alpha;
            vert.color = col;
            list.Add(vert);
        }

        private void AddArc(Vector2 center, float radius, float from)
        {
            // A quarter turn split into steps parts, with steps + 1 samples that include both
            // ends. A radius of 0 puts every sample on the corner point.
            var step = Math2Utils.Pi2 * 0.25f / steps;
            for (int i = 0; i < steps + 1; i++)
            {
                var angle = from + i * step;
                AddSegment(center, radius, angle);
            }
        }

        private void AddSegment(Vector2 center, float radius, float angle)
        {
            var x = Mathf.Cos(angle);
            var y = Mathf.Sin(angle);
            var px = x * radius + center.x;
            var py = y * radius + center.y;
            AddVertex(new Vector2(px, py));
        }


        /// <summary>
        /// Raises negative radii to 0 and steps below 1 to 1, then copies the results into the
        /// private fields Draw uses.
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

            if (_radiusBottomLeft != radiusBottomLeft)
                _radiusBottomLeft = radiusBottomLeft;

            if (_radiusBottomRight != radiusBottomRight)
                _radiusBottomRight = radiusBottomRight;

            if (_radiusUpLeft != radiusUpLeft)
                _radiusUpLeft = radiusUpLeft;

            if (_radiusUpRight != radiusUpRight)
                _radiusUpRight = radiusUpRight;

            if (_steps != steps)
                _steps = steps;
        }
    }
}
