/*
 * Draws an elliptical ring that fills the rect. Its outer radii are half the width and height, it
 * is Width thick inward, and it uses Graphic color with alpha scaled by _alpha.
 */
using System;
using Assets.UIShapes.Scripts.Core.Utils;
using Scripts.Core.Tools.Render;
using Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes
{
    public class UICircleBorder : UIShape
    {
        [Range(3, 50)]
        public int Sides = 10;

        public float Width = 10f;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var position = _rectTransform.rect.center;
            var radius = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height) * 0.5f;
            var col = color;
            col.a *= _alpha;
            vh.DrawCone(position, radius, Width, 0f, Math2Utils.Pi2, Sides, col);
        }
    }
}
