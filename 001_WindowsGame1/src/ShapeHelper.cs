/*
 * Builds flat colored geometry as sequences of vertices for independent triangles, all lying in
 * the plane z = elevation with a +Z normal. Every shape reduces to Quad, which emits two triangles
 * (six vertices), except Triangle, which emits one. LineCentered offsets its endpoints and calls
 * LineRight, which calls Quad. Crosshair and Arrow build on LineCentered, and Circle builds on
 * Arc. Each method is a lazy iterator, so no vertex is computed until the caller enumerates the
 * result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    static class ShapeHelper
    {
        /// <summary>
        /// Produces a band of total thickness width straddling the segment, width/2 on each side;
        /// equal endpoints leave no direction to take a perpendicular from.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> LineCentered(Vector2 point1, Vector2 point2, Color color, float width, float elevation)
        {
            var diff = point2 - point1;
            var perp = new Vector2(diff.Y, -diff.X);
            perp.Normalize();

            // Shifting by +perp·width/2 means LineRight's -perp·width extrusion lands centered:
            // for (0,0)→(10,0) with width 4, perp is (0,-1), the base edge moves to y=-2, and the
            // quad spans y -2 to 2.
            var pt1 = point1 + perp * width / 2;
            var pt2 = point2 + perp * width / 2;


            foreach (var v in LineRight(pt1, pt2, color, width, elevation))
            {
                yield return v;
            }
        }


        /// <summary>
        /// Yields four quads, 24 vertices, leaving an empty square gap of half-size keepoutLength
        /// around center.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> Crosshair(Vector2 center, float totalLength, float keepoutLength, Color color, float width, float elevation)
        {
            //  Cross-hair is made of 4 lines arranged as a +.
            //  Lines are drawn from either of: 
            //      center + keepoutLength to center + totalLength, or
            //      center - keepoutLength to center - totalLength.

            foreach (var v in ShapeHelper.LineCentered(
                center + new Vector2(0, keepoutLength),
                center + new Vector2(0, totalLength), color, width, elevation))
                yield return v;

            foreach (var v in ShapeHelper.LineCentered(
                center - new Vector2(0, keepoutLength),
                center - new Vector2(0, totalLength), color, width, elevation))
                yield return v;


            foreach (var v in ShapeHelper.LineCentered(
                center + new Vector2(keepoutLength, 0),
                center + new Vector2(totalLength, 0), color, width, elevation))
                yield return v;


            foreach (var v in ShapeHelper.LineCentered(
                center - new Vector2(keepoutLength, 0),
                center - new Vector2(totalLength, 0), color, width, elevation))
                yield return v;
        }
        /// <summary>
        /// Like Arc, the ring grows inward, so its outer edge sits at radius and its inner edge at
        /// radius - width.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> Circle(Vector2 center, float radius, Color color, float width, float elevation)
        {
            //  Draw a circle from 0 to 360 degrees.
            foreach (var v in ShapeHelper.Arc(center, radius,
                MathHelper.ToRadians(0), MathHelper.ToRadians(360),
                color, width, elevation))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Converts the double coordinates to float and delegates to the Vector2 overload.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> LineRight(Tuple<double, double> point1, Tuple<double, double> point2, Color color, float width, float elevation)
        {
            var v1 = new Vector2((float) point1.Item1, (float)point1.Item2);
            var v2 = new Vector2((float)point2.Item1, (float)point2.Item2);

            foreach (var v in LineRight(v1, v2, color, width, elevation))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Extrudes the segment by width toward -perp, which is diff turned a quarter turn to (-dy,
        /// dx). The original segment forms one long edge of the quad.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> LineRight(Vector2 point1, Vector2 point2, Color color, float width, float elevation)
        {
            var diff = point2 - point1;
            var perp = new Vector2(diff.Y, -diff.X);
            perp.Normalize();

            // For (0,0)→(10,0) with width 2, -perp is (0,1), so the quad covers y 0 to 2.
            var pt2 = point1 - perp * width;
            var pt3 = point2 - perp * width;

            foreach (var v in ShapeHelper.Quad(point1, pt2, pt3, point2, color, elevation))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Approximates a ring sector with quads between the outer radius and radius - width.
        /// Angles are in radians, and a negative sweep runs the other way round.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> Arc(Vector2 center, double radius, double startAngle, double endAngle, Color color, float width, float elevation)
        {
            double diff = endAngle - startAngle;
            double length = diff * radius;

            // NaN inputs produce an empty sequence instead of NaN vertices.
            if (double.IsNaN(startAngle) || double.IsNaN(endAngle) || double.IsNaN(radius))
                yield break;
            if (float.IsNaN(center.X) || float.IsNaN(center.Y))
                yield break;

            //  If the running start == running end, return (nothing to draw)
            if (length == 0)
                yield break;

            // Uses about one segment per unit of arc length, with at least five. A full circle of
            // radius 10 has length ≈62.8, giving 62 segments, while radius 0.5 (length ≈3.14)
            // still gets 5. Math.Abs keeps the count positive for negative sweeps.
            var numSegments = System.Math.Max(System.Math.Abs((int) length), 5);

            var segmentSize = diff / numSegments;
            double? prevAngle = null;
            Tuple<double, double> segmentCenter = new Tuple<double, double>(0, 0);
            Tuple<double, double> segmentInnerPoint = new Tuple<double, double>(0, 0);
            var currAngle = 0d;
            // Runs numSegments + 1 times because the first pass only seeds the previous outer and
            // inner points. Exactly numSegments quads are emitted, so 5 segments give 30 vertices.
            for (var i = 0; i <= numSegments; i++)
            {
                currAngle = startAngle + i * segmentSize;
                var prevSegmentCenter = segmentCenter;
                segmentCenter = new Tuple<double, double>(
                    radius * System.Math.Cos(currAngle) + center.X,
                    radius * System.Math.Sin(currAngle) + center.Y);
                var prevSegmentInnerPoint = segmentInnerPoint;
                
                segmentInnerPoint = new Tuple<double, double>(
                    (radius - width) * System.Math.Cos(currAngle) + center.X,
                    (radius - width) * System.Math.Sin(currAngle) + center.Y);

                if (null != prevAngle)
                {
                    var point1 = new Vector2((float)segmentCenter.Item1, (float)segmentCenter.Item2);
                    var point2 = new Vector2((float)segmentInnerPoint.Item1, (float)segmentInnerPoint.Item2);
                    var point3 = new Vector2((float)prevSegmentInnerPoint.Item1, (float)prevSegmentInnerPoint.Item2);
                    var point4 = new Vector2((float)prevSegmentCenter.Item1, (float)prevSegmentCenter.Item2);

                    // The corners are passed in order around the quad's perimeter (outer current,
                    // inner current, inner previous, outer previous), which Quad requires.
                    foreach (var v in ShapeHelper.Quad(point1, point2, point3, point4, color, elevation))
                    {
                        yield return v;
                    }
                }

                prevAngle = currAngle;

            }
        }


        /// <summary>
        /// When Arrow is given no tipWidth, the tip's depth and half-spread are each this fraction
        /// of the arrow's length.
        /// </summary>
        static float arrowTipPortion = 0.2f;

        /// <summary>
        /// The four arguments must trace the quad's perimeter in order. The first and third
        /// arguments form the shared diagonal, and both triangles keep the same winding as that
        /// perimeter order.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> Quad(Vector2 rightStart, Vector2 rightEnd, Vector2 leftEnd, Vector2 leftStart, Color color, float elevation)
        {
            var pt1 = new VertexPositionNormalColor(new Vector3(leftStart.X, leftStart.Y, elevation), Vector3.UnitZ, color);
            var pt2 = new VertexPositionNormalColor(new Vector3(rightStart.X, rightStart.Y, elevation), Vector3.UnitZ, color);
            var pt3 = new VertexPositionNormalColor(new Vector3(leftEnd.X, leftEnd.Y, elevation), Vector3.UnitZ, color);
            var pt4 = new VertexPositionNormalColor(new Vector3(rightEnd.X, rightEnd.Y, elevation), Vector3.UnitZ, color);

            // Emits triangles (leftStart, rightStart, leftEnd) and (leftEnd, rightStart,
            // rightEnd).
            yield return pt1;

            yield return pt2;
            yield return pt3;

            yield return pt3;
            yield return pt2;
            yield return pt4;
        }


        /// <summary>
        /// Emits a single triangle in the argument order given.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> Triangle(Vector2 pt1, Vector2 pt2, Vector2 pt3, Color color, float elevation)
        {
            yield return new VertexPositionNormalColor(new Vector3(pt1.X, pt1.Y, elevation), Vector3.UnitZ, color);
            yield return new VertexPositionNormalColor(new Vector3(pt2.X, pt2.Y, elevation), Vector3.UnitZ, color);
            yield return new VertexPositionNormalColor(new Vector3(pt3.X, pt3.Y, elevation), Vector3.UnitZ, color);
        }

        /// <summary>
        /// Draws the shaft plus two barbs, each as a centered line of the same width.
        /// </summary>
        public static IEnumerable<VertexPositionNormalColor> Arrow(Vector2 ptFrom, Vector2 ptTo, float? tipWidth, Color color, float width, float elevation)
        {
            //  Draw the primary line for the arrow.
            foreach (var v in ShapeHelper.LineCentered(ptFrom, ptTo, color, width, elevation))
                yield return v;

            //  Draw the "back" of the tip 


            var arrowDiff = ptTo - ptFrom;

            // This is the unit direction along the arrow. The copy is
            // normalized before arrowDiff is rescaled below.
            var arrowDir = arrowDiff;
            arrowDir.Normalize();

            var crossPerp = new Vector2(arrowDiff.Y, -arrowDiff.X);
            var crossPerpUnit = crossPerp;
            crossPerpUnit.Normalize();

            // Both branches give arrowDiff and crossPerp the same length, either tipWidth or 0.2 ×
            // arrow length. Because of this the barbs always meet the shaft at 45°, which the
            // widthAdjust geometry below relies on.
            if (tipWidth != null)
            {
                crossPerp.Normalize();
                crossPerp *= tipWidth.Value;

                arrowDiff.Normalize();
                arrowDiff *= tipWidth.Value;
            }
            else
            {
                crossPerp *= arrowTipPortion;
                arrowDiff *= arrowTipPortion;
            }

            var backOfTip = ptTo - arrowDiff;

            var pt1 = backOfTip + crossPerp;
            var pt2 = backOfTip - crossPerp;

            // Since width/(2√2) times √2 equals width/2, pt3 lies exactly width/2 beyond ptTo on
            // the line from pt1 through ptTo, and pt4 does the same for pt2.
            float widthAdjust = (float)(width / 2f / System.Math.Sqrt(2d));

            var pt3 = ptTo + (arrowDir * widthAdjust) - (crossPerpUnit * widthAdjust);
            var pt4 = ptTo + (arrowDir * widthAdjust) + (crossPerpUnit * widthAdjust);


            // Each barb starts past the tip and crosses the other barb at ptTo, so the band ends
            // cover the point. For (0,0)→(10,0) with width 2, pt3 is (10.707, 0.707) and pt1 is
            // (8, -2).
            foreach (var v in ShapeHelper.LineCentered(pt3, pt1, color, width, elevation))
                yield return v;

            foreach (var v in ShapeHelper.LineCentered(pt4, pt2, color, width, elevation))
                yield return v;
        }
    }
}
