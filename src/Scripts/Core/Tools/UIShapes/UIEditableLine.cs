/*
 * Draws a polyline through Positions as a one-sided strip Width wide, tinted by Graphic color with
 * alpha scaled by _alpha. It starts as a 100-unit horizontal segment from the local origin.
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
    [ExecuteInEditMode]
    public class UIEditableLine : UIShape
    {
        public List<Vector2> Positions = new List<Vector2>
        {
            Vector3.zero,
            new Vector3(100, 0, 0),
        };

        public float Width = 10f;

        protected override void OnPopulateMeshInternal(VertexHelper vh)
        {
            var col = color;
            col.a *= _alpha;
            DrawUtils.DrawLine(vh, Positions, Width, col);
        }
    }
}
