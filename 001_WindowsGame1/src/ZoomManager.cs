/*
 * Computes an axis-aligned bounding box from sample points of a whole city, a single selected
 * item, or a list of timeline spans. Each ZoomFitBounds overload creates a ZoomBounds and feeds
 * points through the helpers, which end in checkCoordHelper widening the box point by point. Types
 * that the Editable overload does not recognise, and inputs with no points, return the untouched
 * initial bounds, with each minimum above its maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    class ZoomManager
    {
        public static ZoomBounds ZoomFitBounds(City city)
        {
            // City intersections add no points of their own; only road segments and portals are
            // sampled.
            ZoomBounds res = new ZoomBounds();
            foreach (Road road in city.Roads)
            {
                foreach (RoadSeg roadSeg in road.Segments)
                {
                    checkRoadSegHelper(roadSeg, res);
                }
            }
            foreach(Portal portal in city.Portals)
            {
                checkPortalHelper(portal, res);
            }
            return res;
        }

        internal static ZoomBounds ZoomFitBounds(Editable treeItem)
        {
            ZoomBounds res = new ZoomBounds();
            if (treeItem is RoadSeg)
            {
                checkRoadSegHelper(treeItem as RoadSeg, res);
            }
            else if (treeItem is Intersection)
            {
                // An intersection is bounded by both road segments of every crossing pair in each
                // of its crossings.
                foreach(CrossingInfo ci in (treeItem as Intersection).Crossings)
                {
                    foreach(SegPair sp in ci.CrossingPairs)
                    {
                        checkRoadSegHelper(sp.Item1, res);
                        checkRoadSegHelper(sp.Item2, res);
                    }
                }
            }
            else if (treeItem is CrossingInfo)
            {
                foreach (SegPair sp in (treeItem as CrossingInfo).CrossingPairs)
                {
                    checkRoadSegHelper(sp.Item1, res);
                    checkRoadSegHelper(sp.Item2, res);
                }
            }
            else if (treeItem is Portal)
            {
                checkPortalHelper(treeItem as Portal, res);
            }
            else if (treeItem is FrameTimelineSpan)
            {
                checkSpanHelper(treeItem as FrameTimelineSpan, res);
            }
            return res;
        }

        private static void checkSpanHelper(FrameTimelineSpan span, ZoomBounds bounds)
        {
            foreach (Vector2 c in span.GetCorners())
            {
                checkCoordHelper(c, bounds);
            }
        }

        private static void checkRoadSegHelper(RoadSeg seg, ZoomBounds bounds)
        {
            checkCoordHelper(seg.Coord1, bounds);
            checkCoordHelper(seg.Coord2, bounds);
            // Endpoints alone can miss a curved segment's bulge, so points at a quarter, a half
            // and three quarters of Length are added. For Length 100 these are at 25, 50 and 75.
            checkCoordHelper(seg.BasicLocation(seg.Length * 0.25), bounds);
            checkCoordHelper(seg.BasicLocation(seg.Length * 0.5), bounds);
            checkCoordHelper(seg.BasicLocation(seg.Length * 0.75), bounds);
            //also check a point on the lane breadth
            if (seg.LaneSegments.Count > 0)
            {
                // The lane with the highest Index is sampled along its CurveCompensatedLength, so
                // the box also covers that lane's path and not only the segment's own points.
                LaneSeg lane = seg.LaneSegments.OrderByDescending(ls => ls.Index).First();
                checkCoordHelper(lane.GetLocation(0), bounds);
                checkCoordHelper(lane.GetLocation(lane.CurveCompensatedLength * 0.25), bounds);
                checkCoordHelper(lane.GetLocation(lane.CurveCompensatedLength * 0.5), bounds);
                checkCoordHelper(lane.GetLocation(lane.CurveCompensatedLength * 0.75), bounds);
                checkCoordHelper(lane.GetLocation(lane.CurveCompensatedLength), bounds);
            }
        }

        private static void checkPortalHelper(Portal p, ZoomBounds bounds)
        {
            // These are the four corners of a square of half-width Radius around Center. Center
            // (10, 10) with Radius 5 gives X and Y spanning 5 to 15.
            checkCoordHelper(p.Center + new Vector2(p.Radius, p.Radius), bounds);
            checkCoordHelper(p.Center + new Vector2(p.Radius, -p.Radius), bounds);
            checkCoordHelper(p.Center + new Vector2(-p.Radius, p.Radius), bounds);
            checkCoordHelper(p.Center + new Vector2(-p.Radius, -p.Radius), bounds);
        }

        internal static ZoomBounds ZoomFitBounds(List<TimelineSpan> spans)
        {
            ZoomBounds res = new ZoomBounds();
            foreach(TimelineSpan span in spans)
            {
                foreach(Vector2 c in span.GetCorners())
                {
                    checkCoordHelper(c, res);
                }
            }
            return res;
        }

        private static void checkCoordHelper(Vector2 coord, ZoomBounds bounds)
        {
            // The tests are independent ifs, not else-ifs, because against the initial bounds the
            // first point must set both MinX and MaxX, and both Y limits, at once.
            if (coord.X < bounds.MinX)
            {
                bounds.MinX = coord.X;
            }
            if (coord.X > bounds.MaxX)
            {
                bounds.MaxX = coord.X;
            }
            if (coord.Y < bounds.MinY)
            {
                bounds.MinY = coord.Y;
            }
            if (coord.Y > bounds.MaxY)
            {
                bounds.MaxY = coord.Y;
            }
        }

        public class ZoomBounds
        {
            public float MinX;
            public float MaxX;
            public float MinY;
            public float MaxY;

            public ZoomBounds()
            {
                // The bounds start inverted, with float.MaxValue minimums and float.MinValue (most
                // negative) maximums. Any first point then replaces all four limits, and MinX >
                // MaxX shows that no point was seen.
                this.MinX = float.MaxValue;
                this.MinY = float.MaxValue;
                this.MaxX = float.MinValue;
                this.MaxY = float.MinValue;
            }
        }
    }
}
