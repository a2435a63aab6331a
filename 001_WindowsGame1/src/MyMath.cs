using Microsoft.Xna.Framework;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;

namespace WindowsGame1
{
    public class MyMath
    {
        /// <summary>
        /// This code relies on platform-dependent behavior, and will only work 
        /// on x86 systems, or anywhere that storing the upper 32 bits of a 
        /// float in the first 32 bits of the int will work
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct FloatIntUnion
        {
            [FieldOffset(0)]
            public float f;

            [FieldOffset(0)]
            public int tmp;
        }

        public static double Pow4(double a)
        {
            return a * a * a * a;
        }
        public static double Pow2(double a)
        {
            return a * a;
        }

        /// <summary>
        /// The square root function for floats
        /// Approximates the root by halving the exponent bits of the float
        /// </summary>
        /// <param name="z"></param>
        /// <returns>Square Root of z</returns>
        public static float Sqrt(float z)
        {
            // handle zero
            if (z == 0) return 0;

            FloatIntUnion u;
            // tmp is assigned first so the struct is definitely assigned before f is written.
            u.tmp = 0;

            // get bits for floating value
            u.f = z;

            // shift exponent bits to lowest bits of integer
            u.tmp -= 1 << 23;

            // compute sqrt by halving the exponent
            u.tmp >>= 1;

            // restore exponent bits and mask of sign bit
            u.tmp += 1 << 29;

            return u.f;
        }

        
        
        /// <summary>
        /// This method will find the intersection (closest to point 1's position)
        /// </summary>
        /// <param name="pt1">First point to define the first line</param>
        /// <param name="tan1">The tangent from the first point, to define the first line</param>
        /// <param name="pt2">First point to define the second line</param>
        /// <param name="tan2">The tangent from the second point, to define the second line</param>
        /// <returns>The point of intersection, or Nullable if not within reasonable bounds</returns>
        public static Vector2? GetIntersectionOfLines(Vector2 pt1, Vector2 tan1, Vector2 pt2, Vector2 tan2)
        {
            // Each tangent is scaled by 25 only to get a second point on each line. The lines stay
            // infinite, so the scale does not change the result, but a zero tangent gives two
            // identical points and a zero determinant.
            var i = GetIntersectionOfPoints(pt1, pt1 + tan1 * 25, pt2, pt2 + tan2 * 25);
            if (i != null)
            {
                return i;
            }
            return null;
        }

        /// <summary>
        /// This method finds the intersection of two lines to an infinite degree
        /// </summary>
        public static Vector2? GetIntersectionOfPoints(Vector2 line1_pt1, Vector2 line1_pt2, Vector2 line2_pt1, Vector2 line2_pt2)
        {
            // Each line is written as A*x + B*y = C. For example, (0,0) to (1,1) gives A=1, B=-1,
            // C=0.
            var A1 = line1_pt2.Y - line1_pt1.Y;
            var B1 = line1_pt1.X - line1_pt2.X;
            var C1 = A1 * line1_pt1.X + B1 * line1_pt1.Y;
             
            var A2 = line2_pt2.Y - line2_pt1.Y;
            var B2 = line2_pt1.X - line2_pt2.X;
            var C2 = A2 * line2_pt1.X + B2 * line2_pt1.Y;
             
            var det = A1 * B2 - A2 * B1;
             
            // A zero determinant means the lines are parallel or coincident, so there is no single
            // point to return.
            if (det == 0)
            {
                return null;
            }
            else 
            { 
                var x = (B2 * C1 - B1 * C2) / det;
                var y = (A1 * C2 - A2 * C1) / det;
                 
                // can't correctly handle infinity in this code -- so don't allow really big #'s
                if (x > 1000000 || y > 1000000)
                    return null;
                if (x < -1000000 || y < -1000000)
                    return null;

                return new Vector2(x, y);
            }
        }

        /// <summary>
        /// Checks whether a point lies inside (or on the edge of) a polygon
        /// </summary>
        public static bool IsInPolygon(List<Vector2> poly, Vector2 p)
        {
            return IsInPolygon(poly.ToArray(), p);
        }

        /// <summary>
        /// Ray-crossing test: each edge crossed to the left of the point flips the result. Vertices
        /// and some horizontal edges count as inside. An empty array throws at Last().
        /// </summary>
        public static bool IsInPolygon(Vector2[] polygon, Vector2 point)
        {
            bool isInside = false;
            // j starts at the last vertex, so the first pass checks the closing edge from the last
            // vertex to the first.
            var j = polygon.Last();
            foreach (var i in polygon)
            {
                if (i.X == point.X && i.Y == point.Y)
                    return true;

                // Counts the point as on a horizontal edge only when j.X <= point.X <= i.X, so a
                // horizontal edge that runs right to left is not caught here.
                if (i.Y == j.Y && point.Y == j.Y && (j.X <= point.X && point.X <= i.X))
                {
                    return true;
                }
                // Each edge spans the point's Y as one strictly-below end and one at-or-above end.
                // This avoids double counting at shared vertices, and j.Y never equals i.Y here,
                // so the division cannot be by zero.
                if ((((i.Y < point.Y) && (j.Y >= point.Y))
                    || ((j.Y < point.Y) && (i.Y >= point.Y))))
                {
                    if (i.X + (point.Y - i.Y) / (j.Y - i.Y) * (j.X - i.X) <= point.X)
                    {
                        isInside = !isInside;
                    }
                }
                j = i;
            }
            return isInside;
        }
        
        /// <summary>
        /// This function finds the intersections of two circles
        /// </summary>
        /// <param name="center0">Center of the first circle</param>
        /// <param name="radius0">Radius of the first circle</param>
        /// <param name="center1">Center of the second circle</param>
        /// <param name="radius1">Radius of the second circle</param>
        /// <returns>A list of intersections.  If there two circles are the same, then it will return an empty list!</returns>
        public static List<Vector2> FindCircleCircleIntersections(Vector2 center0, double radius0, Vector2 center1, double radius1)
        {
            double cx0 = center0.X;
            double cy0 = center0.Y;
            double cx1 = center1.X;
            double cy1 = center1.Y;
            double dx = cx0 - cx1;
            double dy = cy0 - cy1;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            if (dist > radius0 + radius1)
            {
                // no solution. circles do not intersect.
                return new List<Vector2>();
            }
            if (dist < Math.Abs(radius0 - radius1))
            {
                // no solution. one circle is contained in the other
                return new List<Vector2>();
            }
            // Centers that coincide with equal radii would divide by a zero distance below.
            // Coincident centers with different radii are already rejected by the containment
            // check.
            if ((dist == 0) && (radius0 == radius1))
            {
                // circles coincide
                return new List<Vector2>();
            }

            /* 'point 2' is the point where the line through the circle
             * intersection points crosses the line between the circle
             * centers.  
             */

            /* Determine the distance from point 0 to point 2. */
            double a = ((radius0 * radius0) - (radius1 * radius1) + (dist * dist)) / (2.0 * dist);

            /* Determine the coordinates of point 2. */
            double px = cx0 + (a * (cx1 - cx0)) / dist;
            double py = cy0 + (a * (cy1 - cy0)) / dist;

            /* Determine the distance from point 2 to either of the
             * intersection points.
             */
            double h = Math.Sqrt((radius0 * radius0) - (a * a));

            /* Now determine the offsets of the intersection points from
             * point 2.
             */
            double rx = -dy * (h / dist);
            double ry = dx * (h / dist);

            /* Determine the absolute intersection points. */
            double xi = px + rx;
            double yi = py + ry;

            Vector2 sol1 = new Vector2((float)xi, (float)yi);

            double xi_prime = px - rx;
            double yi_prime = py - ry;

            Vector2 sol2 = new Vector2((float)xi_prime, (float)yi_prime);

            List<Vector2> intersections = new List<Vector2>();
            // Only exact external tangency returns one point. Internal tangency, where dist equals
            // |r0 - r1|, gives h=0 and the same point twice.
            if (dist == radius0 + radius1)
            {
                intersections.Add(sol1);
                return intersections;
            }
            intersections.Add(sol1);
            intersections.Add(sol2);
            return intersections;
        }

        /// <summary>
        /// Find intersections between a line defined by two points and a circle (center and radius)
        /// </summary>
        /// <param name="center">Center point of a circle</param>
        /// <param name="radius">Radius of the circle</param>
        /// <param name="point1">One point defining the line</param>
        /// <param name="point2">Another point defining the line</param>
        /// <returns>A list from 0 to 2 intersections, if there are no intersections, it returns an empty list</returns>
        public static List<Vector2> FindLineSegCircleIntersections(Vector2 center, float radius, Vector2 point1, Vector2 point2)
        {
            List<Vector2> toReturn = new List<Vector2>();

            // Keeps only points within 0.25 of the segment, so points just beyond the ends still
            // count.
            foreach (var i in FindLineCircleIntersections(center, radius, point1, point2))
            {
                var vertex = new double[] { point1.X, point1.Y };
                var vertex1 = new double[] { point2.X, point2.Y };
                var x = new double[] { i.X, i.Y };
                var distance = LineToPointDistance2D(vertex, vertex1, x, true);
                if (distance < 0.25)
                {
                    toReturn.Add(i);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Dot product of the vectors AB and BC
        /// </summary>
        private static double DotProduct(double[] pointA, double[] pointB, double[] pointC)
        {
            double[] ab = new double[2];
            double[] bc = new double[2];

            ab[0] = pointB[0] - pointA[0];
            ab[1] = pointB[1] - pointA[1];

            bc[0] = pointC[0] - pointB[0];
            bc[1] = pointC[1] - pointB[1];

            double dot = (ab[0] * bc[0] + ab[1] * bc[1]);
            return dot;
        }

        /// <summary>
        /// Cross product of the vectors AB and AC
        /// </summary>
        private static double CrossProduct(double[] pointA, double[] pointB, double[] pointC)
        {
            double[] ab = new double[2];
            double[] ac = new double[2];

            ab[0] = pointB[0] - pointA[0];
            ab[1] = pointB[1] - pointA[1];

            ac[0] = pointC[0] - pointA[0];
            ac[1] = pointC[1] - pointA[1];

            double cross = (ab[0] * ac[1] - ab[1] * ac[0]);
            return cross;
        }

        /// <summary>
        /// Euclidean distance between two points
        /// </summary>
        private static double Distance(double[] pointA, double[] pointB)
        {
            double dx = pointA[0] - pointB[0];
            double dy = pointA[1] - pointB[1];

            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Distance from point C to the line (or segment) through A and B
        /// </summary>
        private static double LineToPointDistance2D(double[] pointA, double[] pointB, double[] pointC, bool isSegment)
        {
            // Dividing the cross product by |AB| gives the signed distance from C to the line. If
            // A equals B this divides by zero.
            double dist = CrossProduct(pointA, pointB, pointC) / Distance(pointA, pointB);
            if (isSegment)
            {
                double dot1 = DotProduct(pointA, pointB, pointC);
                // A positive AB·BC means C lies beyond B, so the nearest point of the segment is
                // B. The check at A works the same way.
                if (dot1 > 0)
                    return Distance(pointB, pointC);

                double dot2 = DotProduct(pointB, pointA, pointC);
                if (dot2 > 0)
                    return Distance(pointA, pointC);
            }
            return Math.Abs(dist);
        }

        /// <summary>
        /// Finds the intersections of the infinite line through two points with a circle
        /// </summary>
        public static List<Vector2> FindLineCircleIntersections(Vector2 center, float radius, Vector2 point1, Vector2 point2)
        {
            float dx, dy, A, B, C, det, t;

            float cx = center.X;
            float cy = center.Y;

            dx = point2.X - point1.X;
            dy = point2.Y - point1.Y;

            // Solves |p1 + t*(p2 - p1) - center|² = r² as A t² + B t + C = 0, where t=0 at point1
            // and t=1 at point2, with t unbounded.
            A = dx * dx + dy * dy;
            B = 2 * (dx * (point1.X - cx) + dy * (point1.Y - cy));
            C = (point1.X - cx) * (point1.X - cx) + (point1.Y - cy) * (point1.Y - cy) - radius * radius;

            det = B * B - 4 * A * C;
            // A near zero means the two points nearly coincide and define no line.
            if ((A <= 0.0000001) || (det < 0))
            {
                // No real solutions.
                return new List<Vector2>();
            }
            else if (det == 0)
            {
                // One solution.
                t = -B / (2 * A);
                var sol1 = new Vector2((float)(point1.X + t * dx), (float)(point1.Y + t * dy));
                return new List<Vector2>() { sol1 };
            }
            else
            {
                // Two solutions.
                t = (float)((-B + Math.Sqrt(det)) / (2 * A));
                var p1 = new Vector2((float)(point1.X + t * dx), (float)(point1.Y + t * dy));
                t = (float)((-B - Math.Sqrt(det)) / (2 * A));
                var p2 = new Vector2((float)(point1.X + t * dx), (float)(point1.Y + t * dy));
                return new List<Vector2>() { p1, p2 };
            }
        }

        /// <summary>
        /// Expects a bounding sphere and ray, returns intersection or not
        /// </summary>
        internal static bool IsInSphere(BoundingSphere sphere, Ray ray)
        {
            Vector3 p = ray.Position - sphere.Center;

            // a is |D|², the quadratic's A term, so the direction does not need to be
            // normalized.
            float a = Vector3.Dot(ray.Direction, ray.Direction);
            float b = 2 * Vector3.Dot(p, ray.Direction);
            float c = Vector3.Dot(p, p) - sphere.Radius * sphere.Radius;
            float b24ac = b * b - 4 * a * c;

            // From outside the sphere (c > 0) both roots share the sign of -b, so a ray pointing
            // away from it (b >= 0) meets it only behind its origin.
            return b24ac >= 0 && (c <= 0 || b < 0);
        }

        /// <summary>
        /// Numeric integration for 1 dimensional functions
        ///
        /// Takes a function (Func&lt;double, double&gt;)
        /// and integrates it by summing trapezoid slices.
        /// </summary>
        /// <param name="func">A function that takes a double and returns a double AKA a 2d curve</param>
        /// <param name="from">The x point to start the integration at (where to set left bounds of integration)</param>
        /// <param name="to">The x point to end the integration at (where to set the right bounds of integration)</param>
        /// <param name="targetSliceWidth">Some value, preferably small, to set the integration accuracy too</param>
        /// <returns>The area under the curve or function in question</returns>
        public static double Integrate(Func<double, double> func, double from, double to, double targetSliceWidth)
        {
            // The slice count is rounded to nearest. For example, a span of 1 with a width of 0.3
            // gives 3 slices of 0.333. A width over twice the span gives 0 slices, and 0/0 then
            // gives NaN for sliceWidth, but the loop never runs and the result is 0.
            var numSlices = (int)Math.Abs((to - from) / targetSliceWidth + 0.5);
            // When to < from, sliceWidth is negative, so the area comes out negated.
            var sliceWidth = (to - from) / numSlices;
            double area = 0;
            for (int i = 0; i < numSlices; i++)
            {
                double x1 = from + i * sliceWidth;
                double x2 = from + (i + 1) * sliceWidth;

                var val1 = func(x1);
                var val2 = func(x2);

                double y1 = Math.Min(val1, val2);
                double y2 = Math.Max(val1, val2);

                // The rectangle under the lower value plus the triangle up to the higher value
                // equals the trapezoid (val1 + val2)/2 * width.
                var rectangleArea = y1 * sliceWidth;
                var triangleArea = 0.5 * sliceWidth * (y2 - y1);

                double sliceArea = rectangleArea + triangleArea;
                area += sliceArea;
            }
            return area;
        }
    }
}
