/*
 * Fills the rect with one quad whose four corner colors follow the fill mode, each multiplied by
 * the Graphic color and by _alpha. Draw rebuilds the vertex list from the rect corners in the
 * order top-left, top-right, bottom-right, bottom-left. It then hands the list to the helper with
 * indices from ShapeTopology.TriangleQuad(1).
 */
using System.Collections.Generic;
using System.Linq;
using Scripts.Core.Tools.Render;
using Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes
{
    public class UIQuad : UIShape
    {
        [SerializeField]
        private TFillMode _fillMode;

        [SerializeField]
        private Color _colorTopLeft = Color.white;
        [SerializeField]
        private Color _colorTopRight = Color.white;
        [SerializeField]
        private Color _colorBottomLeft = Color.white;
        [SerializeField]
        private Color _colorBottomRight = Color.white;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var size = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height) * 0.5f;

            var center = _rectTransform.rect.size;
            // Local position of the rect's center: pivot x 0 with width 100 gives -0 + 50 = 50.
            var pivot = new Vector2(-_rectTransform.pivot.x * _rectTransform.rect.width,
                                    -_rectTransform.pivot.y * _rectTransform.rect.height);
            pivot += size;
            Draw(vh, center, pivot, size);
        }

        /// <summary>
        /// Reused vertex buffer, which Draw clears before adding.
        /// </summary>
        private readonly List<UIVertex> list = new List<UIVertex>();

        public void Draw(VertexHelper vh, Vector2 center, Vector2 pivot, Vector2 size)
        {
            vh.Clear();
            list.Clear();

            var rect = _rectTransform.rect;

            AddVertex(new Vector2(rect.xMin, rect.yMax), _colorTopLeft);
            // Solid uses top-left everywhere. HorizontalGradient repeats top-left and top-right
            // down each side, and VerticalGradient repeats the top and bottom colors across. Any
            // other mode gives each corner its own color.
            AddVertex(new Vector2(rect.xMax, rect.yMax), _fillMode == TFillMode.Solid ? _colorTopLeft : _fillMode == TFillMode.VerticalGradient ? _colorTopLeft : _colorTopRight);
            AddVertex(new Vector2(rect.xMax, rect.yMin), _fillMode == TFillMode.Solid ? _colorTopLeft :
                                                         _fillMode == TFillMode.HorizontalGradient ? _colorTopRight :
                                                         _fillMode == TFillMode.VerticalGradient ? _colorBottomLeft : _colorBottomRight);
            AddVertex(new Vector2(rect.xMin, rect.yMin), _fillMode == TFillMode.Solid ? _colorTopLeft : _fillMode == TFillMode.HorizontalGradient ? _colorTopLeft : _fillMode == TFillMode.VerticalGradient ? _colorBottomLeft : _colorBottomLeft);

            vh.AddUIVertexStream(list, ShapeTopology.TriangleQuad(1).ToList());
        }

        private void AddVertex(Vector2 position, Color color)
        {
            UIVertex vert = UIVertex.simpleVert;
            vert.position = position;
            // UV is position over rect size around 0.5, so with a centered pivot an xMin of -50 on
            // width 100 gives u = 0. Other pivots shift that range.
            vert.uv0 = new Vector2(0.5f + position.x / _rectTransform.rect.width, 0.5f + position.y / _rectTransform.rect.height);
            var col = color * this.color;
            col.a *= _alpha;
            vert.color = col;
            list.Add(vert);
        }
    }
}
