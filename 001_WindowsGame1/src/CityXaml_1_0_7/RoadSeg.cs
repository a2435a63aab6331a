/*
 * Models one piece of road as a circular arc. An editing geometry (two end coordinates plus a
 * curvature control point, kept on their perpendicular bisector) is converted into a rendering
 * geometry (centre, radius, start and end angles). Lane lengths, positions, hit tests and every
 * drawn marking are then derived from that rendering geometry. Interactive edits follow a fixed
 * order: MoveStarted snapshots the geometry, the UpdateCoord1, UpdateCoord2, UpdateCurvature and
 * UpdateSegLocation handlers move it, and MoveEnded records an undoable history action from that
 * snapshot and clears it. Static helpers build two-arc (biarc) crossing geometry, link the lane
 * segments of consecutive segments by endpoint proximity, and join road segments through SegFan
 * endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using WindowsGame1.MyUI;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.CityXaml_1_0_7
{
    ///
    /// RoadSeg
    ///
    /// This describes a length of regular road in the map data.
    /// Some similar segs might have the same parent road, but in that case their attributes would differ.
    ///
    public class RoadSeg : Editable, IShowInTree
    {
        #region endpoints

        /// <summary>
        /// Where the segment starts: a SegFan of neighbouring road segments, an Intersection (as
        /// the transition handlers assign), or null when the end is open.
        /// </summary>
        private IRoadEndpoint _endA;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRoadEndpoint EndpointA
        {
            get
            {
                return _endA;
            }

            set
            {
                // Every assignment rewrites the tree-view node so its endpoint children show the
                // new neighbour. setNodeAttributes returns at once until GetTreeNode has created
                // the node.
                _endA = value;
                setNodeAttributes();
            }
        }

        /// <summary>
        /// The finishing end, holding the same kinds of value as _endA.
        /// LinkRoadSegsWithFanIfAppropriate pairs this B end with the next segment's A end.
        /// </summary>
        private IRoadEndpoint _endB;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRoadEndpoint EndpointB
        {
            get
            {
                return _endB;
            }

            set
            {
                _endB = value;
                setNodeAttributes();
            }
        }

        #endregion endpoints

        #region graphics

        /// <summary>
        /// Public and static, so it does not depend on any segment's pavement height;
        /// elevation_PavementMarkings adds it to ElevationPavement.
        /// </summary>
        public static float Elevation_MarkingsAbovePavement
        {
            get
            {
                return 0.1f;
            }
        }

        /// <summary>
        /// Drawn layers are stacked by small fixed offsets above ElevationPavement: the selection
        /// indicator at 0.05, markings and signal lines at 0.1, and the next/previous arrows at
        /// 0.15. Each layer therefore sits above the ones beneath it.
        /// </summary>
        protected float elevation_PavementSelectionIndicator 
        {
            get
            {
                return 0.05f + ElevationPavement;
            }
        }

        protected float elevation_PavementMarkings
        {
            get
            {
                return Elevation_MarkingsAbovePavement + ElevationPavement;
            }
        }

        protected float elevation_NextArrows { get { return 0.15f + ElevationPavement; } }
        protected float elevation_SignalLine { get { return 0.1f + ElevationPavement; } }

        /// <summary>
        /// Height of the road surface. HitTest intersects the mouse ray with the plane z =
        /// ElevationPavement, and MySphere uses it as the sphere's z centre.
        /// </summary>
        public float ElevationPavement;

        /// <summary>
        /// getNumMarks uses the length/spacing pair it is given only to count dashes;
        /// drawDashedLineAtRadius always sizes each dash with the regular 3/9 ratio. For a lane 27
        /// long, the short pair gives (27+1)/2 = 14 dashes and the regular pair gives (27+3)/9 = 3.
        /// </summary>
        protected const float dashLengthRegular = 3;
        protected const float dashSpacingRegular = 9;
        protected const float dashLengthShort = 1;
        protected const float dashSpacingShort = 2;
        /// <summary>
        /// drawArrowsHelper truncates (Length+3)/36 to get the arrow count. A segment 69 long gets
        /// 2 arrows spaced 34.5 apart; anything shorter than 33 gets none.
        /// </summary>
        protected const float arrowSpacingDesired = 36;

        /// <summary>
        /// drawSignalLine also uses this width to push the arc outward by half of it, 0.25, from
        /// the lane centre.
        /// </summary>
        protected float width_SignalLine { get { return 0.5f; } }
        protected float width_NextArrows { get { return 0.3f; } }

        /// <summary>
        /// Written only by the Attributes setter and UpdateAttributesAndRecalcGeom. Both store
        /// value.Clone() rather than the caller's object.
        /// </summary>
        private RoadAttributes _attributes;
        /// <summary>
        /// Built by initLaneSegs with one LaneSeg per LaneInfo, in the order of Attributes.Lanes.
        /// Index 0 is the lane that drawPavementMarkings and UpdateCrossingPairs inspect.
        /// </summary>
        private LaneSegListInRoadSeg _laneSegments;

        /// <summary>
        /// Set to true by the "Trigger" context menu item; nothing in this class resets it.
        /// </summary>
        public bool DebugTrigger;

        #endregion graphics

        #region geometry

        /// <summary>
        /// The user-editable definition of the arc: Coord1, Coord2 and CurvatureCtrlPt. Drag
        /// handlers and history actions change only this.
        /// </summary>
        CircularArc editingGeom;
        /// <summary>
        /// Derived from editingGeom in UpdateRenderingGeometry. Center, Radius, StartAngle and
        /// EndAngle all read it, so it must be built before any length, tangent or location is
        /// asked for.
        /// </summary>
        RenderingGeometry renderingGeom;

        #endregion geometry

        /// <summary>
        /// Thrown by GetPairGeometry when none of the nine tangent rotations it tries produces both
        /// arcs.
        /// </summary>
        public class NoPairGeometryException : Exception
        {
            public NoPairGeometryException() : base() { }
        }

        #region getset
        public CircularArc EditingGeom
        {
            get
            {
                return editingGeom;
            }
            set
            {
                // Unlike the constructors, which assign editingGeom directly, this setter
                // immediately re-derives the rendering geometry, lane lengths, bounding sphere and
                // tree text.
                editingGeom = value;
                UpdateRenderingGeometry();
            }
        }
        #endregion getset

        /// <summary>
        /// Leaves geometry, attributes, lane segments and ID unset. EditingGeom and the attributes
        /// must be given before anything that reads the geometry is used.
        /// </summary>
        public RoadSeg() { }

        /// <summary>
        /// Constructs a roadseg
        /// </summary>
        public RoadSeg(City c, CircularArc geom, RoadAttributes attr) : base(c)
        {
            // The arc is used as given. init then assigns the ID and derives the rendering
            // geometry and lane segments from it.
            editingGeom = geom;
            init(attr, c);
        }

        /// <summary>
        /// Constructs a roadseg
        /// </summary>
        public RoadSeg(City c, Vector2 center, double radius, double startAngle, double endAngle, RoadAttributes attr) : base(c)
        {
            // Each endpoint lies on the circle at its angle, and each tangent is the radial
            // direction rotated by 90 degrees via (-y, x), so both share one rotational sense. For
            // centre (0,0), radius 10 and angles 0 to pi/2: coord1 = (10,0), coord2 = (0,10),
            // tanStart = (0,1), tanEnd = (-1,0). The tangent lines meet at (10,10), which already
            // lies on the bisector y = x, so it becomes the control point.
            Vector2 coord1 = new Vector2((float)(center.X + radius * Math.Cos(startAngle)), (float)(center.Y + radius * Math.Sin(startAngle)));
            Vector2 coord2 = new Vector2((float)(center.X + radius * Math.Cos(endAngle)), (float)(center.Y + radius * Math.Sin(endAngle)));
            Vector2 radial1 = coord1 - center;
            Vector2 radial2 = coord2 - center;
            radial1.Normalize();
            radial2.Normalize();
            Vector2 tanStart = new Vector2(-radial1.Y, radial1.X);
            Vector2 tanEnd = new Vector2(-radial2.Y, radial2.X);
            Vector2 ccp = GetSnappedCurvatureCtrlPointFromCoordsAndTangents(coord1, tanStart, coord2, tanEnd);
            editingGeom = new CircularArc();
            editingGeom.Coord1 = coord1;
            editingGeom.Coord2 = coord2;
            editingGeom.CurvatureCtrlPt = ccp;
            init(attr, c);
        }

        /// <summary>
        /// Constructs a roadseg from its two coordinates and the tangents at them.
        /// </summary>
        public RoadSeg(City c, 
            Vector2 coord1, 
            Vector2 coord2, 
            Vector2 tan1, 
            Vector2 tan2, 
            RoadAttributes attr) : base(c)
        {
            // The control point is where the two tangent lines meet, projected onto the
            // perpendicular bisector of the chord. Nearly equal tangents, or lines that do not
            // meet, fall back to the chord midpoint.
            Vector2 ccp = GetSnappedCurvatureCtrlPointFromCoordsAndTangents(coord1, tan1, coord2, tan2);
            editingGeom = new CircularArc();
            editingGeom.Coord1 = coord1;
            editingGeom.Coord2 = coord2;
            editingGeom.CurvatureCtrlPt = ccp;
            init(attr, c);
        }

        /// <summary>
        /// Constructs a roadseg from its two coordinates and its curvature control point.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="coord1"></param>
        /// <param name="coord2"></param>
        /// <param name="curvatureCtrlPt"></param>
        /// <param name="attr"></param>
        public RoadSeg(City c, Vector2 coord1, Vector2 coord2, Vector2 curvatureCtrlPt, RoadAttributes attr) : base(c)
        {
            // The control point is stored as given, without the midline snapping that
            // UpdateCurvature and the tangent constructors apply.
            editingGeom = new CircularArc();
            editingGeom.Coord1 = coord1;
            editingGeom.Coord2 = coord2;
            editingGeom.CurvatureCtrlPt = curvatureCtrlPt;
            init(attr, c);
        }

        public static RoadSeg CreateStraight(City c, Vector2 coord1, Vector2 coord2, RoadAttributes attr)
        {
            // The control point sits 0.25 to one side of the chord midpoint, which makes the arc
            // very flat. For (0,0) to (10,0), arrow = (10,0), the perpendicular (0,10) normalises
            // to (0,1), and the control point is (5,0.25).
            Vector2 arrow = coord2-coord1;
            Vector2 curveDirection = new Vector2(-arrow.Y, arrow.X);
            curveDirection.Normalize();

            Vector2 ccp = (coord1+coord2)/2 + curveDirection*0.25f;

            return new RoadSeg(c, coord1, coord2, ccp, attr);
        }

        /// <summary>
        /// Order matters: the ID is taken first, then the rendering geometry is derived before the
        /// attributes are applied. That way the segment already has a centre, radius and angles
        /// when initLaneSegs builds its lanes and UpdateAttributesAndRecalcGeom recomputes them.
        /// </summary>
        private void init(RoadAttributes attr, City c)
        {
            // With no city the ID becomes null. UpdateRenderingGeometry likewise skips change
            // tracking when City is null.
            ID = c?.GetNextID(typeof(RoadSeg));

            UpdateRenderingGeometry();
            UpdateAttributesAndRecalcGeom(attr);

            // New segments start green, so DrawSignalPhases shows green until Phase is set to
            // something else.
            Phase = SignalPhase.Green;
        }

        /// <summary>
        /// Returns 0 without linking in three cases. The first is two intersection segments from
        /// different crossings. The second is a road segment leading into the second arc of one of
        /// its crossing's pairs. The third is the first arc of a pair leading onto a road segment.
        /// Otherwise every proximity match from GetClosestLaneSegs is linked, and the number of
        /// links made is returned. An intersection-side segment needs a non-null Crossing here.
        /// </summary>
        internal static int LinkClosestLaneSegs(RoadSeg before, RoadSeg after, float distLimit)
        {
            /* distLimit: how close does the end of 'before' need to be to the beginning of 'after'?
             * Return value: how many were linked? */

            if (before.ParentRouter is Intersection && after.ParentRouter is Intersection && before.Crossing != after.Crossing)
            {
                // Lanes of different crossings are never joined directly, even when their ends
                // happen to lie close together.
                return 0;
            }

            // UpdateCrossingPairs treats Item1 of a pair as the arc entered from a road and Item2
            // as the arc leaving to a road. A road therefore never feeds straight into an Item2
            // arc.
            if (before.ParentRouter is Road && after.ParentRouter is Intersection)
            {
                foreach (SegPair pair in after.Crossing.CrossingPairs)
                {
                    if (pair.Item2 == after)
                    {
                        return 0;
                    }
                }
            }

            // Mirror of the check above: an Item1 arc hands over only to its paired Item2 arc,
            // never straight to a road.
            if (before.ParentRouter is Intersection && after.ParentRouter is Road)
            {
                foreach (SegPair pair in before.Crossing.CrossingPairs)
                {
                    if (pair.Item1 == before)
                    {
                        return 0;
                    }
                }
            }

            // Each tuple is (from lane, to lane, gap). One from lane can appear in several tuples
            // because the second pass in GetClosestLaneSegs adds extra links for unmatched to
            // lanes.
            List<Tuple<LaneSeg, LaneSeg, float>> closestLaneSegs = GetClosestLaneSegs(before, after, distLimit);
            foreach (Tuple<LaneSeg, LaneSeg, float> tuple in closestLaneSegs)
            {
                LaneSeg.LinkFromTo(tuple.Item1, tuple.Item2);
            }

            return closestLaneSegs.Count;
        }

        public static List<Tuple<LaneSeg, LaneSeg, float>> GetClosestLaneSegs(RoadSeg before, RoadSeg after, float distLimit)
        {
            return GetClosestLaneSegs(before.LaneSegments, after.LaneSegments, distLimit);
        }

        /// <summary>
        /// Works in two passes. First, each before lane is matched to the after lane whose start is
        /// nearest its end. Second, any after lane still without a source gets the before lane
        /// whose end is nearest its start. Example: one before lane ending at (0,0), after lanes
        /// starting at (0,0) and (0,3), limit 4. Pass one links to the (0,0) lane at distance 0;
        /// pass two adds a link to the (0,3) lane at distance 3, giving 2 tuples.
        /// </summary>
        public static List<Tuple<LaneSeg, LaneSeg, float>> GetClosestLaneSegs(List<LaneSeg> before, List<LaneSeg> after, float distLimit)
        {
            // Reference equality: passing the same list as both sides, such as one road segment's
            // lanes linked to themselves, yields no links.
            if (before == after)
            {
                return new List<Tuple<LaneSeg, LaneSeg, float>>();
            }

            List<Tuple<LaneSeg, LaneSeg, float>> ret = new List<Tuple<LaneSeg, LaneSeg, float>>();

            foreach (LaneSeg ls in before)
            {
                // The end of a lane is at its CurveCompensatedLength, because lane distances run
                // along the lane's own offset arc rather than the reference arc.
                Vector2 basicDistEnd = ls.GetLocation(ls.CurveCompensatedLength);
                LaneSeg closest = null;
                float closestDist = float.MaxValue;
                foreach (LaneSeg other in after)
                {
                    Vector2 otherBasicDistStart = other.GetLocation(0);
                    float dist = Vector2.Distance(basicDistEnd, otherBasicDistStart);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closest = other;
                    }
                }
                // The test is strict, so a gap exactly equal to distLimit is not linked. With an
                // empty after list closestDist stays at MaxValue and nothing is added.
                if (closestDist < distLimit)
                {
                    ret.Add(new Tuple<LaneSeg, LaneSeg, float>(ls, closest, closestDist));
                }
            }

            // case where there are multiple where and end lane only connects to a middle lane of little-used begin.
            // Find ends without start.
            foreach (LaneSeg ls in after)
            {
                // An after lane counts as unmatched only when no tuple yet has it as Item2. Tuples
                // added earlier in this loop point at other after lanes, so they do not change the
                // answer for later ones.
                if ((from tuple in ret where tuple.Item2 == ls select tuple).FirstOrDefault() == null)
                {
                    // ls is an end lane and it doesn't have a start lane to go from
                    Vector2 basicDistStart = ls.GetLocation(0);
                    LaneSeg closest = null;
                    float closestDist = float.MaxValue;
                    foreach (LaneSeg other in before)
                    {
                        Vector2 otherBasicDistEnd = other.GetLocation(other.CurveCompensatedLength);
                        float dist = Vector2.Distance(otherBasicDistEnd, basicDistStart);
                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            closest = other;
                        }
                    }
                    if (closestDist < distLimit)
                    {
                        ret.Add(new Tuple<LaneSeg, LaneSeg, float>(closest, ls, closestDist));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds the lane list from Attributes.Lanes. Where an existing LaneSeg's Info compares
        /// equal (==) to a lane, that same LaneSeg object is kept, along with its queue and links.
        /// Lanes no longer present are dropped from the list.
        /// </summary>
        private void initLaneSegs()
        {
            LaneSegListInRoadSeg laneSegsBefore = LaneSegments;

            LaneSegListInRoadSeg laneSegsNew = new LaneSegListInRoadSeg(this);

            // Find lane segs that handle the same lanes as before and re-use those for update
            foreach (LaneInfo lane in Attributes.Lanes)
            {
                LaneSeg beforeLs = laneSegsBefore?.FirstOrDefault(ls => ls.Info == lane);
                if (beforeLs == null)
                {
                    laneSegsNew.Add(new LaneSeg(this, lane));
                }
                else
                {
                    laneSegsNew.Add(beforeLs);
                }
            }

            // Assigning through the property rather than the field also claims the list and each
            // LaneSeg for this segment and recomputes their curve-compensated lengths.
            LaneSegments = laneSegsNew;
        }

        /// <summary>
        /// The getter returns the stored instance itself. The setter rejects null with an exception
        /// and stores a clone, but it neither rebuilds lane segments nor recomputes geometry;
        /// UpdateAttributesAndRecalcGeom does both.
        /// </summary>
        public RoadAttributes Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                if (value == null)
                {
                    throw new Exception();
                }
                _attributes = value.Clone();
            }
        }

        /// <summary>
        /// Steps run in dependency order. The attributes are stored first, then lanes are rebuilt
        /// from them, then geometry and lane lengths are recomputed for the new lane set, and
        /// finally the endpoints are told so that crossings are regenerated.
        /// </summary>
        public void UpdateAttributesAndRecalcGeom(RoadAttributes value)
        {
            _attributes = value.Clone();
            initLaneSegs();
            UpdateRenderingGeometry();
            updateEndpoints(true);
            NeedsRedraw = true;
        }

        /// <summary>
        /// Creates two
        /// </summary>
        public static Tuple<RoadSeg, RoadSeg> GetPair(City c, 
            Vector2 newCoord1, 
            Vector2 newCoord2, 
            Vector2 newTan1, 
            Vector2 newTan2,
            RoadAttributes attribs) 
        {
            // Both segments receive the same attribs object, and each stores its own clone.
            // NoPairGeometryException from GetPairGeometry propagates to the caller unchanged.
            Tuple<CircularArc, CircularArc> pair = GetPairGeometry(newCoord1, newCoord2, newTan1, newTan2);
            RoadSeg r1 = new RoadSeg(c, pair.Item1, attribs);
            RoadSeg r2 = new RoadSeg(c, pair.Item2, attribs);
            return new Tuple<RoadSeg, RoadSeg>(r1, r2);
        }

        /// <summary>
        /// Refits each crossing pair between its neighbours. The start is the end corner of the
        /// lane feeding the first arc's lane 0, and the end is the start corner of the lane fed by
        /// the second arc's lane 0. The tangents come from those neighbours' road segments. Lane 0
        /// of each arc must have at least one previous or next lane, since First() throws on an
        /// empty sequence.
        /// </summary>
        public static void UpdateCrossingPairs(CrossingInfo crossingInfo)
        {
            foreach (SegPair pair in crossingInfo.CrossingPairs)
            {
                Vector2 start = pair.Item1.LaneSegments[0].PrevList.First().EndCorner();
                Vector2 end = pair.Item2.LaneSegments[0].NextList.First().StartCorner();
                Vector2 startTan = pair.Item1.LaneSegments[0].PrevList.First().RoadSeg.TanEnd;
                Vector2 endTan = pair.Item2.LaneSegments[0].NextList.First().RoadSeg.TanStart;
                Tuple<CircularArc, CircularArc> geom = GetPairGeometry(start, end, startTan, endTan);

                RoadSeg first = pair.Item1;
                // MoveStarted must come first because UpdateCoord1 and UpdateCoord2 read the
                // initGeometry snapshot. MoveEnded with UserRequested false then clears the
                // snapshot without adding a history entry. The final UpdateCurvature call replaces
                // whatever control point the coordinate updates chose with the computed one,
                // snapped to the midline.
                first.MoveStarted();
                first.UpdateCoord1(null, new EditPointEventArgs(geom.Item1.Coord1));
                first.UpdateCoord2(null, new EditPointEventArgs(geom.Item1.Coord2));
                first.UpdateCurvature(null, new EditPointEventArgs(geom.Item1.CurvatureCtrlPt));
                first.MoveEnded(null, new EditPointEndMoveEventArgs(false));

                RoadSeg second = pair.Item2;
                second.MoveStarted();
                second.UpdateCoord1(null, new EditPointEventArgs(geom.Item2.Coord1));
                second.UpdateCoord2(null, new EditPointEventArgs(geom.Item2.Coord2));
                second.UpdateCurvature(null, new EditPointEventArgs(geom.Item2.CurvatureCtrlPt));
                second.MoveEnded(null, new EditPointEndMoveEventArgs(false));
            }
        }

        private static bool isStraight(Vector2 pt1, Vector2 pt2, Vector2 tan1, Vector2 tan2)
        {
            float dist = Vector2.Distance(pt1, pt2);
            Vector2 reach1 = pt1 + tan1 * (dist / 2);
            Vector2 reach2 = pt2 - tan2 * (dist / 2);
            float gap = Vector2.Distance(reach1, reach2);
            return gap / dist <= 0.0001 || gap < 0.25f;
        }

        /// <summary>
        /// "...a valid biarc solution contains only non-negative radii...Since A may be any point of the plane,
        /// there are an infinite amount of biarc solutions"
        /// -In the paper, structural continuity means tangent continuity
        /// (This is because we want a physically-meaningful route using this
        /// road segment). We call this the join point.
        /// </summary>
        /// <returns></returns>
        public static Tuple<CircularArc, CircularArc> GetPairGeometry(
            Vector2 pt1,
            Vector2 pt2,
            Vector2 tan1,
            Vector2 tan2)
        {
            // Both tangents are rotated together by 0, +1, -1, +2, -2, +3, -3, +4 and -4 degrees
            // in that order. The first rotation whose join point gives two arcs is returned. After
            // all nine fail, NoPairGeometryException is thrown.
            int[] angDeltasDegree = { 0, 1, -1, 2, -2, 3, -3, 4, -4 };
            foreach (int delta in angDeltasDegree)
            {
                double tan1Theta = Math.Atan2(tan1.Y, tan1.X);
                double tan2Theta = Math.Atan2(tan2.Y, tan2.X);
                double rotate = delta * Math.PI / 180.0;
                Vector2 placeholderTan1 = new Vector2(
                    (float)Math.Cos(tan1Theta + rotate),
                    (float)Math.Sin(tan1Theta + rotate)
                    );

                Vector2 placeholderTan2 = new Vector2(
                    (float)Math.Cos(tan2Theta + rotate),
                    (float)Math.Sin(tan2Theta + rotate)
                    );

                // The second tangent is negated so both directions passed in point from their
                // endpoint toward the region between the points. A null circle later makes
                // getJoinPoint fall back to the chord midpoint.
                Tuple<Vector2, float> joinRing = biarc_valid_control_circle(
                    pt1,
                    placeholderTan1,
                    pt2,
                    -placeholderTan2);

                Vector2 joinPoint = getJoinPoint(pt1, pt2, tan1, -tan2, joinRing);
                Tuple<CircularArc, CircularArc> geom = getGeometryGivenJoinPoint(pt1, pt2, placeholderTan1, placeholderTan2, joinPoint);
                if (geom != null)
                {
                    return geom;
                }
            }

            throw new NoPairGeometryException();
        }

        /// <summary>
        /// Finds the angles of pt1 and pt2 about the circle centre and brings them within 2*pi of
        /// each other. It then tries three angles: their mean, and mean plus or minus pi, the
        /// opposite side of the circle. Each candidate is scored by how far the unit directions
        /// from pt1 and pt2 toward it differ from tan1 and tan2, and the lowest total wins, earlier
        /// tries winning ties. Example: unit circle, pt1 at angle 0 and pt2 at pi/2 give candidates
        /// at pi/4 and at 5pi/4 (twice).
        /// </summary>
        private static Vector2 getJoinPoint(Vector2 pt1, Vector2 pt2, Vector2 tan1, Vector2 tan2, Tuple<Vector2, float> joinRing)
        {
            if (joinRing == null)
            {
                // Without a circle, the chord midpoint serves as the join point.
                return (pt1 + pt2) / 2;
            }
            Vector2 center = joinRing.Item1;
            float radius = joinRing.Item2;

            Vector2 ccp1 = pt1 - center;

            double baseAng1 = Math.Atan2(
                ccp1.Y,
                ccp1.X);

            Vector2 ccp2 = pt2 - center;

            double baseAng2 = Math.Atan2(
                ccp2.Y,
                ccp2.X);

            while (baseAng2 - baseAng1 >= Math.PI * 2)
            {
                baseAng2 -= Math.PI * 2;
            }
            while (baseAng2 - baseAng1 <= -Math.PI * 2)
            {
                baseAng2 += Math.PI * 2;
            }

            double[] tries = new double[3];
            double[] errors = new double[3];
            Vector2[] results = new Vector2[3];
            tries[0] = (baseAng1 + baseAng2) / 2;
            tries[1] = (baseAng1 + MathHelper.TwoPi + baseAng2) / 2;
            tries[2] = (baseAng1 - MathHelper.TwoPi + baseAng2) / 2;

            for (int i = 0; i < tries.Length; i++)
            {
                results[i] = new Vector2(
                    center.X + radius * (float)Math.Cos(tries[i]),
                    center.Y + radius * (float)Math.Sin(tries[i])
                    );
                Vector2 dir1 = results[i] - pt1;
                Vector2 dir2 = results[i] - pt2;
                dir1.Normalize();
                dir2.Normalize();
                // Each term is the distance between two unit vectors, so it ranges from 0 for the
                // same direction to 2 for opposite directions.
                errors[i] = Vector2.Distance(tan1, dir1) + Vector2.Distance(tan2, dir2);
            }
            double bestAng2Try = double.MinValue; // Could be positive or negative...
            double bestAng2Error = double.MaxValue;
            for (int i = 0; i < tries.Length; i++)
            {
                if (errors[i] < bestAng2Error)
                {
                    bestAng2Try = tries[i];
                    bestAng2Error = errors[i];
                }
            }

            while (bestAng2Try < -MathHelper.Pi)
            {
                bestAng2Try += MathHelper.TwoPi;
            }
            while (bestAng2Try > MathHelper.Pi)
            {
                bestAng2Try -= MathHelper.TwoPi;
            }
            return new Vector2(
                    center.X + radius * (float)Math.Cos(bestAng2Try),
                    center.Y + radius * (float)Math.Sin(bestAng2Try)
                    );
        }

        /// <summary>
        /// Given the join point, each arc's tangent at that point comes from the two arc centres.
        /// Their normals at the join are aligned and averaged, and the perpendicular of the average
        /// becomes one shared tangent direction at the join. Each arc's control point is where its
        /// endpoint tangent line meets that shared tangent line. Null is returned whenever a needed
        /// pair of lines has no intersection.
        /// </summary>
        private static Tuple<CircularArc, CircularArc> getGeometryGivenJoinPoint(
            Vector2 pt1,
            Vector2 pt2,
            Vector2 tan1_adj,
            Vector2 tan2_adj,
            Vector2 joinPoint
            )
        {
            Vector2 midpt1 = (pt1 + joinPoint)/2;
            Vector2 dirPt1JoinPt = joinPoint - pt1;
            // GetIntersectionOfPoints is called with two points on each line, whereas
            // GetIntersectionOfLines below takes a point and a direction.
            Vector2 dirPt1JoinPtPerpendicular = new Vector2(dirPt1JoinPt.Y, -dirPt1JoinPt.X);
            // Each arc's centre is where the normal at its end point meets the bisector of the
            // chord to the join point, so a circle about it passes through both points.
            Vector2? arc1Center = MyMath.GetIntersectionOfPoints(pt1, 
                pt1 + new Vector2(tan1_adj.Y, -tan1_adj.X), 
                midpt1, 
                midpt1 + dirPt1JoinPtPerpendicular);

            Vector2 midpt2 = (pt2 + joinPoint) / 2;
            Vector2 dirPt2JoinPt = joinPoint - pt2;
            Vector2 dirPt2JoinPtPerpendicular = new Vector2(dirPt2JoinPt.Y, -dirPt2JoinPt.X);
            Vector2? arc2Center = MyMath.GetIntersectionOfPoints(pt2,
                pt2 + new Vector2(tan2_adj.Y, -tan2_adj.X),
                midpt2,
                midpt2 + dirPt2JoinPtPerpendicular);

            if (arc1Center == null || arc2Center == null)
            {
                return null;
            }

            Vector2 normalAtJoin1 = joinPoint - arc1Center.Value;
            Vector2 normalAtJoin2 = joinPoint - arc2Center.Value;

            normalAtJoin1.Normalize();
            normalAtJoin2.Normalize();

            // idea: flip normalAtJoin2
            if (Vector2.Distance(normalAtJoin1, -normalAtJoin2) < Vector2.Distance(normalAtJoin1, normalAtJoin2))
            {
                normalAtJoin2 = -normalAtJoin2;
            }

            Vector2 normalAvg = (normalAtJoin1 + normalAtJoin2)/2;
            normalAvg.Normalize();

            Vector2 tanAvg = new Vector2(
                normalAvg.Y,
                -normalAvg.X);

            // Each control point is the meeting point of the arc's two end tangents, the same
            // construction the segment constructors use.
            Vector2? arc1Ccp = MyMath.GetIntersectionOfLines(pt1, 
                tan1_adj, 
                joinPoint, 
                tanAvg);

            Vector2? arc2Ccp = MyMath.GetIntersectionOfLines(joinPoint, 
                tanAvg, 
                pt2, 
                tan2_adj);

            if (arc1Ccp == null || arc2Ccp == null)
            {
                return null;
            }

            // The first arc runs from pt1 to the join point and the second from the join point to
            // pt2, so the pair is continuous at the join.
            CircularArc ret1 = new CircularArc();
            ret1.Coord1 = pt1;
            ret1.Coord2 = joinPoint;
            ret1.CurvatureCtrlPt = arc1Ccp.Value;

            CircularArc ret2 = new CircularArc();
            ret2.Coord1 = joinPoint;
            ret2.Coord2 = pt2;
            ret2.CurvatureCtrlPt = arc2Ccp.Value;

            return new Tuple<CircularArc, CircularArc>(ret1, ret2);
        }

        /// <summary>
        /// Returns the center and radius of the circle on which the join point is looked for,
        /// or null if there is none.
        /// </summary>
        private static Tuple<Vector2, float> biarc_valid_control_circle(
            Vector2 p1, Vector2 t1, Vector2 p2, Vector2 t2)
        {
            Vector2 a = p2 - p1;
            Vector2 b = (p2 + t2*-100) - (p1 + t1*100);
            Vector2 a_center = p1 + a * 0.5f;
            Vector2 b_center = (p1 + t1*100) + b * 0.5f;
            Vector2? center = MyMath.GetIntersectionOfLines(a_center, new Vector2(a.Y, -a.X), b_center, new Vector2(b.Y, -b.X));
            float radius = 0;
            if (center == null)
            {
                return null;
            }
            radius = (p1 - center.Value).Length();

            return new Tuple<Vector2, float>(center.Value, radius);
        }

        public LaneSegListInRoadSeg LaneSegments
        {
            get
            {
                return _laneSegments;
            }
            set
            {
                // The list and every LaneSeg in it are pointed back at this segment before being
                // stored. The geometry refresh then gives each lane a CurveCompensatedLength for
                // this arc.
                value.MyRoadSeg = this;                
                foreach (LaneSeg ls in value)
                {
                    ls.RoadSeg = this;
                }                
                _laneSegments = value;
                UpdateRenderingGeometry();
            }
        }

        /// <summary>
        /// Road or Intersection. It decides draggable points, pavement shoulders, marking styles,
        /// the linking rules and whether endpoint crossings are regenerated.
        /// </summary>
        public IVehicleRouter ParentRouter { get; set; }

        private List<IContextItem> _contextItems;
        private IContextItem _contextItems_parent;
        /// <summary>
        /// Menu items are cached and rebuilt only when the parent label, which embeds the ID and
        /// hover/selection status, no longer matches. Without a UI manager the previous list is
        /// returned, or null if none was ever built.
        /// </summary>
        public override IEnumerable<IContextItem> ContextItems
        {
            get
            {
                if (MyUIManager.Instance != null)
                {
                    if (_contextItems == null || _contextItems_parent.Text != $"Road seg {ID} ({hoveredSelectedString()})")
                    {
                        regenerateContextItems();
                    }
                }

                return _contextItems;
            }
        }

        /// <summary>
        /// Builds one parent item labelled with the ID and status. Its drop-down always holds Info
        /// and Trigger, and also Clone reverse when the segment belongs to a Road.
        /// </summary>
        private void regenerateContextItems()
        {
            _contextItems = new List<IContextItem>();
            _contextItems_parent = MyUIManager.Instance?.NewContextItem("_");
            _contextItems_parent.Text = string.Format("Road seg {0} ({1})", ID, hoveredSelectedString());

            IContextItem info = MyUIManager.Instance?.NewContextItem();
            info.Text = "Info";
            info.Click += roadSegInfoMenuItem_Click;
            _contextItems_parent.AddDropDownItem(info);

            IContextItem trigger = MyUIManager.Instance?.NewContextItem();
            trigger.Text = "Trigger";
            trigger.Click += roadSegTriggerMenuItem_Click;
            _contextItems_parent.AddDropDownItem(trigger);

            if (this.ParentRouter is Road)
            {
                IContextItem cloneReverse = MyUIManager.Instance?.NewContextItem();
                cloneReverse.Text = "Clone reverse";
                cloneReverse.Click += roadSegCloneReverseMenuItem_Click;
                _contextItems_parent.AddDropDownItem(cloneReverse);
            }

            _contextItems.Add(_contextItems_parent);
        }

        /// <summary>
        /// Returns an empty string when the segment is neither selected nor hovered, so the label
        /// reads, for example, "Road seg 5 ()".
        /// </summary>
        private string hoveredSelectedString()
        {
            if (this.IsSelected && this.City.ClosestHoveredObject == this)
            {
                return "selected, hovered";
            }
            else if (this.IsSelected)
            {
                return "selected";
            }
            else if (this.City.ClosestHoveredObject == this)
            {
                return "hovered";
            }
            return "";
        }

        private void roadSegTriggerMenuItem_Click(object sender, EventArgs e)
        {
            DebugTrigger = true;
        }

        /// <summary>
        /// Gathers diagnostic lines (endpoints, angles, tangents, both geometries and parent router
        /// details) and shows them through Game1.ShowText. The crossing line casts ParentRouter to
        /// Intersection, so it expects any segment that has a Crossing to belong to one.
        /// </summary>
        protected void roadSegInfoMenuItem_Click(object sender, EventArgs e)
        {
            List<string> text = new List<string>();
            text.Add(string.Format("RoadSeg ID: {0}", ID));
            text.Add(string.Format("EndpointA: {0}", EndpointA));
            text.Add(string.Format("EndpointB: {0}", EndpointB));
            text.Add(string.Format("Start angle: {0}", StartAngle));
            text.Add(string.Format("End angle: {0}", EndAngle));
            text.Add(string.Format("Start tan: {0}", TanStart));
            text.Add(string.Format("End tan: {0}", TanEnd));
            text.Add(string.Format("Editing geom: {0}", editingGeom));
            text.Add(string.Format("Rendering geom: {0}", renderingGeom));
            text.Add(string.Format("IsMain: {0}", IsMain));
            if (Crossing != null)
            {
                text.Add(string.Format("{0}", (ParentRouter as Intersection).DistanceInRotationalOrder(Crossing.Src, Crossing.Dest)));
            }
            text.Add("");
            text.Add("Parent router:");
            if (ParentRouter is Road)
            {
                text.Add("Type: road");
                Road r = ParentRouter as Road;
                text.Add(string.Format("Segment count: {0}", r.Segments.Count));
            }
            else if (ParentRouter is Intersection)
            {
                text.Add("Type: intersection");
                Intersection i = ParentRouter as Intersection;
                text.Add(string.Format("Crossings count: {0}", i.Crossings.Count));
                text.Add(string.Format("Controller: {0}", i.Controller));
            }
            Game1.ShowText(text.ToArray());
        }

        /// <summary>
        /// CloneReverse swaps the start and end angles, so the copy runs the opposite way along the
        /// same circle. The copy joins the parent road only through the history action: Redo adds
        /// it to Segments and Undo removes it.
        /// </summary>
        private void roadSegCloneReverseMenuItem_Click(object sender, EventArgs e)
        {
            RoadSeg rs = this;
            RoadSeg cloned = rs.CloneReverse();
            Road tempRoad = rs.ParentRouter as Road;
            HistoryAction action = new HistoryAction();
            action.Description = string.Format("Clone reverse of road seg, ID {0}", rs.ID);

            action.Redo = () => { tempRoad.Segments.Add(cloned); };
            action.Undo = () => { tempRoad.Segments.Remove(cloned); };

            City.History.TakeAction(action);
        }

        /// <summary>
        /// A vehicle with a lane change in progress is drawn only from its controlling lane
        /// segment. Any other vehicle is drawn from each queue it is found in.
        /// </summary>
        public void DrawVehicles(VertexManager mgr, CarManager carMgr, bool drawAccelMarker)
        {
            foreach (LaneSeg ls in LaneSegments)
            {
                foreach (Vehicle car in ls.Queue)
                {
                    if (!(car.State.LaneChange != null && car.State.ControllingLs != ls))
                    {
                        car.Draw(mgr, carMgr, drawAccelMarker);
                    }
                }
            }
        }

        
        public SignalPhase Phase { get; set; }

        /// <summary>
        /// Draws one arc per lane at the lane's centre, coloured by Phase. Segments with no lanes
        /// inside an intersection, and any Phase other than the four listed, draw nothing.
        /// </summary>
        public void DrawSignalPhases(VertexManager userVertices)
        {
            if (this.Attributes.NumWithinIntersection == 0)
            {
                // Theoretically no drawing necessary.
                return;
            }
            foreach (LaneSeg ls in this.LaneSegments)
            {
                if (Phase == SignalPhase.Red)
                {
                    drawSignalLine(userVertices, Color.Red, ls.Center);
                }
                else if (Phase == SignalPhase.Yellow)
                {
                    drawSignalLine(userVertices, Color.Yellow, ls.Center);
                }
                else if (Phase == SignalPhase.Green)
                {
                    drawSignalLine(userVertices, Color.Green, ls.Center);
                }
                else if (Phase == SignalPhase.Blue)
                {
                    drawSignalLine(userVertices, Color.Blue, ls.Center);
                }
            }
        }

        #region substantive methods
        #region geometry methods
        #region getters
        /// <summary>
        /// Between zero and 2pi, 0 being pointing east. Clockwise because y is down and x is right.
        /// </summary>
        public double StartAngle
        {
            get
            {
                return renderingGeom.StartAngle;
            }
        }

        /// <summary>
        /// Between zero and 2pi, 0 being pointing east. Clockwise because y is down and x is right.
        /// </summary>
        public double EndAngle
        {
            get
            {
                return renderingGeom.EndAngle;
            }
        }

        public Vector2 Center
        {
            get
            {
                return renderingGeom.Center;
            }
        }

        public double Radius
        {
            get
            {
                return renderingGeom.Radius;
            }
        }

        #endregion getters

        /// <summary>
        /// Registers the segment as changed with the city, then re-derives the arc. Each lane's
        /// length is scaled by its offset radius over the reference radius. With Radius 50, Length
        /// 100 and lane centre 3.5: Direction 1 gives (50-3.5)/50*100 = 93, and Direction -1 gives
        /// 107.
        /// </summary>
        public void UpdateRenderingGeometry()
        {
            if (City != null)
            {
                City.RoadChanges.ModifiedRoadSegs.Add(this);
            }
            renderingGeom = editingGeom.GetRenderingGeom();
            if (LaneSegments != null)
            {
                foreach (LaneSeg ls in LaneSegments)
                {
                    double compensation = (Radius - Direction * ls.Center) / Radius;
                    ls.CurveCompensatedLength = compensation * this.Length;
                }
            }
            NeedsRedraw = true;
            // A zero radius marks the cached bounding sphere as stale, so MySphere rebuilds it on
            // its next read.
            _sphere.Radius = 0;

            if (rsNode != null)
            {
                setNodeAttributes();
            }
        }

        /// <summary>
        /// Tests whether a ground point lies on the pavement ring. The radial band is Radius to
        /// Radius+width for Direction 1, and Radius-width to Radius for Direction -1. The width is
        /// SelectableWidthInIntersection when set, otherwise PavementWidth. The angular test then
        /// shifts the point's atan2 angle by whole turns toward the StartAngle-EndAngle span and
        /// requires it to lie strictly between them.
        /// </summary>
        private bool isHoverHelper(Vector2 position2d)
        {
            // Deal with radii
            double radius_inner, radius_outer;
            float width_road = Attributes.SelectableWidthInIntersection ?? Attributes.PavementWidth;
            if (Direction == 1)
            {
                radius_inner = this.Radius;
            }
            else if (Direction == -1)
            {
                radius_inner = this.Radius - width_road;
            }
            else
            {
                throw new Exception("Direction should only be 1 or -1");
            }
            if (Vector2.Distance(position2d, Center) < radius_inner)
            {
                return false;
            }

            radius_outer = radius_inner + width_road;
            if (Vector2.Distance(position2d, Center) > radius_outer)
            {
                return false;
            }


            // Deal with theta
            float dx = position2d.X - Center.X;
            float theta_theirs = (float)Math.Atan2(position2d.Y - Center.Y, dx);

            // Example with StartAngle 0.5 and EndAngle 5.0: a point at -1.0 is raised to 5.28
            // here, then lowered back to -1.0 below, and ends outside both strict checks. A point
            // at 2.0 stops in the second loop and passes the second check.
            while (theta_theirs < StartAngle)
            {
                if (theta_theirs >= EndAngle)
                {
                    // You're in the arc.
                    break;
                }

                theta_theirs += (float)Math.PI * 2;
            }

            while (theta_theirs > StartAngle)
            {
                if (theta_theirs <= EndAngle)
                {
                    // You're in the arc.
                    break;
                }

                theta_theirs -= (float)Math.PI * 2;
            }

            if (theta_theirs < StartAngle && theta_theirs > EndAngle)
            {
                // Hovering...
                return true;
            }
            if (theta_theirs > StartAngle && theta_theirs < EndAngle)
            {
                // Hovering...
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tangent vector pointing backward off of position A.
        /// </summary>
        public Vector2 TanStart
        {
            get
            {
                // The unit tangent at distance 0, at the StartAngle end, pointing in the direction
                // of increasing distance along the segment.
                return Tan(0);
            }
        }

        /// <summary>
        /// Tangent vector pointing outward off of position B.
        /// </summary>
        public Vector2 TanEnd
        {
            get
            {
                // The unit tangent at distance Length, at the EndAngle end, pointing in the
                // direction of increasing distance.
                return Tan(Length);
            }
        }

        /// <summary>
        /// Rotates the tangent (x, y) to (y, -x); for example, tangent (1,0) gives normal (0,-1).
        /// drawArrowsHelper relies on Direction times this normal pointing radially outward.
        /// </summary>
        public Vector2 Normal(double distOnSeg)
        {
            Vector2 tan = Tan(distOnSeg);
            return new Vector2(tan.Y, -tan.X);
        }
        

        /// <summary>
        /// The angle is interpolated linearly from StartAngle to EndAngle by distOnSeg/Length. With
        /// StartAngle 0, EndAngle pi/2 and radius 10, Length is about 15.71; distance 7.85 maps to
        /// pi/4, giving centre + (7.07, 7.07). Distances outside 0..Length are not clamped, so they
        /// land on the circle beyond the ends.
        /// </summary>
        public Vector2 BasicLocation(double distOnSeg)
        {
            double proportionAlongSegment = distOnSeg / Length;
            double correspondingAngle = StartAngle + proportionAlongSegment * (EndAngle - StartAngle);
            double x = renderingGeom.Center.X + renderingGeom.Radius * Math.Cos(correspondingAngle);
            double y = renderingGeom.Center.Y + renderingGeom.Radius * Math.Sin(correspondingAngle);
            return new Vector2((float)x, (float)y);
        }

        public Vector2 Tan(double distOnSeg)
        {
            Vector2 loc = BasicLocation(distOnSeg);
            float direction = (EndAngle < StartAngle ? -1 : 1);
            // The radial vector rotated by 90 degrees, then negated when the angle decreases along
            // the segment, so the tangent follows the direction of increasing distance.
            Vector2 tan = new Vector2(direction * -(loc.Y - renderingGeom.Center.Y), direction * (loc.X - renderingGeom.Center.X));
            tan.Normalize();
            return tan;
        }

        public Vector2 Coord1
        {
            get
            {
                return editingGeom.Coord1;
            }
        }

        public Vector2 Coord2
        {
            get
            {
                return editingGeom.Coord2;
            }
        }

        public Vector2 CurvatureCtrlPt
        {
            get
            {
                return editingGeom.CurvatureCtrlPt;
            }
        }
        #endregion geometry methods

        /// <summary>
        /// Tangents that are nearly identical in direction give the chord midpoint, as do tangent
        /// lines that do not intersect. Otherwise the tangent-line intersection is projected onto
        /// the chord's perpendicular bisector.
        /// </summary>
        public static Vector2 GetSnappedCurvatureCtrlPointFromCoordsAndTangents(Vector2 pt1, Vector2 tan1, Vector2 pt2, Vector2 tan2)
        {
            if (Vector2.DistanceSquared(tan1, tan2) < 0.00001f)
            {
                return snapToMidline((pt1 + pt2) / 2, pt1, pt2);
            }

            Vector2? sol = MyMath.GetIntersectionOfLines(pt1, tan1, pt2, tan2);
            if (sol.HasValue)
            {
                return snapToMidline(sol.Value, pt1, pt2);
            }
            // else
            return snapToMidline((pt1 + pt2) / 2, pt1, pt2);
        }

        /// <summary>
        /// From http://geomalgorithms.com/a05-_intersect-1.html section 8
        /// </summary>
        /// <param name="pt1"></param>
        /// <param name="tan1"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        public static Vector2? GetCcpFromCoordsAndTanStart(Vector2 pt1, Vector2 tan1, Vector2 pt2)
        {
            // The start tangent line is intersected with the chord's perpendicular bisector. For
            // pt1 (0,0), tan1 (0,1) and pt2 (10,10), the bisector is x+y = 10 and the tangent line
            // is x = 0, so the result is (0,10). The two lines are parallel when tan1 is
            // perpendicular to the chord.
            Vector2 arrow = pt2 - pt1;
            Vector2 midpt = (pt1 + pt2)/2;
            Vector2 perpArrow = new Vector2(-arrow.Y, arrow.X);

            return MyMath.GetIntersectionOfLines(pt1, tan1, midpt, perpArrow);
        }

        /// <summary>
        /// +- 1 - based on whether theta increases or decreases as you drive down the road (clockwise/counterclockwise),
        /// based on the start and end angles of the rendering geometry.
        /// direction +1 = driving in the default (clockwise) direction, where driving reverse at the same place is -1
        /// </summary>
        public int Direction
        {
            get
            {
                // Equal start and end angles count as +1.
                if (StartAngle > EndAngle)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// A lane and the distance along it found by GetLaneAndDist. LocationError is the gap
        /// between the queried point and the lane point at that distance.
        /// </summary>
        public class LaneAndDistResult
        {
            public LaneAndDistResult(LaneSeg minSeg, double minDist, float minError, Vector2 actualLocation)
            {
                LaneSegment = minSeg;
                DistOnSeg = minDist;
                LocationError = minError;
                ActualLocation = actualLocation;
            }

            public LaneSeg LaneSegment { get; private set; }

            public double DistOnSeg { get; private set; }

            public float LocationError { get; private set; }

            public Vector2 ActualLocation { get; private set; }

            public double BasicDist
            {
                get {
                    // Converts a distance on the lane's compensated length back to the reference
                    // arc. For example, 46.5 on a lane of compensated length 93, in a segment 100
                    // long, gives 50.
                    return DistOnSeg*LaneSegment.RoadSeg.Length / LaneSegment.CurveCompensatedLength;
                }
            }
        }

        /// <summary>
        /// http://stackoverflow.com/questions/5597218/critical-point-minimal-distance-on-a-spline-to-a-point
        /// </summary>
        /// <param name="location"></param>
        /// <returns>null if no lane seg matches.</returns>
        public LaneAndDistResult GetLaneAndDist(Vector2 location)
        {
            // Each lane is treated as a concentric arc of radius Radius - Direction*center,
            // matching how UpdateRenderingGeometry scales CurveCompensatedLength. The point's
            // signed angle from StartAngle, wrapped to [-pi, pi], times that radius gives the
            // distance along the lane. Lanes where this lies more than 0.5 before the start or
            // past the end are skipped, and the nearest remaining lane point wins. Null is
            // returned when no lane qualifies, including when there are no lanes.
            double[] radii = new double[LaneSegments.Count];

            for (int i = 0; i < LaneSegments.Count; i++)
            {
                radii[i] = Radius - Direction * LaneSegments[i].Center;
            }

            double atan2 = Math.Atan2(location.Y - Center.Y, location.X - Center.X);
            double distTheta = Direction * (atan2 - StartAngle);

            while (distTheta > Math.PI)
            {
                distTheta -= Math.PI*2;
            }
            while (distTheta < -Math.PI)
            {
                distTheta += Math.PI * 2;
            }

            double[] distsTheta = new double[radii.Length];
            for (int i = 0; i < LaneSegments.Count; i++)
            {
                // Example: Radius 50, Direction 1 and lane centre 3.5 give a lane radius of 46.5,
                // so a point 0.5 radians past the start lies 23.25 along that lane.
                distsTheta[i] = distTheta * radii[i];
            }

            // Now that we have some distances?
            float minErrorInUnits = float.MaxValue;
            LaneSeg minSeg = null;
            double minDist = double.MaxValue;
            // NaN until a lane qualifies; the result is returned only when minSeg was found, so
            // this value never leaves the method.
            Vector2 actualPoint = new Vector2(float.NaN, float.NaN);
            
            for (int i = 0; i < LaneSegments.Count; i++)
            {
                if (distsTheta[i] < -0.5)
                {
                    continue;
                }
                if (distsTheta[i] > LaneSegments[i].CurveCompensatedLength + 0.5)
                {
                    continue;
                }
                Vector2 test = LaneSegments[i].GetLocation(distsTheta[i]);
                float dist = Vector2.Distance(location, test);
                if (dist < minErrorInUnits)
                {
                    minErrorInUnits = dist;
                    minSeg = LaneSegments[i];
                    minDist = distsTheta[i];
                    actualPoint = test;
                }
            }

            if (minSeg == null)
            {
                return null;
            }
            return new LaneAndDistResult(minSeg, minDist, minErrorInUnits, actualPoint);
        }

        public double Length
        {
            get
            {
                // Radius times the swept angle, for example 50 * 2 = 100. The result is the same
                // whichever way the segment runs.
                return Radius * Math.Abs(this.StartAngle - this.EndAngle);
            }
        }
        #endregion substantive methods
        #region inherited methods
        #region "drawing" methods
        protected void drawSignalLine(VertexManager userVertices, Color color, float laneCenter)
        {
            // Each lane's centre offset is applied toward or away from the circle centre by
            // Direction, the same way as for lane radii elsewhere.
            double radiusSignal = this.Radius - Direction * laneCenter + width_SignalLine/2;
            userVertices.Add(ShapeHelper.Arc(this.Center, radiusSignal, this.StartAngle, this.EndAngle, color, width_SignalLine, elevation_SignalLine));
        }

        public static Color PavementColor
        {
            get
            {
                return Color.FromNonPremultiplied(50, 50, 50, 255);
            }
        }

        /// <summary>
        /// Pavement is added before the markings, both between StartVertexGen and EndVertexGen for
        /// this segment. The markings' greater elevation keeps them visible above the pavement.
        /// </summary>
        public void DrawInRoad(VertexManager staticVertices)
        {
            staticVertices.StartVertexGen(this);
            drawPavementShape(staticVertices, ElevationPavement, PavementColor, true);
            drawPavementMarkings(staticVertices);
            staticVertices.EndVertexGen(this);
        }

        public override void DrawHovered(VertexManager userVertices)
        {
            // The colour is lighter when the hovered segment is also selected.
            Color color = this.IsSelected ? Color.LightSlateGray : Color.SlateGray;
            DrawHoveredOrSelected(userVertices, color);
        }

        public override void DrawSelected(VertexManager userVertices)
        {
            DrawHoveredOrSelected(userVertices, Color.DarkSlateGray);
        }

        public void DrawHoveredOrSelected(VertexManager userVertices, Color indicatorColor)
        {
            // Road segments highlight the whole pavement including shoulders, intersection
            // segments only the lane area. Both kinds also show their lane connections.
            bool includeShoulders = this.ParentRouter is Road;
            drawPavementShape(userVertices, elevation_PavementSelectionIndicator, indicatorColor, includeShoulders);
            drawNextArrows(userVertices);
        }

        /// <summary>
        /// For every lane, a green arrow is drawn from 1.5 before its end to 1.5 into each next
        /// lane. A pink arrow is drawn for each previous lane, with its arguments in the reverse
        /// order to the green ones: from this lane's start toward the previous lane's end.
        /// </summary>
        private void drawNextArrows(VertexManager vertices)
        {
            foreach (LaneSeg ls in LaneSegments)
            {
                foreach (LaneSeg other in ls.NextList)
                {
                    Vector2 start = ls.GetLocation(ls.CurveCompensatedLength - 1.5);
                    Vector2 end = other.GetLocation(1.5);
                    vertices.Add(ShapeHelper.Arrow(start, end, 0.5f, Color.LightGreen, width_NextArrows, elevation_NextArrows));
                }

                foreach (LaneSeg other in ls.PrevList)
                {
                    Vector2 start = other.GetLocation(other.CurveCompensatedLength - 1.5);
                    Vector2 end = ls.GetLocation(1.5);
                    vertices.Add(ShapeHelper.Arrow(end, start, 0.5f, Color.Pink, width_NextArrows, elevation_NextArrows));
                }
            }
        }

        /// <summary>
        /// Offsets the reference radius outward for Direction 1 by the right edge, or inward for
        /// Direction -1 by the left edge. The start and end angles are passed in opposite orders
        /// for the two directions.
        /// </summary>
        private void drawPavementShape(VertexManager vertices, float elevation, Color color, bool includeShoulders)
        {
            double radius;
            float width = includeShoulders ? Attributes.PavementWidth : Attributes.LanesWidth;
            if (Direction == 1)
            {
                radius = this.Radius + (includeShoulders ? Attributes.PavementRightEdge : Attributes.LanesRightEdge);
                vertices.Add(ShapeHelper.Arc(this.Center, radius, this.EndAngle, this.StartAngle, color, width, elevation));
            }
            else if (Direction == -1)
            {
                radius = this.Radius - (includeShoulders ? Attributes.PavementLeftEdge : Attributes.LanesLeftEdge);
                vertices.Add(ShapeHelper.Arc(this.Center, radius, this.StartAngle, this.EndAngle, color, width, elevation));
            }
            else
            {
                throw new Exception("Direction should only be 1 or -1");
            }
        }

        /// <summary>
        /// No line is drawn for a zero-width outer shoulder, and road segments always get one. An
        /// intersection segment gets one only when either count returned by
        /// DistanceInRotationalOrder between its crossing's source and destination is 1, and its
        /// partition maps the source's last lane to the destination's last lane. Intersection
        /// segments need Crossing and Partition set here.
        /// </summary>
        private bool shouldDrawLineForShoulderOuter()
        {
            if (Attributes.ShoulderWidthOuter == 0)
            {
                // You don't need to draw anything for 0 width
                return false;
            }
            else if (this.ParentRouter is Road)
            {
                return true;
            }
            
            Tuple<int, int> distClockwise = (this.ParentRouter as Intersection).DistanceInRotationalOrder(this.Crossing.Src, this.Crossing.Dest);
            bool isLeftEdge = distClockwise.Item1 == 1 || distClockwise.Item2 == 1;

            // The last lane in each list is treated as outermost. Both lists must be non-empty.
            LaneSeg otherOutermost = this.Crossing.Dest.LaneSegments[this.Crossing.Dest.LaneSegments.Count - 1];
            LaneSeg myOutermost = this.Crossing.Src.LaneSegments[this.Crossing.Src.LaneSegments.Count - 1];

            bool isRoadEdge = this.Partition.To.Contains(otherOutermost) && this.Partition.From.Contains(myOutermost);

            return isRoadEdge && isLeftEdge;
        }

        /// <summary>
        /// Adds, in order: an inner yellow edge line; the outer shoulder line; a solid boundary and
        /// turn arrows for each left lane; dashed lines between adjacent inner lanes; a solid
        /// boundary and turn arrows for each right lane. Every radius is Radius + Direction*(lane
        /// offset + InnerMargin), so the same formulas work for both travel directions.
        /// </summary>
        private void drawPavementMarkings(VertexManager staticVertices)
        {
            bool isAYellowLineRoad = this.ParentRouter is Road;
            // An intersection segment counts as a yellow-line case when its first lane both comes
            // from and leads to lanes of index 0.
            bool isAYellowLineInt = this.ParentRouter is Intersection 
                && this.LaneSegments[0].NextList.FirstOrDefault()?.Index == 0
                && this.LaneSegments[0].PrevList.FirstOrDefault()?.Index == 0;
            if ((isAYellowLineRoad || isAYellowLineInt) && this.Attributes.ShoulderWidthInner != 0)
            {
                // Below: this.Direction determines whether it's inside or outside...
                double radius_barrierLeftShoulderInner = this.Radius + this.Direction * Attributes.InnerMargin;
                staticVertices.Add(ShapeHelper.Arc(
                            this.Center, radius_barrierLeftShoulderInner, this.StartAngle,
                            this.EndAngle, Color.Yellow, 0.05f, elevation_PavementMarkings));
            }


            if (shouldDrawLineForShoulderOuter())
            {
                double radius_barrierRightShoulderOuter = this.Radius + this.Direction * (Attributes.PavementWidth - Attributes.ShoulderWidthOuter);
                staticVertices.Add(ShapeHelper.Arc(
                            this.Center, radius_barrierRightShoulderOuter, this.StartAngle,
                            this.EndAngle, Color.White, 0.05f, elevation_PavementMarkings));
            }

            // NumLeft lanes...
            for (int i = 1; i <= Attributes.NumLeft; i++)
            {
                // A left lane line starts at i and goes up by 1

                // Solid line between lane inner portion (on outside of radius circle) and lane outer portion (on inside of radius circle)
                double radius_laneLineSolid = this.Radius + this.Direction * (i * Attributes.LaneWidth + Attributes.InnerMargin);
                // Example with Radius 50, Direction 1, InnerMargin 0.5 and LaneWidth 3: left lane
                // 1's solid line is at 50 + 3.5 = 53.5, and its arrows run at 50 + (0.75*3 + 0.5)
                // = 52.75.
                staticVertices.Add(ShapeHelper.Arc(this.Center, radius_laneLineSolid, this.StartAngle, this.EndAngle, Color.White, 0.05f, elevation_PavementMarkings));

                // Line for arrows should be at the center of the "lane that is to the cars' starboard (right side)"
                double radius_arrow = this.Radius + this.Direction * ((i-0.25f) * Attributes.LaneWidth + Attributes.InnerMargin);
                drawArrowsHelper(1, i, radius_arrow, staticVertices);
            }

            // NumStraight lanes...
            if (Attributes.NumWithinIntersection > 1)
            {
                // A segment with more than one lane within an intersection is expected to belong
                // to an Intersection, since the cast result is dereferenced directly.
                Intersection intersection = this.ParentRouter as Intersection;
                // The main segment of an uncontrolled intersection gets regular dashes between its
                // lanes. Other crossing segments get short, dense dashes only when the first
                // mapping includes a non-straight source lane; otherwise they get no dashes.
                if (intersection.Controller == null && IsMain)
                {
                    int numDashesCenteredLaneInInt = getNumMarks(LaneDirection.WithinIntersection, dashLengthRegular, dashSpacingRegular);
                    for (int i = 1; i < this.Attributes.NumWithinIntersection; i++)
                    {
                        double radius_laneLineDashed = this.Radius + this.Direction * (i * Attributes.LaneWidth + Attributes.InnerMargin);
                        drawDashedLineAtRadius(radius_laneLineDashed, numDashesCenteredLaneInInt, staticVertices);
                    }
                }
                else if (this.Crossing != null && this.Crossing.MapResults?.FirstOrDefault()?.From?.FirstOrDefault(ls => ls.Info.Direction != LaneDirection.Straight) != null)
                {
                    int numDashesCenteredLaneInInt = getNumMarks(LaneDirection.WithinIntersection, dashLengthShort, dashSpacingShort);
                    for (int i = 1; i < this.Attributes.NumWithinIntersection; i++)
                    {
                        double radius_laneLineDashed = this.Radius + this.Direction * (i * Attributes.LaneWidth + Attributes.InnerMargin);
                        drawDashedLineAtRadius(radius_laneLineDashed, numDashesCenteredLaneInInt, staticVertices);
                    }
                }
            }
            else if (Attributes.NumStraight > 1)
            {
                // Dashed lines between straight lanes are offset past the NumLeft left-turn lanes,
                // with one fewer line than there are straight lanes.
                int numDashesCenteredLaneStraight = getNumMarks(LaneDirection.Straight, dashLengthRegular, dashSpacingRegular);
                for (int i = 1; i < this.Attributes.NumStraight; i++)
                {
                    double radius_laneLineDashed = this.Radius + this.Direction * ((Attributes.NumLeft + i) * Attributes.LaneWidth + Attributes.InnerMargin);
                    drawDashedLineAtRadius(radius_laneLineDashed, numDashesCenteredLaneStraight, staticVertices);
                }
            }

            // NumRight lanes...
            for (int i = 0; i < this.Attributes.NumRight; i++)
            {
                // Example: NumLeft 1 and NumStraight 2 put right lane 0's solid line at index 3,
                // radius 50 + (3*3 + 0.5) = 59.5 with the settings above, and its arrows at 50 +
                // (3.25*3 + 0.5) = 60.25.
                int i_adj = Attributes.NumLeft + Attributes.NumStraight + i; // since from left, NumLeft lanes goes around from the circle and NumStraight lanes go around

                // Solid line between lane inner portion (on outside of radius circle) and lane outer portion (on inside of radius circle)
                double radius_lineSolid = this.Radius + this.Direction * (i_adj * Attributes.LaneWidth + Attributes.InnerMargin);
                staticVertices.Add(ShapeHelper.Arc(this.Center, radius_lineSolid, this.StartAngle, this.EndAngle, Color.White, 0.05f, elevation_PavementMarkings));

                // Line for arrows should be at the center of the "lane that is to the cars' starboard (right side)"
                double radius_arrow = this.Radius + this.Direction * ((i_adj + 0.25f) * Attributes.LaneWidth + Attributes.InnerMargin);
                drawArrowsHelper(-1, i, radius_arrow, staticVertices);
            }
        }

        /// <summary>
        /// Places arrows from the far end backwards. The first is half a spacing from the end, and
        /// each later one is one spacing further back. Each arrow is a shaft 2 long along the
        /// tangent, then a stroke 1.5 sideways along the normal to the core, then two short head
        /// strokes. arrowDir puts the sideways part on opposite sides for 1 and -1.
        /// </summary>
        private void drawArrowsHelper(
            float arrowDir /** If -1, the arrow is flipped from what you'd expect (assuming the road is going from west to east and the y axis goes from north to south) */, 
            int lsIndex,
            double radiusArrow,
            VertexManager staticVertices)
        {
            float arrowLength = 2;    // How long from tip to "tail end"
            float arrowHeadLength = 1.5f;  // How far from the tip to the arrow midsection
            float arrowHeadHalfWidth = 0.3f;  // How far is the arrow head from the midsection point of the triangle

            int numArrows = (int) ((Length + 3) / arrowSpacingDesired);

            // When numArrows is 0 this float division gives infinity, but the loop below does not
            // run.
            float arrowSpacing = (float)Length / numArrows;
            float distFirstArrow = arrowSpacing / 2;

            for (int i = 0; i < numArrows; i++)
            {
                float distOnSeg = (float) Length - distFirstArrow - i * arrowSpacing;
                // Direction times Normal is the outward radial unit vector in both directions, so
                // this point lies on the circle of radius radiusArrow at the angle for distOnSeg.
                Vector2 point = this.Center + (float)radiusArrow * this.Direction * this.Normal(distOnSeg);
                Vector2 arrowHeadCenter = point + this.Tan(distOnSeg) * arrowLength;
                Vector2 core = arrowHeadCenter - this.Normal(distOnSeg) * arrowDir * arrowHeadLength;
                // arrowDir used because unlike the XNA shape for "T", the normal points backward n arrowDir=-1 (normally it points forward).
                Vector2 arrowHeadOnePoint = core + this.Normal(distOnSeg) * arrowDir * arrowHeadHalfWidth - this.Tan(distOnSeg) * arrowHeadHalfWidth;
                Vector2 arrowHeadTwoPoint = core + this.Normal(distOnSeg) * arrowDir * arrowHeadHalfWidth + this.Tan(distOnSeg) * arrowHeadHalfWidth;

                staticVertices.Add(ShapeHelper.LineCentered(point, arrowHeadCenter, Color.White, 0.05f, elevation_PavementMarkings));
                staticVertices.Add(ShapeHelper.LineCentered(arrowHeadCenter, core, Color.White, 0.05f, elevation_PavementMarkings));
                staticVertices.Add(ShapeHelper.LineCentered(core, arrowHeadOnePoint, Color.White, 0.05f, elevation_PavementMarkings));
                staticVertices.Add(ShapeHelper.LineCentered(core, arrowHeadTwoPoint, Color.White, 0.05f, elevation_PavementMarkings));
            }
        }
       
        /// <summary>
        /// Counts dashes from the lane with the middle index among lanes of the given direction, so
        /// every dashed line on the segment uses the same count. For indices 1 to 3 the middle is
        /// 2; a compensated length of 93 with regular spacing gives (93+3)/9 = 10. Min throws when
        /// no lane has that direction, and First throws when no lane has exactly the middle index.
        /// </summary>
        private int getNumMarks(LaneDirection dir1, float dashLength, float dashSpacing)
        {
            IEnumerable<LaneSeg> segs_dir1Arbitrary = this.LaneSegments.Where(ls => ls.Info.Direction == dir1);
            int min1 = segs_dir1Arbitrary.Min(ls => ls.Index);
            int max1 = segs_dir1Arbitrary.Max(ls => ls.Index);
            int mid1 = (min1 + max1) / 2;

            LaneSeg dir1Arbitrary = segs_dir1Arbitrary.First(ls => ls.Index == mid1);

            // This is just a way to define a "consistent order to evenly space dashes" for the road
            return (int)((dir1Arbitrary.CurveCompensatedLength + dashLength) / dashSpacing);
        }

        /// <summary>
        /// Splits the sweep into numMarks equal angular slots and draws a dash covering the first
        /// third of each, stepping in Direction. A sweep of 1.2 with 10 marks gives 0.12 per slot
        /// and 0.04 per dash. A numMarks of 0 draws nothing.
        /// </summary>
        private void drawDashedLineAtRadius(double radius_dashedLine, int numMarks, VertexManager staticVertices)
        {
            double totalAngleStraight = Math.Abs(this.StartAngle - this.EndAngle);
            double angleDelta = totalAngleStraight / numMarks;
            double angleDash = angleDelta*dashLengthRegular/dashSpacingRegular;
            double angular = this.StartAngle;

            for (int i = 1; i <= numMarks; i++)
            {
                staticVertices.Add(ShapeHelper.Arc(Center, radius_dashedLine, angular, angular + Direction * angleDash, Color.White, 0.05f, elevation_PavementMarkings));
                angular += Direction * angleDelta;
            }
        }
        #endregion "drawing" methods

        /// <summary>
        /// Built through the centre/radius/angle constructor, so the copy gets a new ID, a
        /// recomputed control point and freshly built lanes. Endpoints, ParentRouter and crossing
        /// data are not copied.
        /// </summary>
        internal RoadSeg CloneReverse()
        {
            return new RoadSeg(this.City, Center, Radius, EndAngle, StartAngle, Attributes);
        }

        public RoadSeg Clone()
        {
            return new RoadSeg(this.City, Center, Radius, StartAngle, EndAngle, Attributes);
        }

        public override string ToString()
        {
            return $"{nameof(RoadSeg)} {ID}";
        }

        /// <summary>
        /// Intersection segments cannot be dragged. A road segment returns a fresh list containing
        /// its start, end and curvature points, the transition points when selected, and an
        /// invisible low-priority point at the control point. That last point drags the whole
        /// segment while the segment is the hovered object. The four geometry points share the
        /// MoveStarted and MoveEnded handlers; transition points have their own.
        /// </summary>
        public override IEnumerable<EditPoint> DraggablePoints
        {
            get
            {
                if (ParentRouter is Intersection)
                {
                    return new List<EditPoint>();
                }

                List<EditPoint> ret = new List<EditPoint>();
                EditPoint asStart = new EditPoint(this.editingGeom.Coord1, UpdateCoord1);
                ret.Add(asStart);

                EditPoint asEnd = new EditPoint(this.editingGeom.Coord2, UpdateCoord2);
                ret.Add(asEnd);

                EditPoint asCtrl = new EditPoint(this.editingGeom.CurvatureCtrlPt, UpdateCurvature);
                ret.Add(asCtrl);

                if (IsSelected)
                {
                    addTransitionCreationPoints(ret);
                }

                EditPoint pointToMoveRoadSeg = new EditPoint(this.editingGeom.CurvatureCtrlPt, UpdateSegLocation);
                pointToMoveRoadSeg.Visible = false;
                pointToMoveRoadSeg.HoverTest = () => this.City.ClosestHoveredObject == this;
                pointToMoveRoadSeg.Priority = -1;
                ret.Add(pointToMoveRoadSeg);

                asStart.MoveStarted += MoveStarted;
                asEnd.MoveStarted += MoveStarted;
                asCtrl.MoveStarted += MoveStarted;
                pointToMoveRoadSeg.MoveStarted += MoveStarted;

                asStart.MoveEnded += MoveEnded;
                asEnd.MoveEnded += MoveEnded;
                asCtrl.MoveEnded += MoveEnded;
                pointToMoveRoadSeg.MoveEnded += MoveEnded;

                return ret;
            }
        }

        /// <summary>
        /// Adds one point for each fan neighbour whose Attributes differ from this segment's,
        /// offset 5 to the side of the shared end. The offset is taken along the neighbour's own
        /// tangent rotated by (y, -x). A neighbour with TanStart (1,0) puts the purple point at
        /// Coord2 + (0,-5). At the start, the offset is subtracted from Coord1.
        /// </summary>
        private void addTransitionCreationPoints(List<EditPoint> ret)
        {
            const int transitionWidth = 5; // Make 5 meters wide

            if (EndpointB is SegFan)
            {
                foreach (RoadSeg seg in (EndpointB as SegFan))
                {
                    if (seg.Attributes != Attributes)
                    {
                        Vector2 offset = new Vector2(seg.TanStart.Y, -seg.TanStart.X);
                        EditPoint transitionEnd = new EditPoint(this.editingGeom.Coord2 + offset * transitionWidth, creatingTransitionAtEnd_locationChanged);
                        transitionEnd.MoveStarted += creatingTransitionAtEnd_moveStarted;
                        transitionEnd.MoveEnded += creatingTransitionAtEnd_moveEnded;
                        transitionEnd.Color = Color.Purple;
                        ret.Add(transitionEnd);
                    }
                }
            }

            if (EndpointA is SegFan)
            {
                foreach (RoadSeg seg in (EndpointA as SegFan))
                {
                    if (seg.Attributes != Attributes)
                    {
                        Vector2 offset = new Vector2(seg.TanEnd.Y, -seg.TanEnd.X);
                        EditPoint transitionStart = new EditPoint(this.editingGeom.Coord1 - offset * transitionWidth, creatingTransitionAtStart_locationChanged);
                        transitionStart.MoveStarted += creatingTransitionAtStart_moveStarted;
                        transitionStart.MoveEnded += creatingTransitionAtStart_moveEnded;
                        transitionStart.Color = Color.Yellow;
                        ret.Add(transitionStart);
                    }
                }
            }
        }

        /// <summary>
        /// For each neighbour in a fan, this segment is removed from the neighbour's opposite fan.
        /// That fan end is set to null once it is empty, and the segment's own end is then cleared.
        /// Neighbours whose opposite end is not a SegFan are left unchanged.
        /// </summary>
        public void UnlinkAllFans()
        {
            if (EndpointA is SegFan)
            {
                foreach (RoadSeg rsOther in (EndpointA as SegFan))
                {
                    SegFan otherFan = rsOther.EndpointB as SegFan;
                    otherFan?.Remove(this);
                    if (otherFan?.Count == 0)
                    {
                        rsOther.EndpointB = null;
                    }
                }

                EndpointA = null;
            }

            if (EndpointB is SegFan)
            {
                foreach (RoadSeg rsOther in (EndpointB as SegFan))
                {
                    SegFan otherFan = rsOther.EndpointA as SegFan;
                    otherFan?.Remove(this);
                    if (otherFan?.Count == 0)
                    {
                        rsOther.EndpointA = null;
                    }
                }

                EndpointB = null;
            }
        }

        public void UnlinkAllLaneSegs()
        {
            // Links are gathered into a queue before any is removed, so NextList and PrevList are
            // not changed while they are being enumerated.
            Queue<Tuple<LaneSeg, LaneSeg>> queue = new Queue<Tuple<LaneSeg, LaneSeg>>();
            foreach (LaneSeg ls in LaneSegments)
            {
                foreach (LaneSeg next in ls.NextList)
                {
                    queue.Enqueue(new Tuple<LaneSeg, LaneSeg>(ls, next));
                }

                foreach (LaneSeg prev in ls.PrevList)
                {
                    queue.Enqueue(new Tuple<LaneSeg, LaneSeg>(prev, ls));
                }
            }

            while (queue.Count != 0)
            {
                Tuple<LaneSeg, LaneSeg> tuple = queue.Dequeue();
                LaneSeg.UnlinkFromTo(tuple.Item1, tuple.Item2);
            }
        }

        /// <summary>
        /// Removes only links from rs1's lanes to rs2's lanes. The forward lists of rs1 are checked
        /// first, then the backward lists of rs2, each collected before unlinking.
        /// </summary>
        public static void UnlinkAllLaneSegs(RoadSeg rs1, RoadSeg rs2)
        {
            Queue<Tuple<LaneSeg, LaneSeg>> queue = new Queue<Tuple<LaneSeg, LaneSeg>>();
            foreach (LaneSeg ls in rs1.LaneSegments)
            {
                foreach (LaneSeg next in ls.NextList)
                {
                    if (next.RoadSeg == rs2)
                    {
                        queue.Enqueue(new Tuple<LaneSeg, LaneSeg>(ls, next));
                    }
                }
            }

            while (queue.Count != 0)
            {
                Tuple<LaneSeg, LaneSeg> tuple = queue.Dequeue();
                LaneSeg.UnlinkFromTo(tuple.Item1, tuple.Item2);
            }

            foreach (LaneSeg ls in rs2.LaneSegments)
            {
                foreach (LaneSeg prev in ls.PrevList)
                {
                    if (prev.RoadSeg == rs1)
                    {
                        queue.Enqueue(new Tuple<LaneSeg, LaneSeg>(prev, ls));
                    }
                }
            }

            while (queue.Count != 0)
            {
                Tuple<LaneSeg, LaneSeg> tuple = queue.Dequeue();
                LaneSeg.UnlinkFromTo(tuple.Item1, tuple.Item2);
            }
        }

        private RoadAttributes attrSingleLane()
        {
            RoadAttributes ret = new RoadAttributes();
            ret.NumStraight = 1;
            ret.LaneWidth = 3; // meters
            return ret;
        }

        /// <summary>
        /// Snapshots taken when a transition drag starts: the fan being replaced and each
        /// neighbour's original endpoint. The undo action restores both.
        /// </summary>
        SegFan fanForHistoryActionCreation = null;
        Dictionary<RoadSeg, IRoadEndpoint> fanEndsForHistoryActionCreation = null;

        /// <summary>
        /// Replaces the fan at the start with a new Intersection. Each fan neighbour's B end is
        /// pointed at it and given a crossing into this segment with a WidthChangeMethod mapping.
        /// This segment's A end is then set to the intersection, which is added to the city.
        /// MoveStarted comes last so the drag that follows moves Coord1 from a snapshot taken after
        /// the rewiring.
        /// </summary>
        private void creatingTransitionAtStart_moveStarted()
        {
            fanForHistoryActionCreation = this.EndpointA as SegFan;
            fanEndsForHistoryActionCreation = fanForHistoryActionCreation.ToDictionary(stub => stub, stub => stub.EndpointB);

            Intersection trans = new Intersection(this.City);
            foreach (RoadSeg stub in (this.EndpointA as SegFan))
            {
                stub.EndpointB = trans;

                CrossingInfo crossingInfo = new CrossingInfo(this.City);
                crossingInfo.Src = stub;
                crossingInfo.Dest = this;
                crossingInfo.MappingMethod = new WidthChangeMethod();
                trans.AssociateRoads(crossingInfo, null);
            }
            this.EndpointA = trans;
            City.Intersections.Add(trans);

            this.MoveStarted();
        }

        /// <summary>
        /// Same as the start version, but for the B end: the intersection's crossings run from this
        /// segment into each neighbour, and the neighbours' A ends are pointed at it.
        /// </summary>
        private void creatingTransitionAtEnd_moveStarted()
        {
            // only need this for creating the history action
            fanForHistoryActionCreation = this.EndpointB as SegFan;
            fanEndsForHistoryActionCreation = fanForHistoryActionCreation.ToDictionary(seg => seg, seg => seg.EndpointA);

            Intersection trans = new Intersection(this.City);
            foreach (RoadSeg seg in (this.EndpointB as SegFan))
            {
                seg.EndpointA = trans;

                CrossingInfo crossingInfo = new CrossingInfo(this.City);
                crossingInfo.Src = this;
                crossingInfo.Dest = seg;
                crossingInfo.MappingMethod = new WidthChangeMethod();
                trans.AssociateRoads(crossingInfo, null);
            }
            this.EndpointB = trans;
            City.Intersections.Add(trans);

            this.MoveStarted();
        }

        /// <summary>
        /// Dragging a transition point moves the segment's start coordinate, opening room for the
        /// new intersection.
        /// </summary>
        private void creatingTransitionAtStart_locationChanged(object sender, EditPointEventArgs e)
        {
            this.UpdateCoord1(sender, e);
        }

        private void creatingTransitionAtEnd_locationChanged(object sender, EditPointEventArgs e)
        {
            this.UpdateCoord2(sender, e);
        }

        /// <summary>
        /// Builds a history action from the initGeometry snapshot and the current geometry. Both
        /// are captured before MoveEnded clears the snapshot. Redo reapplies the final geometry and
        /// then reattaches the intersection.
        /// </summary>
        private void creatingTransitionAtStart_moveEnded(object sender, EditPointEndMoveEventArgs e)
        {
            HistoryAction action = new HistoryAction();

            action.Description = $"Creating transition at start of road seg {ID}";
            CircularArc tempInitGeom = this.initGeometry;
            CircularArc tempFinalGeom = this.editingGeom.Clone();
            RoadSeg tempRoadSeg = this;
            Intersection tempIntersection = (this.EndpointA as Intersection);
            SegFan tempFan = fanForHistoryActionCreation;
            Dictionary<RoadSeg, IRoadEndpoint> tempFanEnds = fanEndsForHistoryActionCreation;

            action.Redo = () =>
            {
                tempRoadSeg.MoveStarted();
                tempRoadSeg.UpdateCoord1(null, new EditPointEventArgs(tempFinalGeom.Coord1));
                tempRoadSeg.UpdateCoord2(null, new EditPointEventArgs(tempFinalGeom.Coord2));
                tempRoadSeg.UpdateCurvature(null, new EditPointEventArgs(tempFinalGeom.CurvatureCtrlPt));
                tempRoadSeg.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                tempRoadSeg.EndpointA = tempIntersection;
                foreach (RoadSeg stub in tempFan)
                    stub.EndpointB = tempIntersection;
                tempRoadSeg.City.Intersections.Add(tempIntersection);
            };
            action.Undo = () =>
            {
                // Undo detaches the intersection and puts the fan back on this segment and the
                // neighbours' own ends before restoring the geometry.
                tempRoadSeg.City.Intersections.Remove(tempIntersection);
                tempRoadSeg.EndpointA = tempFan;
                foreach (KeyValuePair<RoadSeg, IRoadEndpoint> stubEnd in tempFanEnds)
                    stubEnd.Key.EndpointB = stubEnd.Value;
                tempRoadSeg.MoveStarted();
                tempRoadSeg.UpdateCoord1(null, new EditPointEventArgs(tempInitGeom.Coord1));
                tempRoadSeg.UpdateCoord2(null, new EditPointEventArgs(tempInitGeom.Coord2));
                tempRoadSeg.UpdateCurvature(null, new EditPointEventArgs(tempInitGeom.CurvatureCtrlPt));
                tempRoadSeg.MoveEnded(null, new EditPointEndMoveEventArgs(false));
            };

            City.History.UserTookAction(action);

            MoveEnded(null, new EditPointEndMoveEventArgs(false)); //IMPORTANT: this is also important so that the intersection is marked has hasend = false
        }

        private void creatingTransitionAtEnd_moveEnded(object sender, EditPointEndMoveEventArgs e)
        {
            HistoryAction action = new HistoryAction();

            action.Description = $"Creating transition at end of road seg {ID}";
            // The snapshot must be read here, before the MoveEnded call at the end of this method
            // sets initGeometry to null.
            CircularArc tempInitGeom = this.initGeometry;
            CircularArc tempFinalGeom = this.editingGeom.Clone();
            RoadSeg tempRoadSeg = this;
            Intersection tempIntersection = (this.EndpointB as Intersection);
            SegFan tempFan = fanForHistoryActionCreation;
            Dictionary<RoadSeg, IRoadEndpoint> tempFanEnds = fanEndsForHistoryActionCreation;

            action.Redo = () =>
            {
                tempRoadSeg.MoveStarted();
                tempRoadSeg.UpdateCoord1(null, new EditPointEventArgs(tempFinalGeom.Coord1));
                tempRoadSeg.UpdateCoord2(null, new EditPointEventArgs(tempFinalGeom.Coord2));
                tempRoadSeg.UpdateCurvature(null, new EditPointEventArgs(tempFinalGeom.CurvatureCtrlPt));
                tempRoadSeg.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                tempRoadSeg.EndpointB = tempIntersection;
                foreach (RoadSeg seg in tempFan)
                    seg.EndpointA = tempIntersection;
                tempRoadSeg.City.Intersections.Add(tempIntersection);
            };
            // Detaches the intersection, restores the fan and each neighbour's original A end,
            // then moves the geometry back.
            action.Undo = () =>
            {
                tempRoadSeg.City.Intersections.Remove(tempIntersection);
                tempRoadSeg.EndpointB = tempFan;
                foreach (KeyValuePair<RoadSeg, IRoadEndpoint> segEnd in tempFanEnds)
                    segEnd.Key.EndpointA = segEnd.Value;
                tempRoadSeg.MoveStarted();
                tempRoadSeg.UpdateCoord1(null, new EditPointEventArgs(tempInitGeom.Coord1));
                tempRoadSeg.UpdateCoord2(null, new EditPointEventArgs(tempInitGeom.Coord2));
                tempRoadSeg.UpdateCurvature(null, new EditPointEventArgs(tempInitGeom.CurvatureCtrlPt));
                tempRoadSeg.MoveEnded(null, new EditPointEndMoveEventArgs(false));
            };

            City.History.UserTookAction(action);

            MoveEnded(null, new EditPointEndMoveEventArgs(false)); //IMPORTANT: this is also important so that the intersection is marked has hasend = false
        }

        /// <summary>
        /// The geometry as it was at the last MoveStarted, and null after MoveEnded. UpdateCoord1,
        /// UpdateCoord2, UpdateSegLocation and MoveEnded read it, so they must run between those
        /// two calls.
        /// </summary>
        CircularArc initGeometry
        {
            get; set;
        }

        /// <summary>
        /// Read when drawing markings: an uncontrolled intersection's main segment gets regular
        /// lane dashes.
        /// </summary>
        public bool IsMain
        {
            get; set;
        }

        /// <summary>
        /// The crossing an intersection segment belongs to. Linking, info display and the shoulder
        /// and dash rules read it.
        /// </summary>
        public CrossingInfo Crossing
        {
            get; set;
        }

        /// <summary>
        /// Lane mapping of the crossing. Its From and To lists decide whether an intersection
        /// segment lies on the road's outer edge.
        /// </summary>
        public MapPartition Partition
        {
            get; set;
        }

        public void MoveStarted()
        {
            initGeometry = this.editingGeom.Clone();
        }

        public void MoveEnded(object sender, EditPointEndMoveEventArgs e)
        {
            // A road segment whose A end is a fan or open is registered as changed when its start
            // or control point moved. The block below does the same for the B end with the end
            // point.
            if (this.ParentRouter is Road && (this.EndpointA is SegFan || this.EndpointA == null) && (this.editingGeom.Coord1 != this.initGeometry.Coord1 || this.editingGeom.CurvatureCtrlPt != this.initGeometry.CurvatureCtrlPt))
            {
                this.City.RoadChanges.ModifiedRoadSegs.Add(this);
            }

            if (this.ParentRouter is Road && (this.EndpointB is SegFan || this.EndpointB == null) && (this.editingGeom.Coord2 != this.initGeometry.Coord2 || this.editingGeom.CurvatureCtrlPt != this.initGeometry.CurvatureCtrlPt))
            {
                this.City.RoadChanges.ModifiedRoadSegs.Add(this);
            }

            // Only user-requested moves that actually changed a point create history. Redo and
            // Undo replay through MoveStarted, the three updates and MoveEnded with UserRequested
            // false, so replaying never records a new action.
            if (e.UserRequested)
            {
                if (initGeometry.Coord1 != editingGeom.Coord1 || initGeometry.Coord2 != this.editingGeom.Coord2 || initGeometry.CurvatureCtrlPt != this.editingGeom.CurvatureCtrlPt)
                {
                    HistoryAction action = new HistoryAction();
                    action.Description = $"Changing geometry of road seg {this.ID}";
                    CircularArc tempInitGeom = this.initGeometry;
                    CircularArc tempFinalGeom = this.editingGeom.Clone();
                    RoadSeg tempRoadSeg = this;

                    action.Redo = () =>
                    {
                        tempRoadSeg.MoveStarted();
                        tempRoadSeg.UpdateCoord1(null, new EditPointEventArgs(tempFinalGeom.Coord1));
                        tempRoadSeg.UpdateCoord2(null, new EditPointEventArgs(tempFinalGeom.Coord2));
                        tempRoadSeg.UpdateCurvature(null, new EditPointEventArgs(tempFinalGeom.CurvatureCtrlPt));
                        tempRoadSeg.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                    };
                    action.Undo = () =>
                    {
                        tempRoadSeg.MoveStarted();
                        tempRoadSeg.UpdateCoord1(null, new EditPointEventArgs(tempInitGeom.Coord1));
                        tempRoadSeg.UpdateCoord2(null, new EditPointEventArgs(tempInitGeom.Coord2));
                        tempRoadSeg.UpdateCurvature(null, new EditPointEventArgs(tempInitGeom.CurvatureCtrlPt));
                        tempRoadSeg.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                    };

                    this.City?.History?.UserTookAction(action);
                }
            }

            initGeometry = null;
        }

        /// <summary>
        /// Does nothing when either segment belongs to an intersection, or when rs1's B end or
        /// rs2's A end is already something other than a fan. Otherwise each side gets a new SegFan
        /// or has the other added to its existing one, so the link is recorded in both directions.
        /// </summary>
        public static void LinkRoadSegsWithFanIfAppropriate(RoadSeg rs1, RoadSeg rs2)
        {
            if (rs1.ParentRouter is Intersection || rs2.ParentRouter is Intersection)
            {
                return;
            }

            bool canBeFan1 = rs1.EndpointB == null || (rs1.EndpointB is SegFan);
            bool canBeFan2 = rs2.EndpointA == null || (rs2.EndpointA is SegFan);
            
            if (canBeFan1 && canBeFan2)
            {
                // ARROW: 1 -> 2

                if (rs1.EndpointB == null)
                {
                    rs1.EndpointB = new SegFan(rs2);
                }
                else if (rs1.EndpointB is SegFan)
                {
                    (rs1.EndpointB as SegFan).Add(rs2);
                }
                    
                if (rs2.EndpointA == null)
                {
                    rs2.EndpointA = new SegFan(rs1);
                }
                else if (rs2.EndpointA is SegFan)
                {
                    (rs2.EndpointA as SegFan).Add(rs1);
                }
            }
        }

        public void UpdateCurvature(object sender, EditPointEventArgs e)
        {
            // The dragged location is projected onto the current chord's perpendicular bisector,
            // so only the control point's distance from the chord changes.
            editingGeom.CurvatureCtrlPt = snapToMidline(e.NewLocation, this.Coord1, this.Coord2);

            UpdateRenderingGeometry();
            updateEndpoints(false);
        }

        /// <summary>
        /// Moves the curvature control point onto the perpendicular bisector of pt1 and pt2.
        /// </summary>
        /// <param name="ccp"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        private static Vector2 snapToMidline(Vector2 ccp, Vector2 pt1, Vector2 pt2)
        {
            Vector2 arrow = pt2 - pt1;
            Vector2 perp = new Vector2(-arrow.Y, arrow.X);

            Vector2 midpoint = (pt1 + pt2) / 2;

            Vector2? closest = MyMath.GetIntersectionOfPoints(midpoint, midpoint + perp, ccp, ccp + arrow);

            if (closest.HasValue)
            {
                return closest.Value;
            }
            return midpoint;
        }

        /// <summary>
        /// Keeps the control point's distance from the chord midpoint while Coord1 moves, and picks
        /// the side nearer the old control point, so the bulge keeps its size and side. Example:
        /// Coord1 (0,0), Coord2 (10,0), control (5,2); dragging Coord1 to (2,0) gives midpoint
        /// (6,0) and candidates (6,2) and (6,-2). (6,2) is 1 away versus 4.12, so it is chosen. The
        /// midpoint uses the snapshot's Coord2, so MoveStarted must have run.
        /// </summary>
        public void UpdateCoord1(object sender, EditPointEventArgs e)
        {
            // SOLUTION (part 1/2)
            // http://math.stackexchange.com/questions/83990/line-equidistant-from-two-points
            // Midline:

            Vector2 midPoint = (e.NewLocation + this.initGeometry.Coord2) / 2;
            Vector2 arrowPoint = editingGeom.Coord2 - e.NewLocation;
            Vector2 perpArrow = new Vector2(-arrowPoint.Y, arrowPoint.X);

            perpArrow.Normalize();
            float oldMagnitude = Vector2.Distance((editingGeom.Coord1 + editingGeom.Coord2) / 2, editingGeom.CurvatureCtrlPt);

            // SOLUTION (part 2/2)
            // If the point hasn't changed (enough?) for it to cross the midline, then attempt to maintain the old one
            Vector2 newPointOne = midPoint + oldMagnitude * perpArrow;
            Vector2 newPointTwo = midPoint - oldMagnitude * perpArrow;
            float distToOne = Vector2.Distance(editingGeom.CurvatureCtrlPt, newPointOne);
            float distToTwo = Vector2.Distance(editingGeom.CurvatureCtrlPt, newPointTwo);

            if (distToOne < distToTwo)
            {
                editingGeom.CurvatureCtrlPt = newPointOne;
            }
            else
            {
                editingGeom.CurvatureCtrlPt = newPointTwo;
            }

            editingGeom.Coord1 = e.NewLocation;

            UpdateRenderingGeometry();
            updateEndpoints(false);
        }

        /// <summary>
        /// Mirror of UpdateCoord1 for the end point: the midpoint uses the snapshot's Coord1, and
        /// the control point keeps its old distance and side.
        /// </summary>
        public void UpdateCoord2(object sender, EditPointEventArgs e)
        {
            // Midline:

            Vector2 midPoint = (e.NewLocation + this.initGeometry.Coord1) / 2;
            Vector2 arrowPoint = editingGeom.Coord1 - e.NewLocation;
            Vector2 perpArrow = new Vector2(-arrowPoint.Y, arrowPoint.X);

            perpArrow.Normalize();

            float oldMagnitude = Vector2.Distance((editingGeom.Coord1 + editingGeom.Coord2) / 2, editingGeom.CurvatureCtrlPt);

            Vector2 newPointOne = midPoint + oldMagnitude * perpArrow;
            Vector2 newPointTwo = midPoint - oldMagnitude * perpArrow;
            float distToOne = Vector2.Distance(editingGeom.CurvatureCtrlPt, newPointOne);
            float distToTwo = Vector2.Distance(editingGeom.CurvatureCtrlPt, newPointTwo);

            if (distToOne < distToTwo)
            {
                editingGeom.CurvatureCtrlPt = newPointOne;
            }
            else
            {
                editingGeom.CurvatureCtrlPt = newPointTwo;
            }
            editingGeom.Coord2 = e.NewLocation;
            UpdateRenderingGeometry();
            updateEndpoints(false);
        }

        private void updateEndpoints(bool attrChanged)
        {
            attrChanged = true;

            // Only segments owned by a Road push changes to their endpoints.
            if (this.ParentRouter == null || !(this.ParentRouter is Road)) {
                return;
            }

            if (EndpointA != null) { if (attrChanged) EndpointA.RegenerateCrossingsFromThisToSeg(this); else EndpointA.RecalculateCrossingSegs(this); }
            if (EndpointB != null) { if (attrChanged) EndpointB.RegenerateCrossingsFromSegToThis(this); else EndpointB.RecalculateCrossingSegs(this); }
        }

        /// <summary>
        /// All three points are shifted by how far the control point has moved from the snapshot,
        /// not from its current position, so repeated drag events do not add up. A snapshot control
        /// point of (5,2) dragged to (8,6) moves every point by (3,4).
        /// </summary>
        public void UpdateSegLocation(object sender, EditPointEventArgs e)
        {
            Vector2 ccpDelta = e.NewLocation - initGeometry.CurvatureCtrlPt;
            
            editingGeom.Coord1 = initGeometry.Coord1 + ccpDelta;
            editingGeom.Coord2 = initGeometry.Coord2 + ccpDelta;
            editingGeom.CurvatureCtrlPt = initGeometry.CurvatureCtrlPt + ccpDelta;
            UpdateRenderingGeometry();
            updateEndpoints(false);
        }

        /// <summary>
        /// Accepts points whose angle about the centre lies within the span of StartAngle and
        /// EndAngle, also trying the angle plus and minus one full turn. With angles 5.5 and 6.2, a
        /// point at -0.5 passes as 5.78. Distance from the centre is not checked.
        /// </summary>
        public bool IsValidPoint(Vector2 pt)
        {
            double ptAngle = Math.Atan2((pt.Y - Center.Y), (pt.X - Center.X));

            double endAngleMin = Math.Min(StartAngle, EndAngle);
            double endAngleMax = Math.Max(StartAngle, EndAngle);

            if (ptAngle >= endAngleMin && ptAngle <= endAngleMax)
            {
                return true;
            }
            else
            {
                double ptAngle1 = ptAngle + Math.PI * 2;

                if (ptAngle1 >= endAngleMin && ptAngle1 <= endAngleMax)
                {
                    return true;
                }
                else
                {
                    double ptAngle2 = ptAngle - Math.PI * 2;

                    if (ptAngle2 >= endAngleMin && ptAngle2 <= endAngleMax)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Cached bounding sphere, rebuilt lazily whenever UpdateRenderingGeometry has reset its
        /// radius to 0.
        /// </summary>
        private BoundingSphere _sphere;
        public BoundingSphere MySphere
        {
            get
            {
                if (_sphere.Radius == 0)
                {
                    // sphere center is expected to be the center of the road (sphere is 3D)
                    _sphere.Radius = (float) Radius + Attributes.PavementWidth;
                    _sphere.Center.X = Center.X;
                    _sphere.Center.Y = Center.Y;
                    _sphere.Center.Z = ElevationPavement;
                }

                return _sphere;
            }
        }

        public override HitTestResult HitTest(Ray mouseRay)
        {
            // The plane with normal (0,0,1) and distance -ElevationPavement is z =
            // ElevationPavement. A ray that is parallel to it, or pointing away from it, gives no
            // hit.
            float? intersects = mouseRay.Intersects(new Plane(new Vector3(0, 0, 1), -1 * ElevationPavement));
            if (intersects == null)
            {
                return null;
            }

            // PERF: Use this to quickly determine if your bound box doesnt intersect with the sphere's bounding sphere. 
            // If thats the case then theres no need for a more percise. 
            if (!MyMath.IsInSphere(MySphere, mouseRay))
            {
                return null;
            }

            Vector3 hit = mouseRay.Position + mouseRay.Direction * intersects.Value;

            // The exact pavement test runs on the ray's hit point only after the cheaper sphere
            // test has passed.
            if ( isHoverHelper(new Vector2(hit.X, hit.Y)) )
            {
                return new HitTestResult(hit, intersects.Value);
            }

            return null;
        }

        ITreeNode rsNode;
        /// <summary>
        /// The node is created on first request and filled in at once; later geometry or endpoint
        /// changes refresh it through setNodeAttributes.
        /// </summary>
        public ITreeNode GetTreeNode()
        {
            if (rsNode == null)
            {
                rsNode = MyUIManager.Instance?.NewTreeNode();
                setNodeAttributes();
            }
            return rsNode;
        }

        /// <summary>
        /// Rebuilds the node from scratch on each call: the label with the ID and the length
        /// truncated to an integer, then one child per end, with fan members listed beneath it.
        /// Tags hold the objects themselves.
        /// </summary>
        private void setNodeAttributes()
        {
            if (rsNode == null)
            {
                return;
            }
            rsNode.Text = String.Format("Road seg ID: {0}, Length {1}", ID, (int)Length);
            rsNode.Tag = this;
            rsNode.Nodes.Clear();
            addEndpointNode(rsNode, EndpointA, "A");
            addEndpointNode(rsNode, EndpointB, "B");     
        }

        private void addEndpointNode(ITreeNode parent, IRoadEndpoint endpoint, string name)
        {
            ITreeNode node = MyUIManager.Instance?.NewTreeNode(String.Format("End{0}: {1}", name, endpoint));
            node.Tag = endpoint;
            parent.Nodes.Add(node);
            if (endpoint is SegFan)
            {
                foreach (RoadSeg seg in (endpoint as SegFan))
                {
                    ITreeNode segNode = MyUIManager.Instance?.NewTreeNode(String.Format("Road seg ID: {0}, Length {1}", seg.ID, (int)seg.Length));
                    segNode.Tag = seg;
                    node.Nodes.Add(segNode);
                }
            }
        }
        #endregion inherited methods
    }
}
