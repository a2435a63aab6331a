/*
 * Models one road junction as a set of crossings, each joining the end of a source road to the
 * start of a destination road through generated pairs of connecting segments. AssociateRoads
 * builds or rebuilds a crossing's pairs from its mapping results. The Regenerate, Recalculate and
 * Notify methods route changes to adjacent roads through AssociateRoads or Recalc. Recalc flags a
 * redraw, refreshes the UI tree node and zeroes the cached bounding sphere so mySphere rebuilds it
 * lazily. Drawing code angle-sorts the adjacent road ends around a centroid to fan pavement
 * triangles. Static conflict helpers find where lanes of other crossings cut across a vehicle's
 * path, which FirstBlockage and IsMerge use for yielding and merging.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using MyUI = WindowsGame1.MyUI;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class Intersection : Editable, IVehicleRouter, IRoadEndpoint, IShowInTree
    {

        /// <summary>
        /// Every crossing through this junction. AssociateRoads removes a crossing and adds it
        /// back, so a rebuilt crossing moves to the end of this list, and the tree node order
        /// changes with it.
        /// </summary>
        public CrossingInfoList Crossings { get; set; }

        /// <summary>
        /// Leaves Crossings unassigned, so it must be set through its setter before any member that
        /// iterates it is used.
        /// </summary>
        public Intersection()
        {

        }

        public Intersection(City c) : base(c)
        {
            // With a null city the ID is assigned null. Otherwise the city's per-type counter
            // supplies it.
            ID = c?.GetNextID(typeof(Intersection));
            Crossings = new CrossingInfoList(this);
        }


        /// <summary>
        /// Lazily flattens every pair of every crossing into a sequence of two segments per pair,
        /// Item1 before Item2, in Crossings order.
        /// </summary>
        public IEnumerable<RoadSeg> SegmentsToDraw
        {
            get
            {
                foreach (CrossingInfo cr in Crossings)
                {
                    foreach (SegPair sp in cr.CrossingPairs)
                    {
                        yield return sp.Item1;
                        yield return sp.Item2;
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", "Intersection", ID);
        }

        /// <summary>
        /// Backing field. The setter keeps it and the controller's Intersection link consistent
        /// with each other.
        /// </summary>
        TrafficController _controller;
        public TrafficController Controller
        {
            get
            {
                return _controller;
            }

            set
            {
                // Unsubscribes from the outgoing controller first, so a replaced controller's
                // stage changes no longer rebuild this node. Re-assigning the same controller
                // unsubscribes and then resubscribes it, which leaves exactly one handler.
                if (_controller != null)
                {
                    _controller.StagesChanged -= setNodeAttributes;
                }
                if(value == null)
                {
                    _controller = null;
                }
                else if (value.Intersection == null)
                {
                    value.Intersection = this;
                    _controller = value;
                }
                else if(value.Intersection == this)
                {
                    _controller = value;
                }
                else
                {
                    throw new Exception("Controller is already linked to a different intersection.");
                }

                if (value != null)
                {
                    value.StagesChanged += setNodeAttributes;
                }

                // Refreshes the tree node text, which names the controller type.
                setNodeAttributes();
            }
        }


        /// <summary>
        /// Preconditions: a mapping method and non-null Src and Dest, otherwise a plain Exception
        /// is thrown. Each MapPartition produces one SegPair, and the crossing is then re-added to
        /// Crossings.
        /// </summary>
        public void AssociateRoads(CrossingInfo crossingInfo, Priority? forcePriority = null)
        {
            if(crossingInfo.MappingMethod == null)
            {
                throw new Exception("no mapping method");
            }

            if(crossingInfo.Src == null || crossingInfo.Dest == null)
            {
                throw new Exception("Source or destination road cannot be null.");
            }

            if (Crossings.Contains(crossingInfo))
            {
                Crossings.Remove(crossingInfo);
            }

            // Keeps the existing pair objects so their RoadSegs are reused in order: the first old
            // pair goes to the first partition, and so on. When there are more partitions than old
            // pairs, new segments are created. When there are fewer, the leftover old pairs are
            // dropped.
            List<SegPair> reusableSegPairs = new List<SegPair>();
            foreach (SegPair sp in crossingInfo.CrossingPairs)
            {
                reusableSegPairs.Add(sp);
            }
            crossingInfo.CrossingPairs.Clear();

            // RunMap fills MapResults. A null result is treated as zero partitions below, which
            // leaves the crossing with no pairs.
            crossingInfo.RunMap();

            Vector2 src = crossingInfo.Src.Coord2;
            Vector2 dest = crossingInfo.Dest.Coord1;

            // Every pair in this crossing shares the source road's end tangent and the destination
            // road's start tangent. Only the endpoints differ per partition.
            Vector2 tangent1 = crossingInfo.Src.TanEnd;
            Vector2 tangent2 = crossingInfo.Dest.TanStart;

            foreach (MapPartition p in crossingInfo.MapResults ?? new MapPartition[0])
            {
                RoadAttributes ra = new RoadAttributes();
                ra.LaneWidth = crossingInfo.Src.Attributes.LaneWidth;
                // NumWithinIntersection is the number of source lanes in the partition. The
                // indexing below requires each partition's From and To to hold at least one lane.
                ra.NumWithinIntersection = p.From.Count;

                // The endpoints reach a quarter of the tangent back into each road. For example,
                // with TanEnd = (8,0), coord1 lies 2 units behind the first lane's end corner.
                Vector2 coord1 = p.From[0].EndCorner() - p.From[0].RoadSeg.TanEnd * .25f;
                Vector2 coord2 = p.To[0].StartCorner() + p.To[0].RoadSeg.TanStart * .25f;

                var customGeometries = RoadSeg.GetPairGeometry(coord1, coord2, tangent1, tangent2);

                SegPair p1;
                if (reusableSegPairs.Count == 0)
                {
                    RoadSeg seg_0 = new RoadSeg(City, new CircularArc(), new RoadAttributes());
                    RoadSeg seg_1 = new RoadSeg(City, new CircularArc(), new RoadAttributes());
                    p1 = new SegPair(seg_0, seg_1);
                }
                else
                {
                    p1 = reusableSegPairs[0];
                    reusableSegPairs.RemoveAt(0);
                }
                // Geometry must be assigned before UpdateAttributesAndRecalcGeom, so the
                // recalculation works on the new curve rather than the old one.
                p1.Item1.EditingGeom = customGeometries.Item1;
                p1.Item2.EditingGeom = customGeometries.Item2;
                p1.Item1.UpdateAttributesAndRecalcGeom(ra);
                p1.Item2.UpdateAttributesAndRecalcGeom(ra);
                // The shoulder tapers across the pair by weighting 2:1 toward the nearer road.
                // With a from-shoulder of 3 and a to-shoulder of 6, Item1 gets (6+6)/3 = 4 and
                // Item2 gets (3+12)/3 = 5.
                p1.Item1.Attributes.ShoulderWidthOuter = (p.From[0].RoadSeg.Attributes.ShoulderWidthOuter * 2 + p.To[0].RoadSeg.Attributes.ShoulderWidthOuter) / 3;
                p1.Item2.Attributes.ShoulderWidthOuter = (p.From[0].RoadSeg.Attributes.ShoulderWidthOuter + p.To[0].RoadSeg.Attributes.ShoulderWidthOuter * 2) / 3;

                crossingInfo.CrossingPairs.Add(p1);

                // A forced priority overrides the partition's own: Yield maps to Blue, RightOfWay
                // to Green, Blocked to Red. Without forcing, only Yield partitions are set, to
                // Blue. Other pairs keep whatever phase they already had, a reused pair its old
                // phase and a new segment its default.
                if (forcePriority != null)
                {
                    if (forcePriority.Value == Priority.Yield)
                    {
                        p1.Item1.Phase = SignalPhase.Blue;
                        p1.Item2.Phase = SignalPhase.Blue;
                    }
                    else if (forcePriority.Value == Priority.RightOfWay)
                    {
                        p1.Item1.Phase = SignalPhase.Green;
                        p1.Item2.Phase = SignalPhase.Green;
                    }
                    else if (forcePriority.Value == Priority.Blocked)
                    {
                        p1.Item1.Phase = SignalPhase.Red;
                        p1.Item2.Phase = SignalPhase.Red;
                    }
                }

                else if (p.Priority == Priority.Yield)
                {
                    p1.Item1.Phase = SignalPhase.Blue;
                    p1.Item2.Phase = SignalPhase.Blue;
                }

                // These back references let lane queries find their crossing.
                // GetConflictingLaneSegs reads RoadSeg.Crossing.Src, and GetConflictingCrossings
                // maps lanes back to crossings through RoadSeg.Crossing.
                p1.Item1.IsMain = p.IsMain;
                p1.Item2.IsMain = p.IsMain;

                p1.Item1.Crossing = crossingInfo;
                p1.Item2.Crossing = crossingInfo;

                p1.Item1.Partition = p;
                p1.Item2.Partition = p;
            }

            Crossings.Add(crossingInfo);

            Recalc();
        }

        internal void DrawSignalPhases(VertexManager userVertices)
        {
            foreach (RoadSeg seg in SegmentsToDraw)
            {
                seg.DrawSignalPhases(userVertices);
            }
        }


        public void RegenerateCrossingsFromThisToSeg(RoadSeg adjacent)
        {
            // ToList snapshots the matches, because AssociateRoads removes and re-adds each
            // crossing, which would disturb a live enumeration of Crossings.
            foreach(var cr in Crossings.Where(cr => cr.Dest == adjacent).ToList())
            {
                AssociateRoads(cr);
            }
            Recalc();
        }

        public void RegenerateCrossingsFromSegToThis(RoadSeg adjacent)
        {
            // Same snapshot reason as above. This rebuilds the crossings fed by the adjacent road
            // rather than those leading into it.
            foreach (var cr in Crossings.Where(cr => cr.Src == adjacent).ToList())
            {
                AssociateRoads(cr);
            }
            Recalc();
        }

        public void NotifyOfDeletion(RoadSeg adjacent, ref Action undo)
        {
            // Drops every crossing that touches the deleted road, whether as source or
            // destination.
            List<CrossingInfo> crossingsToDelete = Crossings.Where(cr => cr.Src == adjacent || cr.Dest == adjacent).ToList();

            foreach(CrossingInfo cr in crossingsToDelete)
            {
                Crossings.Remove(cr);
            }

            // Overwrites the caller's undo action. Undo re-adds the same CrossingInfo objects with
            // their pairs intact, appends them at the end of Crossings, and does not call Recalc.
            undo = () =>
            {
                foreach(CrossingInfo cr in crossingsToDelete)
                {
                    Crossings.Add(cr);
                }
            };

            Recalc();
        }


        /// <summary>
        /// Refreshes pair geometry through RoadSeg.UpdateCrossingPairs for each crossing touching
        /// the road. Unlike AssociateRoads, it neither reruns the map nor reorders Crossings.
        /// </summary>
        public void RecalculateCrossingSegs(RoadSeg adjacent)
        {
            foreach (CrossingInfo cr in Crossings)
            {
                bool isSource = adjacent == cr.Src;
                bool isDest = adjacent == cr.Dest;

                if (isSource || isDest)
                {
                    RoadAttributes ra = new RoadAttributes();
                    ra.LaneWidth = cr.Src.Attributes.LaneWidth;

                    RoadSeg.UpdateCrossingPairs(cr);
                }
            }

            Recalc();
        }

        internal void Recalc()
        {
            NeedsRedraw = true;
            setNodeAttributes();
            // A zero radius marks the cached sphere stale. mySphere rebuilds it from GetCenter on
            // its next read.
            _sphere.Radius = 0;
        }

        /// <summary>
        /// Averages four points per crossing: the source road's end, that end offset by
        /// PavementRightEdge along its normal, the destination's start, and its offset start. A
        /// road shared by several crossings is counted once per crossing, which pulls the center
        /// toward it. Returns null when there are no crossings.
        /// </summary>
        public Vector2? GetCenter()
        {
            if (Crossings.Count == 0)
            {
                return null;
            }
            List<Vector2 > pts = new List<Vector2>();
            foreach(CrossingInfo cr in Crossings)
            {
                pts.Add(cr.Src.Coord2);
                pts.Add(cr.Src.Coord2 + cr.Src.Attributes.PavementRightEdge * cr.Src.Normal(cr.Src.Length));
                pts.Add(cr.Dest.Coord1);
                pts.Add(cr.Dest.Coord1 + cr.Dest.Attributes.PavementRightEdge * cr.Dest.Normal(0));
            }
            float x = pts.Average(f => f.X);
            float y = pts.Average(f => f.Y);

            return new Vector2(x, y);
        }

        /// <summary>
        /// Gives the signed step from seg1 to seg2 in the angle-sorted list, plus the same step
        /// shifted by one full turn. For example, with 5 entries, seg1 at index 3 and seg2 at index
        /// 1, the result is (-2, 3). Null input returns (MinValue, MinValue). An empty Crossings
        /// throws from Average inside getOrderedAdjacentCoords.
        /// </summary>
        public Tuple<int, int> DistanceInRotationalOrder(RoadSeg seg1, RoadSeg seg2)
        {
            if(seg1 == null || seg2 == null)
            {
                return new Tuple<int, int>(int.MinValue, int.MinValue);
            }
            var adjacents = getOrderedAdjacentCoords();
            var coords = adjacents.Item2;
            int index1 = int.MinValue;
            int index2 = int.MinValue;
            for(int i = 0; i < coords.Count; i++)
            {
                if(coords[i].Seg == seg1)
                {
                    index1 = i;
                }
                if(coords[i].Seg == seg2)
                {
                    index2 = i;
                }
                // Stops once both indexes are found. A road present both as an end and as a start
                // keeps whichever of its entries was reached first if the other segment was
                // already found.
                if(index1 > int.MinValue && index2 > int.MinValue)
                {
                    break;
                }
            }
            int a1 = index2 - index1;
            int a2 = a1 + coords.Count;
            return new Tuple<int, int>(a1, a2);
        }

        /// <summary>
        /// Builds one entry per distinct road end: the source ends with IsEnd true and the
        /// destination starts with IsEnd false. Each entry sits midway across the pavement. The
        /// entries are ordered by Atan2 angle about their own centroid, ascending from just above
        /// -π, and that centroid is returned with them.
        /// </summary>
        private Tuple<Vector2, List<AdjacentCoordInfo>> getOrderedAdjacentCoords()
        {
            List<AdjacentCoordInfo> adjacentCoords = new List<AdjacentCoordInfo>();
            foreach(CrossingInfo cr in Crossings)
            {
                // The Count check deduplicates, so a road feeding several crossings contributes
                // one end entry. IsEnd keeps the same road's start entry separate.
                if (adjacentCoords.Count(i => i.IsEnd && i.Seg == cr.Src) == 0)
                {
                    var innerCorner = cr.Src.Coord2;
                    var outerCorner = cr.Src.Coord2 + cr.Src.Attributes.PavementRightEdge * cr.Src.Normal(cr.Src.Length);
                    var adjacentCoord = (innerCorner + outerCorner) / 2;
                    adjacentCoords.Add(new AdjacentCoordInfo() { AdjacentCoord = adjacentCoord, Seg = cr.Src, IsEnd = true, InnerCorner = innerCorner, OuterCorner = outerCorner });
                }
                if (adjacentCoords.Count(i => !i.IsEnd && i.Seg == cr.Dest) == 0)
                {
                    var innerCorner = cr.Dest.Coord1;
                    var outerCorner = cr.Dest.Coord1 + cr.Dest.Attributes.PavementRightEdge * cr.Dest.Normal(0);
                    var adjacentCoord = (innerCorner + outerCorner) / 2;
                    adjacentCoords.Add(new AdjacentCoordInfo() { AdjacentCoord = adjacentCoord, Seg = cr.Dest, IsEnd = false, InnerCorner = innerCorner, OuterCorner = outerCorner });
                }
            }
            
            // Enumerable.Average throws on an empty sequence, so callers must have at least one
            // crossing.
            float x = adjacentCoords.Average(i => i.AdjacentCoord.X);
            float y = adjacentCoords.Average(i => i.AdjacentCoord.Y);
            var center = new Vector2(x, y);

            var angleSortedCoords = adjacentCoords.OrderBy(i => getAngle(i.AdjacentCoord, center)).ToList();

            return new Tuple<Vector2, List<AdjacentCoordInfo>>(center, angleSortedCoords.ToList());
        }

        internal void DrawPavement(VertexManager staticVertices)
        {
            if (Crossings.Count == 0)
            {
                return;
            }

            // Draws a radius-5 marker at GetCenter even when there is a single crossing. Pavement
            // itself needs at least two crossings.
            var circleCenter = GetCenter();
            if (circleCenter != null)
            {
                staticVertices.Add(ShapeHelper.Circle(circleCenter.Value, 5, Color.Purple, 1, .5f));
            }

            if (Crossings.Count == 1)
            {
                return;
            }

            // The fan center used below is the centroid of the adjacent-entry midpoints, not the
            // point returned by GetCenter.
            var angleSortedCoords = getOrderedAdjacentCoords();
            var center = angleSortedCoords.Item1;
            var adjCoords = angleSortedCoords.Item2;

            List<PavementBoundaryPoint> pavementPts = new List<PavementBoundaryPoint>();

            for (int k = 0; k < adjCoords.Count; k++)
            {
                AdjacentCoordInfo adj1 = adjCoords[k];
                AdjacentCoordInfo adj2 = adjCoords[(k + 1) % adjCoords.Count];

                // Only a crossing from entry k to its angular neighbour k+1 adds curve samples.
                // Those turns trace the outer rim, while crossings across the junction are ignored
                // here. When MapResults is non-null, the crossing must have at least one pair for
                // First() to succeed.
                CrossingInfo cr = Crossings.FirstOrDefault(cr => cr.Src == adj1.Seg && cr.Dest == adj2.Seg && cr.MapResults != null);
                if (cr != null)
                {
                    LaneSeg startLs = cr.CrossingPairs.First().Item1.LaneSegments.Last();
                    // Samples every 3 units along the last lane. For a length of 10, that gives i
                    // = 0, 3, 6, 9, four points, and the exact end is not sampled.
                    for (double i = 0; i < startLs.CurveCompensatedLength; i += 3)
                    {
                        Vector2 ptOnCrossing = startLs.GetLocation(i);
                        pavementPts.Add(new PavementBoundaryPoint(PavementBoundaryPoint.PointType.CrossingSeg1, ptOnCrossing));
                    }

                    LaneSeg endLs = cr.CrossingPairs.First().Item2.LaneSegments.Last();
                    for (double i = 0; i < endLs.CurveCompensatedLength; i += 3)
                    {
                        Vector2 ptOnCrossing = endLs.GetLocation(i);
                        pavementPts.Add(new PavementBoundaryPoint(PavementBoundaryPoint.PointType.CrossingSeg2, ptOnCrossing));
                    }
                }

                // Adds the end or start corner of each lane of this road, depending on whether the
                // road enters or leaves the junction.
                foreach(LaneSeg ls in adjCoords[k].Seg.LaneSegments)
                {
                    Vector2 corner = adjCoords[k].IsEnd ?
                        ls.EndCorner() :
                        ls.StartCorner();
                    pavementPts.Add(new PavementBoundaryPoint(PavementBoundaryPoint.PointType.StartOrEndCorner, corner));
                }
            }


            // Re-sorting by angle interleaves curve samples and lane corners into a single ring
            // around the center. Each consecutive pair then forms one triangle, with the last
            // point wrapping to the first.
            List<PavementBoundaryPoint> pavementPtsSorted = pavementPts.OrderBy(pt => getAngle(pt.Location, center)).ToList();

            for(int k = 0; k < pavementPtsSorted.Count; k++)
            {
                PavementBoundaryPoint pt1 = pavementPtsSorted[k];
                PavementBoundaryPoint pt2 = pavementPtsSorted[(k + 1) % pavementPtsSorted.Count];
 
                staticVertices.Add(ShapeHelper.Triangle(center, pt2.Location, pt1.Location, RoadSeg.PavementColor, 0));
            }
        }
        internal void DrawPavementMarkings(VertexManager staticVertices)
        {
            // Stop lines are drawn only for these three controller types. Any other controller, or
            // none, draws nothing.
            if ((Controller is AdaptiveTrafficLight) || (Controller is TimedTrafficLight) || (Controller is StopSign))
            {
                // The HashSet gives a road that feeds several crossings a single line across its
                // end, spanning its lanes' right edge to their left edge.
                var segs = new HashSet<RoadSeg>();
                foreach (CrossingInfo cr in Crossings)
                {
                    segs.Add(cr.Src);
                }
                foreach (RoadSeg seg in segs)
                {
                    Vector2 start = seg.BasicLocation(seg.Length) + seg.Attributes.LanesRightEdge * seg.Normal(seg.Length);
                    Vector2 end = seg.BasicLocation(seg.Length) + seg.Attributes.LanesLeftEdge * seg.Normal(seg.Length);
                    staticVertices.Add(ShapeHelper.LineCentered(start, end, Color.White, 0.5f, RoadSeg.Elevation_MarkingsAbovePavement));
                }
            }
        }
        /// <summary>
        /// Returns the Atan2 angle of coord about center, in radians within [-π, π].
        /// </summary>
        double getAngle(Vector2 coord, Vector2 center)
        {
            Vector2 d = coord - center;
            return Math.Atan2(d.Y, d.X);
        }

        /// <summary>
        /// One road end at the junction. InnerCorner is the road's reference point at that end,
        /// OuterCorner is that point pushed out by PavementRightEdge along the normal, and
        /// AdjacentCoord is their midpoint, used as the sort key.
        /// </summary>
        private class AdjacentCoordInfo
        {
            public Vector2 AdjacentCoord;
            public RoadSeg Seg;
            public bool IsEnd;
            public Vector2 InnerCorner;
            public Vector2 OuterCorner;
        }

        /// <summary>
        /// A pavement rim point tagged with the kind of geometry it came from.
        /// </summary>
        private class PavementBoundaryPoint
        {
            public PointType Type { get; }
            public Vector2 Location { get; }

            public PavementBoundaryPoint(PointType type, Vector2 loc)
            {
                Type = type;
                Location = loc;
            }

            public enum PointType
            {
                CrossingSeg1,
                CrossingSeg2,
                StartOrEndCorner,
                IntersectingCrossings
            }
        }

        /// <summary>
        /// A vehicle approaching the intersection on the current segment may be blocked by vehicles on conflicting lanes.
        /// This function checks the conflicting lanes in order of distance along the vehicle's path and returns the location
        /// of the first one that vehicles are approaching.
        /// </summary>
        /// <param name="v">The vehicle to check for</param>
        /// <returns>The location of the first blockage, or null if there is none</returns>
        public Vector2? FirstBlockage(Vehicle v)
        {
            // The current lane must lie on a segment with a Crossing, because
            // GetConflictingLaneSegs reads current.RoadSeg.Crossing.Src. NextList.First() throws
            // if the lane has no successor.
            LaneSeg current = v.State.MyNext;
            LaneSeg next = v.State.MyNext.NextList.First();

            var conflictingLsInfoList = GetConflictingLaneSegs(Crossings, current, next);
            // Conflicts with no intersection point on my road get double.MaxValue from
            // ShortestDistFromMyStart, so they are checked last.
            foreach (var conflictingLs in conflictingLsInfoList.OrderBy(cc => cc.ShortestDistFromMyStart))
            {
                if (conflictingLs.VehiclesAreApproachingLsi)
                {
                    return conflictingLs.Location;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns merge data only when every conflicting lane ends up on the same lane this
        /// vehicle reaches after its two crossing lanes. Any conflict heading elsewhere is a
        /// crossing path, and that gives null. First() throws when there are no conflicts at all.
        /// </summary>
        public MergeInfo IsMerge(Vehicle v)
        {
            var mergeInfo = new MergeInfo();

            LaneSeg current = v.State.MyNext;
            LaneSeg next = v.State.MyNext.NextList.First();
            LaneSeg afterNext = next.NextList.First();
            mergeInfo.DestLs = afterNext;

            var conflictingLsInfoList = GetConflictingLaneSegs(Crossings, current, next);
            // The merge point is the conflict met soonest along my road segment.
            var firstConflictingLsInfo = conflictingLsInfoList.OrderBy(cc => cc.ShortestDistFromMyStart).First();
            mergeInfo.MergeCoord = firstConflictingLsInfo.Location;
            mergeInfo.MergeCoord_MyLs = firstConflictingLsInfo.MyLs;
            mergeInfo.MergeCoord_OtherLs = firstConflictingLsInfo.ConflictingLs;
            foreach (var LsInfo in conflictingLsInfoList)
            {
                LaneSeg conflictingNextLs = LsInfo.ConflictingLs.NextList.First();
                // If a conflicting lane's successor is still inside an intersection, one more step
                // is taken, so both paths are compared at their exits. For a conflict on a pair's
                // first segment, its next is the second segment, and the step reaches the road
                // beyond. The test matches any Intersection router.
                if (conflictingNextLs.RoadSeg.ParentRouter is Intersection) // if ls2 is within the same intersection
                {
                    conflictingNextLs = conflictingNextLs.NextList.First();
                }

                if (conflictingNextLs == afterNext)
                {
                    // One entry is added per conflict, and it can be null when nothing is
                    // approaching that conflict.
                    mergeInfo.ClosestVehiclesApproachingLsi.Add(LsInfo.ClosestVehicleApproachingLsi);
                }
                else
                {
                    return null;
                }
            }

            return mergeInfo;
        }

        /// <summary>
        /// Lanes of Item1 and Item2 are paired by index, so Item2 needs at least as many lane
        /// segments as Item1. The results are limited to crossings in toProbe, and the HashSet
        /// removes duplicates found through several lanes.
        /// </summary>
        public static IEnumerable<CrossingInfo> GetConflictingCrossings(IEnumerable<CrossingInfo> toProbe, CrossingInfo primary)
        {
            HashSet<CrossingInfo> ret = new HashSet<CrossingInfo>();

            foreach (SegPair sp in primary.CrossingPairs)
            {
                for (int i = 0; i < sp.Item1.LaneSegments.Count; i++)
                {
                    LaneSeg ls1 = sp.Item1.LaneSegments[i];
                    LaneSeg ls2 = sp.Item2.LaneSegments[i];
                    foreach (CrossingInfo cr in GetConflictingCrossings(GetConflictingLaneSegs(toProbe, ls1, ls2)).Where(c => toProbe.Contains(c)))
                    {
                        ret.Add(cr);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps each conflict to the crossing owning the conflicting lane's segment, skipping
        /// entries with any missing link.
        /// </summary>
        public static IEnumerable<CrossingInfo> GetConflictingCrossings(List<ConflictingLsInfo> lsInfoList)
        {
            var ret = new HashSet<CrossingInfo>();
            foreach(var lsInfo in lsInfoList)
            {
                if(lsInfo.ConflictingLs != null && lsInfo.ConflictingLs.RoadSeg != null &&  lsInfo.ConflictingLs.RoadSeg.Crossing != null)
                {
                    ret.Add(lsInfo.ConflictingLs.RoadSeg.Crossing);
                }
            }
            return ret;
        }

        /// <summary>
        /// One place where a lane of another crossing cuts across one of my two crossing lanes.
        /// ConflictingLsPriors lists the lanes upstream of ConflictingLs, nearest first. MyPriors
        /// holds myLs1 when the conflict is on myLs2.
        /// </summary>
        public class ConflictingLsInfo
        {

            public CrossingInfo Crossing;
            public LaneSeg MyLs;
            public LaneSeg ConflictingLs;
            public Vector2 Location;
            public List<LaneSeg> MyPriors = new List<LaneSeg>();
            public List<LaneSeg> ConflictingLsPriors = new List<LaneSeg>();

            /// <summary>
            /// Finds all edge intersections of the two lanes, measures each along my road segment,
            /// and keeps the smallest. The result is double.MaxValue if none of them map onto the
            /// segment.
            /// </summary>
            public double ShortestDistFromMyStart
            {
                get
                {
                    var ints = LaneSeg.GetLsLsEdgeIntersections(MyLs, ConflictingLs);
                    double minDist = double.MaxValue;
                    foreach (Vector2 coord in ints)
                    {
                        RoadSeg.LaneAndDistResult res = MyLs.RoadSeg.GetLaneAndDist(coord);
                        if (res != null && res.DistOnSeg < minDist)
                        {
                            minDist = res.DistOnSeg;
                        }
                    }
                    return minDist;
                }
            }


            /// <summary>
            /// Measures the conflict point along the conflicting road. Any vehicle on ConflictingLs
            /// whose distance is below that point counts as approaching. Failing that, any vehicle
            /// queued on an upstream prior lane counts. With no mapped intersection, minDist stays
            /// at MaxValue, so any vehicle on the lane counts.
            /// </summary>
            public bool VehiclesAreApproachingLsi
            {
                get
                {
                    var ints = LaneSeg.GetLsLsEdgeIntersections(MyLs, ConflictingLs);
                    double minDist = double.MaxValue;
                    foreach (Vector2 coord in ints)
                    {
                        RoadSeg.LaneAndDistResult res = ConflictingLs.RoadSeg.GetLaneAndDist(coord);
                        if (res != null && res.DistOnSeg < minDist)
                        {
                            minDist = res.DistOnSeg;
                        }
                    }

                    if (ConflictingLs.Queue.Where(v => v.State.DistOnControllingLs < minDist).Count() > 0)
                    {
                        return true;
                    }
                    foreach (LaneSeg ls in ConflictingLsPriors)
                    {
                        if (ls.Queue.Count > 0)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Uses the same approach test. Among the vehicles short of the point, it takes the one
            /// with the largest distance, which is the one nearest the conflict. Otherwise it
            /// returns the tail node of the first non-empty prior queue, or null.
            /// </summary>
            public Vehicle ClosestVehicleApproachingLsi
            {
                get
                {
                    var ints = LaneSeg.GetLsLsEdgeIntersections(MyLs, ConflictingLs);
                    double minDist = double.MaxValue;
                    foreach (Vector2 coord in ints)
                    {
                        RoadSeg.LaneAndDistResult res = ConflictingLs.RoadSeg.GetLaneAndDist(coord);
                        if (res != null && res.DistOnSeg < minDist)
                        {
                            minDist = res.DistOnSeg;
                        }
                    }
                    var vehs = ConflictingLs.Queue.Where(v => v.State.DistOnControllingLs < minDist);
                    if (vehs.Count() > 0)
                    {
                        return vehs.OrderByDescending(v => v.State.DistOnControllingLs).FirstOrDefault();
                    }
                    foreach (LaneSeg ls in ConflictingLsPriors)
                    {
                        if (ls.Queue.Count > 0)
                        {
                            return ls.Queue.Last.Value;
                        }
                    }

                    return null;
                }
            }
        }


        /// <summary>
        /// Picks the intersection lying earliest along myLs's road segment. The MaxValue sentinel
        /// distinguishes an empty list, or one with no points that map onto the segment, and both
        /// return null.
        /// </summary>
        private static Vector2? getLsIntersectWithMinDistOnMy(List<Vector2> lsIntersections, LaneSeg myLs)
        {
            double minDist = double.MaxValue;
            Vector2 mergeCoord = new Vector2(0, 0);

            foreach (Vector2 coord in lsIntersections)
            {
                RoadSeg.LaneAndDistResult res = myLs.RoadSeg.GetLaneAndDist(coord);
                if (res != null && res.DistOnSeg < minDist)
                {
                    minDist = res.DistOnSeg;
                    mergeCoord = coord;
                }
            }

            if (minDist == double.MaxValue)
            {
                return null;
            }

            return mergeCoord;
        }

        /// <summary>
        /// Walks every lane of each other crossing's source road, then each successor, then that
        /// successor's first successor. Each successor and next-successor pair is tested against
        /// both of my lanes. A single successor pair can yield up to four conflict entries.
        /// </summary>
        public static List<ConflictingLsInfo> GetConflictingLaneSegs(IEnumerable<CrossingInfo> crossings, LaneSeg myLs1, LaneSeg myLs2)
        {
            List<ConflictingLsInfo> ret = new List<ConflictingLsInfo>();
            RoadSeg mySeg = myLs1.RoadSeg.Crossing.Src;

            foreach (CrossingInfo cr in crossings)
            {
                // Crossings that start on my own source road are skipped entirely, so lanes
                // sharing my approach never count as conflicts here.
                if (mySeg == cr.Src)
                {
                    continue;
                }
                foreach (LaneSeg curLs in cr.Src.LaneSegments)
                {
                    // curLs is a lane of the source road, nextLs is its successor, and conflictLs
                    // is the lane after that.
                    foreach (LaneSeg nextLs in curLs.NextList)
                    {
                        // Paths that run through my own segments are skipped, since they share my
                        // lane rather than cross it.
                        if (nextLs.RoadSeg == myLs1.RoadSeg)
                        {
                            continue;
                        }

                        LaneSeg conflictLs = nextLs.NextList.First();
                        if (conflictLs.RoadSeg == myLs2.RoadSeg)
                        {
                            continue;
                        }

                        // Check first conflicting Ls (conflictLs) with first primary Ls (myLs1)
                        Vector2? merge1CoordA = getLsIntersectWithMinDistOnMy(LaneSeg.GetLsLsEdgeIntersections(conflictLs, myLs1), myLs1);
                        if (merge1CoordA != null)
                        {
                            ConflictingLsInfo lsInfo = new ConflictingLsInfo();
                            lsInfo.Crossing = cr;
                            lsInfo.MyLs = myLs1;
                            lsInfo.ConflictingLs = conflictLs;
                            lsInfo.ConflictingLsPriors.Add(nextLs);
                            lsInfo.ConflictingLsPriors.Add(curLs);
                            lsInfo.Location = merge1CoordA.Value;
                            ret.Add(lsInfo);
                        }


                        // Check first conflicting Ls (conflictLs) with secondary primary Ls (myLs2)
                        Vector2? merge1CoordB = getLsIntersectWithMinDistOnMy(LaneSeg.GetLsLsEdgeIntersections(conflictLs, myLs2), myLs2);
                        if (merge1CoordB != null)
                        {
                            ConflictingLsInfo lsInfo = new ConflictingLsInfo();
                            lsInfo.Crossing = cr;
                            lsInfo.MyLs = myLs2;
                            lsInfo.ConflictingLs = conflictLs;
                            lsInfo.ConflictingLsPriors.Add(nextLs);
                            lsInfo.ConflictingLsPriors.Add(curLs);
                            lsInfo.MyPriors.Add(myLs1);
                            lsInfo.Location = merge1CoordB.Value;
                            ret.Add(lsInfo);
                        }


                        // Check second conflicting Ls (nextLs) with fist primary Ls (myLs1)
                        Vector2? merge2CoordA = getLsIntersectWithMinDistOnMy(LaneSeg.GetLsLsEdgeIntersections(nextLs, myLs1), myLs1);
                        if (merge2CoordA != null)
                        {
                            ConflictingLsInfo lsInfo = new ConflictingLsInfo();
                            lsInfo.Crossing = cr;
                            lsInfo.MyLs = myLs1;
                            lsInfo.ConflictingLs = nextLs;
                            lsInfo.ConflictingLsPriors.Add(curLs);
                            lsInfo.Location = merge2CoordA.Value;
                            ret.Add(lsInfo);
                        }


                        // Check second conflicting Ls (nextLs) with second primary Ls (myLs2)
                        Vector2? merge2CoordB = getLsIntersectWithMinDistOnMy(LaneSeg.GetLsLsEdgeIntersections(nextLs, myLs2), myLs2);
                        if (merge2CoordB != null)
                        {
                            ConflictingLsInfo lsInfo = new ConflictingLsInfo();
                            lsInfo.Crossing = cr;
                            lsInfo.MyLs = myLs2;
                            lsInfo.ConflictingLs = nextLs;
                            lsInfo.ConflictingLsPriors.Add(curLs);
                            lsInfo.MyPriors.Add(myLs1);
                            lsInfo.Location = merge2CoordB.Value;
                            ret.Add(lsInfo);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Rewires every crossing that touched oldSeg so it uses newSeg. A crossing with oldSeg at
        /// both ends has both Src and Dest replaced.
        /// </summary>
        public void NotifyOfReplacement(RoadSeg oldSeg, RoadSeg newSeg)
        {
            List<CrossingInfo> toChange = Crossings.Where(cr => cr.Dest == oldSeg || cr.Src == oldSeg).ToList();

            Dictionary<CrossingInfo, SignalPhase> signalPhase = new Dictionary<CrossingInfo, SignalPhase>();

            foreach (CrossingInfo cr in toChange)
            {
                // Saves each crossing's phase from its first pair before the pairs are cleared.
                // CrossingPairs[0] throws for a crossing with no pairs. Clearing the pairs leaves
                // AssociateRoads nothing to reuse, so fresh segments are built.
                var phase = cr.CrossingPairs[0].Item1.Phase;
                signalPhase.Add(cr, phase);
                cr.CrossingPairs.Clear();

                Crossings.Remove(cr);
            }

            foreach (CrossingInfo cr in toChange)
            {
                bool changeSrc = cr.Src == oldSeg;
                bool changeDst = cr.Dest == oldSeg;

                if (changeSrc)
                {
                    cr.Src = newSeg;
                }

                if (changeDst)
                {
                    cr.Dest = newSeg;
                }
            }

            foreach (var cr in toChange)
            {
                // With no controller, the saved phase is forced back through getPriority. With a
                // controller, null lets the partition priorities apply.
                AssociateRoads(cr, Controller == null ? getPriority(signalPhase[cr]) : null);
            }

            setNodeAttributes();
        }

        /// <summary>
        /// Inverse of the phase mapping in AssociateRoads. Any other phase returns null, which
        /// means no forced priority.
        /// </summary>
        private Priority? getPriority(SignalPhase signalPhase)
        {
            if (signalPhase == SignalPhase.Green)
            {
                return Priority.RightOfWay;
            }
            else if (signalPhase == SignalPhase.Blue)
            {
                return Priority.Yield;
            }
            else if (signalPhase == SignalPhase.Red)
            {
                return Priority.Blocked;
            }
            return null;
        }



        public override void DrawHovered(VertexManager userVertices)
        {
            var center = GetCenter();
            if (center != null)
            {
                userVertices.Add(ShapeHelper.Circle(center.Value, 5, Color.Pink, 1, 0.6f));
            }

            if (IsSelected)
            {
                DrawSelected(userVertices);
            }
        }

        public override void DrawSelected(VertexManager userVertices)
        {
            foreach(CrossingInfo cr in Crossings)
            {
                cr.DrawSelected(userVertices);
            }
        }

        public override HitTestResult HitTest(Ray mouseRay)
        {
            // The plane has normal +Z and D = -1, so it is z = 1, the same height as the cached
            // sphere's center.
            float? res = mouseRay.Intersects(new Plane(new Vector3(0, 0, 1), -1f));
            if (res == null)
            {
                return null;
            }
            Vector3 mouseIntersect = mouseRay.Position + (res.Value * mouseRay.Direction);

            // A hit requires the ray to pass through the radius-5 sphere around the junction
            // center. The returned point is where the ray meets the z = 1 plane.
            if (MyMath.IsInSphere(mySphere, mouseRay))
            {
                return new HitTestResult(mouseIntersect, res.Value);
            }

            return null;
        }

        /// <summary>
        /// A radius of 0 means stale. When GetCenter is null the radius stays 0, so the rebuild is
        /// retried on every read.
        /// </summary>
        BoundingSphere _sphere;
        BoundingSphere mySphere
        {
            get
            {
                if (_sphere.Radius == 0)
                {
                    Vector2? c = GetCenter();
                    if (c != null)
                    {
                        _sphere.Radius = 5;
                        _sphere.Center.X = c.Value.X;
                        _sphere.Center.Y = c.Value.Y;
                        _sphere.Center.Z = 1f;
                    }
                }
                return _sphere;
            }
        }


        MyUI.ITreeNode intersectionNode;
        public MyUI.ITreeNode GetTreeNode()
        {
            if (intersectionNode == null)
            {
                // Created on first request. With no UI manager instance the node stays null, and
                // setNodeAttributes then does nothing.
                intersectionNode = MyUI.MyUIManager.Instance?.NewTreeNode();
                setNodeAttributes();
            }
            return intersectionNode;
        }

        /// <summary>
        /// Rebuilds the node from scratch each time: its text, one child per crossing, and a
        /// controller child with one node per stage. Recalc, the controller setter and the
        /// controller's StagesChanged event all call it.
        /// </summary>
        private void setNodeAttributes()
        {
            if (intersectionNode == null)
            {
                return;
            }

            intersectionNode.Text = string.Format("Intersection ID: {0}, Controller: {1}",
                ID,
                Controller == null ? "null" : Controller.GetType().Name);

            intersectionNode.Tag = this;

            intersectionNode.Nodes.Clear();

            foreach (var cr in Crossings)
            {
                var crNode = MyUI.MyUIManager.Instance?.NewTreeNode(string.Format("Crossing ID: {0}, Src: {1} Dest: {2}",
                    cr.ID,
                    cr.Src.ID,
                    cr.Dest.ID));
                crNode.Tag = cr;
                intersectionNode.Nodes.Add(crNode);
            }

            var cNode = MyUI.MyUIManager.Instance?.NewTreeNode(string.Format("Controller: {0}", Controller));
            cNode.Tag = Controller;

            intersectionNode.Nodes.Add(cNode);
            if(Controller != null)
            {
                for(int i = 0; i < Controller.Stages.Count; i++)
                {
                    var stage = Controller.Stages[i];
                    // Stages are renumbered from 1 by list position each refresh. The third stage
                    // becomes "Stage 3", so numbering follows any reorder.
                    stage.DisplayNumber = i + 1;
                    var stageNode = MyUI.MyUIManager.Instance?.NewTreeNode(string.Format("Stage {0}", 
                        stage.DisplayNumber));
                    stageNode.Tag = stage;
                    cNode.Nodes.Add(stageNode);
                }
            }
        }
    }
}
