/*
 * Draws a polyline through Positions as a one-sided strip Width wide, in Graphic color with alpha
 * scaled by _alpha. Positions starts with no points.
 */
using System.Collections.Generic;
using Assets.UIShapes.Scripts.Core.Utils;
using Scripts.Core.Tools.Render;
using Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes
{
    public class UILine : UIShape
    {
        public List<Vector2> Positions;
        public float Width = 10f;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var col = color;
            col.a *= _alpha;
            vh.DrawLine(Positions, Width, col);
        }
    }
}
