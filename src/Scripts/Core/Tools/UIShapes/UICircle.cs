/*
 * Fills the rect with an ellipse drawn over a full turn around rect.center, using half the width
 * and height as radii, in Graphic color with alpha scaled by _alpha.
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
    public class UICircle : UIShape
    {
        [Range(3, 50)]
        public int Sides = 10;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var position = _rectTransform.rect.center;
            var radius = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height) * 0.5f;
            var col = color;
            col.a *= _alpha;
            vh.DrawArc(position, radius, 0f, Math2Utils.Pi2, Sides, col);
        }
    }
}
