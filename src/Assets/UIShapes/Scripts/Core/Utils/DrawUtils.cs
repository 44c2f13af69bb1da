/*
 * Extension methods on VertexHelper that build filled ellipse sectors, elliptical rings and
 * one-sided polylines as UIVertex lists. Each list goes to the helper together with indices from
 * ShapeTopology. All three public methods clear the helper first, so a call replaces whatever
 * geometry it held. Angles are in radians, and the arc methods take separate x and y radii, so a
 * rect that is not square gives an ellipse.
 */
using System.Collections.Generic;
using System.Linq;
using Scripts.Core.Tools.Render;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UIShapes.Scripts.Core.Utils
{
    public static class DrawUtils
    {
        /// <summary>
        /// Vertex 0 is the center with uv (0.5, 0.5), followed by steps + 1 rim points so both ends
        /// of the range get a vertex. For from 0, to 2π and steps 4 the rim angles are 0, π/2, π,
        /// 3π/2 and 2π, giving six vertices whose first and last rim points coincide.
        /// </summary>
        public static void DrawArc(this VertexHelper vh, Vector2 position, Vector2 radius, float from, float to, int steps, Color color)
        {
            vh.Clear();

            var stream = new List<UIVertex>();

            var step = (to - from) / steps;
            stream.Add(Vertex(position, new Vector2(0.5f, 0.5f), color));
            for (int i = 0; i < steps + 1; i++)
            {
                var angle = from + i * step;
                var x = Mathf.Cos(angle);
                var y = Mathf.Sin(angle);
                var px = x * radius.x + position.x;
                var py = y * radius.y + position.y;
                // Maps the unit direction into the 0..1 texture square, so angle 0 gets uv (1,
                // 0.5).
                var uv = new Vector2(x, y) * 0.5f + Vector2.one * 0.5f;
                stream.Add(Vertex(new Vector2(px, py), uv, color));
            }

            vh.AddUIVertexStream(stream, ShapeTopology.TriangleFan(steps).ToList());
        }

        /// <summary>
        /// Emits an outer and an inner vertex per angle, interleaved, so even indices lie on radius
        /// and odd ones on radius minus width, 2 × (steps + 1) in all.
        /// </summary>
        public static void DrawCone(this VertexHelper vh, Vector2 position, Vector2 radius, float width, float from, float to, int steps, Color color)
        {
            vh.Clear();

            var stream = new List<UIVertex>();

            var step = (to - from) / steps;

            var minRadius = new Vector2(radius.x - width, radius.y - width);
            for (int i = 0; i < steps + 1; i++)
            {
                var angle = from + i * step;
                var x = Mathf.Cos(angle);
                var y = Mathf.Sin(angle);

                var p0 = new Vector2(x * radius.x, y * radius.y) + position;
                var uv0 = new Vector2(x, y) * 0.5f + Vector2.one * 0.5f;
                stream.Add(Vertex(p0, uv0, color));

                var p1 = new Vector2(x * minRadius.x, y * minRadius.y) + position;
                // Shrinks the inner uv to match the ring: radius (50, 50) and width 10 give (0.8,
                // 0.8), so the inner point at angle 0 gets uv (0.9, 0.5).
                var uv1 = Vector2.one - new Vector2(width / radius.x, width / radius.y);
                var uv2 = new Vector2(x * uv1.x, y * uv1.y) * 0.5f + Vector2.one * 0.5f;
                stream.Add(Vertex(p1, uv2, color));
            }

            vh.AddUIVertexStream(stream, ShapeTopology.TriangleStrip(steps * 2).ToList());
        }

        /// <summary>
        /// Each point yields itself (v = 0) and a copy moved by width along the left normal of its
        /// direction (v = 1), so the strip lies on one side of the path. For (0,0), (100,0) and
        /// width 10 the vertices are (0,0), (0,10), (100,0) and (100,10).
        /// </summary>
        public static void DrawLine(this VertexHelper vh, List<Vector2> positions, float width, Color color)
        {
            vh.Clear();

            var stream = new List<UIVertex>();

            for (int i = 0; i < positions.Count; i++)
            {
                var current = positions[i];
                // At either end prev or next falls back to the point itself, so the direction
                // comes from the single neighbouring segment.
                var prev = positions[i > 0 ? i - 1 : i];
                var next = positions[i < positions.Count - 1 ? i + 1 : i];

                var u = i % 2 == 0 ? 1 : 0;

                var uv0 = new Vector2(u, 0);
                stream.Add(Vertex(current, uv0, color));

                var dir = (next - prev).normalized;
                var offset = new Vector2(-dir.y, dir.x) * width;
                var uv1 = new Vector2(u, 1);
                stream.Add(Vertex(current + offset, uv1, color));
            }

            vh.AddUIVertexStream(stream, ShapeTopology.TriangleStrip((positions.Count - 1) * 2).ToList());
        }

        private static UIVertex Vertex(Vector2 position, Vector2 uv, Color color)
        {
            UIVertex vert = UIVertex.simpleVert;
            vert.position = position;
            vert.uv0 = uv;
            vert.color = color;
            return vert;
        }
    }
}
