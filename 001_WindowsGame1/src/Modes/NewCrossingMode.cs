/*
 * A two-click editor mode that joins the end of one road segment to the start of another with a
 * crossing at an intersection. While no source is clicked, hovering looks for a segment end and
 * Shift or Control choose a lane filter. After the source is clicked, the same happens for a
 * destination start. When both are clicked, createCrossing records an undoable history action that
 * creates, reuses or merges intersections, and setFiltersAndMappingMethod picks lane filters by
 * comparing road directions. The from/to fields are the state shared by hovering, clicking,
 * drawing and crossing creation, and End clears all of them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    public class NewCrossingMode : GameMode
    {
        /// <summary>
        /// Tolerance in the units of GetLaneAndDist's DistOnSeg within which the cursor counts as
        /// near a segment's end or start; Hover and SingleClick both use it, so what is highlighted
        /// matches what a click accepts.
        /// </summary>
        static double distTolerance = 10;

        // A copy of the hovered-over object, NOT NECESSARILY THE SAME AS THE CURRENT SELECTION
        protected RoadSeg fromHovering = null;
        /// <summary>
        /// Source fixed by the first valid click; while it is null, Hover and FilterEditableObjects
        /// work on the source side, and once it is set they switch to the destination side.
        /// </summary>
        protected RoadSeg fromClicked = null;
        /// <summary>
        /// Null means the user chose no source lanes, and setFiltersAndMappingMethod then derives
        /// them from the road geometry.
        /// </summary>
        protected LaneFilter fromFilter = null;
        protected RoadSeg toHovering = null;
        protected RoadSeg toClicked = null;
        /// <summary>
        /// Null means every destination lane, because setFiltersAndMappingMethod substitutes an
        /// AllFilter.
        /// </summary>
        protected LaneFilter toFilter = null;

        public NewCrossingMode() : base(null)
        {
        }
        public NewCrossingMode(City c) : base(c)
        {
        }

        /// <summary>
        /// Clearing all six fields makes the next use of the mode start again at source selection
        /// with no leftover filter.
        /// </summary>
        public override void End()
        {
            fromHovering = null;
            fromClicked = null;
            fromFilter = null;
            toHovering = null;
            toClicked = null;
            toFilter = null;
        }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            if (fromClicked == null)
            {
                // hoveringNearEnd rejects anything that is not a RoadSeg or not a valid source, so
                // the cast below only runs on an accepted segment.
                if (hoveringNearEnd(City.ClosestHoveredObject, location,distTolerance))
                {
                    fromHovering = City.ClosestHoveredObject as RoadSeg;
                }
                else
                {
                    fromHovering = null;
                }
                // The filter is recomputed on every hover, so releasing the modifier keys sets it
                // back to null, and a null segment also gives null.
                fromFilter = getFilterBasedOnKeys(location, keys, fromHovering);
            }
            else
            {
                if (hoveringNearStart(City.ClosestHoveredObject, location, distTolerance))
                {
                    toHovering = City.ClosestHoveredObject as RoadSeg;
                }
                else
                {
                    toHovering = null;
                }
                toFilter = getFilterBasedOnKeys(location, keys, toHovering);
            }
        }
        /// <summary>
        /// Shift selects every lane in the hovered lane's direction, and Control selects only the
        /// single lane nearest the cursor, by its index. If both are held, Shift wins. With neither
        /// key held, or with no segment, the result is null.
        /// </summary>
        private LaneFilter getFilterBasedOnKeys(Vector2 location, Keys[] keys, RoadSeg seg)
        {
            if (seg == null)
            {
                return null;
            }
            LaneFilter toReturn = null;
            if (keys.Contains(Keys.LeftShift) || keys.Contains(Keys.RightShift))
            {
                toReturn = LaneFilter.GetAll(seg.GetLaneAndDist(location).LaneSegment.Info.Direction);
            }
            else if(keys.Contains(Keys.LeftControl) || keys.Contains(Keys.RightControl))
            {
                var laneAndDist = seg.GetLaneAndDist(location);
                toReturn = new LsIndexFilter(new int[] { laneAndDist.LaneSegment.Index });
            }
            return toReturn;
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            if (City.ClosestHoveredObject is RoadSeg)
            {
                RoadSeg seg = City.ClosestHoveredObject as RoadSeg;
                // A click fills the first empty slot whose proximity test passes. A destination
                // cannot be taken first, because isValidDestination returns false while
                // fromClicked is null.
                if(fromClicked==null && hoveringNearEnd(seg,location,distTolerance))
                {
                    fromClicked = seg;
                }
                else if(toClicked==null && hoveringNearStart(seg,location,distTolerance))
                {
                    toClicked = seg;
                }
                // assume that we're not selecting the same seg twice...
            }
            else
            {
                // Clicking anything that is not a road segment cancels both selections.
                fromClicked = null;
                toClicked = null;
            }

            // After the crossing is made, the mode goes back to source selection; fromHovering and
            // the filters are left as they are and are recomputed on the next hover.
            if (fromClicked != null && toClicked != null)
            {
                createCrossing();
                fromClicked = null;
                toHovering = null;
                toClicked = null;
            }
        }

        /// <summary>
        /// Says which of two different intersections keeps the crossings when createCrossing merges
        /// them.
        /// </summary>
        public enum SurvivingResult { From, To }

        /// <summary>
        /// Ranks the source's end intersection against the destination's start intersection. One
        /// with a controller beats one without; between two controllers, more stages wins; then
        /// more crossings wins; a full tie goes to From. For example, controllers with 3 and 2
        /// stages give From, whatever their crossing counts. Callers reach it only when both
        /// endpoints are set and differ, and the validity checks limit them to intersections.
        /// </summary>
        private static SurvivingResult getSurvivingIntersection(RoadSeg fromClicked, RoadSeg toClicked)
        {
            Intersection fromIntersection = fromClicked.EndpointB as Intersection;
            Intersection toIntersection = toClicked.EndpointA as Intersection;

            if (fromIntersection.Controller != null && toIntersection.Controller == null)
                return SurvivingResult.From;
            if (fromIntersection.Controller == null && toIntersection.Controller != null)
                return SurvivingResult.To;
            if (fromIntersection.Controller != null && toIntersection.Controller != null)
            {
                if (fromIntersection.Controller.Stages.Count > toIntersection.Controller.Stages.Count)
                    return SurvivingResult.From;
                if (fromIntersection.Controller.Stages.Count < toIntersection.Controller.Stages.Count)
                    return SurvivingResult.To;
            }
            if (fromIntersection.Crossings.Count > toIntersection.Crossings.Count)
                return SurvivingResult.From;
            if (fromIntersection.Crossings.Count < toIntersection.Crossings.Count)
                return SurvivingResult.To;
            return SurvivingResult.From;
        }
        
        /// <summary>
        /// Undoable move of every crossing from the losing intersection to the surviving one. A
        /// surviving value of From moves crossings out of crossingTo into crossingFrom; To or null
        /// moves them the other way.
        /// </summary>
        public class CrossingTransferResult : ReversibleAction
        {
            Intersection oldI;
            Intersection newI;
            List<int> ids;

            public CrossingTransferResult(Intersection crossingFrom, Intersection crossingTo, SurvivingResult? survivingI)
            {
                if (survivingI == SurvivingResult.From)
                {
                    oldI = crossingTo;
                    newI = crossingFrom;
                }
                else
                {
                    oldI = crossingFrom;
                    newI = crossingTo;
                }
            }
            public override void EffectuateChanges()
            {
                ids = new List<int>();
                // Takes the first crossing until the list is empty, and records the ID of each
                // moved crossing that has one so ReverseChanges can find them again.
                while(oldI.Crossings.Count>0)
                {
                    CrossingInfo toMove = oldI.Crossings[0];
                    oldI.Crossings.Remove(toMove);
                    newI.Crossings.Add(toMove);
                    if (toMove.ID.HasValue)
                    {
                        ids.Add(toMove.ID.Value);
                    }
                }
                // Both intersections are recalculated because both crossing lists changed.
                oldI.Recalc();
                newI.Recalc();
            }
            public override void ReverseChanges()
            {
                // need to use the IDs...

                foreach (int id in ids)
                {
                    // Relies on EffectuateChanges having run first, since it creates ids; First
                    // throws if no crossing with that ID is on the new intersection.
                    CrossingInfo toMove = newI.Crossings.First(cr => cr.ID == id);
                    newI.Crossings.Remove(toMove);
                    oldI.Crossings.Add(toMove);
                }
                ids.Clear();
                oldI.Recalc();
                newI.Recalc();
            }
        }

        private void createCrossing()
        {
            HistoryAction addCrossingAction = new HistoryAction();
            addCrossingAction.Description = "Add new crossing";
            bool bothHaveIntersections = (toClicked.EndpointA != null && fromClicked.EndpointB != null && toClicked.EndpointA != fromClicked.EndpointB);
                        
            SurvivingResult? survivingI = null;
            bool mustAddNewI = (fromClicked.EndpointB == null && toClicked.EndpointA == null);
            Intersection tempIntersection;
            if(mustAddNewI)
            {
                tempIntersection = new Intersection(City);
            }
            else if(bothHaveIntersections)
            {
                survivingI = getSurvivingIntersection(fromClicked, toClicked);
                tempIntersection = (survivingI == SurvivingResult.From ? (fromClicked.EndpointB as Intersection) : (toClicked.EndpointA as Intersection));
            }
            else
            {
                tempIntersection = fromClicked.EndpointB as Intersection ?? toClicked.EndpointA as Intersection;
            }


            RoadSeg tempFrom = fromClicked,
                    tempTo = toClicked;

            // These flags and the old endpoints are captured before Redo runs and changes the
            // endpoints, so Undo restores exactly what Redo altered, and a later Redo repeats the
            // same steps.
            bool mustSetFromEndpoint = (tempFrom.EndpointB != tempIntersection);
            bool mustSetToEndpoint = (tempTo.EndpointA != tempIntersection);
            IRoadEndpoint oldFromEndpoint = tempFrom.EndpointB;
            IRoadEndpoint oldToEndpoint = tempTo.EndpointA;

            CrossingInfo newCrossing = new CrossingInfo(City);
            // The transfer is built from the original endpoints now; after Redo both segments
            // point at the survivor and the loser could no longer be found.
            CrossingTransferResult crossingTransferResult = bothHaveIntersections ? new CrossingTransferResult(tempFrom.EndpointB as Intersection, tempTo.EndpointA as Intersection, survivingI) : null;

            newCrossing.Src = tempFrom;
            newCrossing.Dest = tempTo;
            // Filters and mapping are fixed once, from fromFilter and toFilter as they are at
            // creation, and every Redo reuses this same CrossingInfo.
            setFiltersAndMappingMethod(newCrossing);

            // Crossings are moved before the endpoints are repointed. The new crossing is attached
            // last, once both segments share tempIntersection.
            addCrossingAction.Redo = () =>
            {
                if (crossingTransferResult != null)
                {
                    crossingTransferResult.EffectuateChanges();
                }
                if (mustAddNewI)
                {
                    City.Intersections.Add(tempIntersection);
                }
                if(mustSetFromEndpoint)
                {
                    tempFrom.EndpointB = tempIntersection;
                }
                if(mustSetToEndpoint)
                {
                    tempTo.EndpointA = tempIntersection;
                }
                tempIntersection.AssociateRoads(newCrossing);
            };
            // Undo runs the steps in reverse order. Endpoints set by Redo go back to what they
            // held before, the merged-away intersection included, and its crossings are returned
            // to it.
            addCrossingAction.Undo = () =>
            {
                tempIntersection.Crossings.Remove(newCrossing);
                if (mustAddNewI)
                {
                    City.Intersections.Remove(tempIntersection);
                }
                if (mustSetFromEndpoint)
                {
                    tempFrom.EndpointB = oldFromEndpoint;
                }
                if (mustSetToEndpoint)
                {
                    tempTo.EndpointA = oldToEndpoint;
                }
                if (crossingTransferResult != null)
                {
                    crossingTransferResult.ReverseChanges();
                }
            };
            City.History.TakeAction(addCrossingAction);
        }
        
        /// <summary>
        /// Classifies the turn by rotating the source's end tangent a quarter turn and three
        /// quarters of a turn about Z, then seeing which of straight, left or right lies nearest
        /// the destination's start tangent. With TanEnd (1,0), tanL is (0,1), so a destination
        /// TanStart of (0,1) gives distL 0 and a left turn.
        /// </summary>
        private void setFiltersAndMappingMethod(CrossingInfo newCrossing)
        {
            RoadSeg src = newCrossing.Src;
            RoadSeg dest = newCrossing.Dest;

            Vector2 tan = src.TanEnd;
            Vector2 tanL = Vector2.Transform(tan, Matrix.CreateRotationZ((float)Math.PI * 0.5f));
            Vector2 tanR = Vector2.Transform(tan, Matrix.CreateRotationZ((float)Math.PI * 1.5f));
            Vector2 destVec = dest.TanStart;

            float distS = Vector2.Distance(tan, destVec);
            float distL = Vector2.Distance(tanL, destVec);
            float distR = Vector2.Distance(tanR, destVec);
            // If distances tie, the branches below test straight before left and left before
            // right, so the earlier one wins.
            float minimum = new float[] { distS, distL, distR }.OrderBy(f => f).First();

            // set 'to' filter
            newCrossing.DestFilter = toFilter == null ? new AllFilter() : toFilter;

            // A user-chosen filter keeps its lanes, and only the mapping is derived. A single-lane
            // index filter uses ClampRightMethod for a right turn and ClampLeftMethod otherwise,
            // and any filter type not listed throws ArgumentException.
            if (fromFilter != null)
            {
                newCrossing.SrcFilter = fromFilter;
                if(fromFilter is AllLeftFilter)
                {
                    newCrossing.MappingMethod = new ClampLeftMethod();
                }
                else if (fromFilter is AllStraightFilter)
                {
                    newCrossing.MappingMethod = new ClampLeftMethod();
                }
                else if (fromFilter is AllRightFilter)
                {
                    newCrossing.MappingMethod = new ClampRightMethod();
                }
                else if (fromFilter is LsIndexFilter && (distS == minimum || distL == minimum))
                {
                    newCrossing.MappingMethod = new ClampLeftMethod();
                }
                else if(fromFilter is LsIndexFilter && distR == minimum)
                {
                    newCrossing.MappingMethod = new ClampRightMethod();
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else if (distS == minimum)
            {
                // Without a user filter, the source uses its lanes marked for this movement if it
                // has any; otherwise it falls back to the outermost lane on the turn's side, the
                // right-most for right turns.
                if(src.Attributes.NumStraight>0)
                {
                    newCrossing.SrcFilter = new AllStraightFilter();
                }
                else
                {
                    newCrossing.SrcFilter = new LeftMostFilter();
                }
                newCrossing.MappingMethod = new ClampLeftMethod();
            }
            else if (distL == minimum)
            {
                if (src.Attributes.NumLeft > 0)
                {
                    newCrossing.SrcFilter = new AllLeftFilter();
                }
                else
                {
                    newCrossing.SrcFilter = new LeftMostFilter();
                }
                newCrossing.MappingMethod = new ClampLeftMethod();
            }
            else if (distR == minimum)
            {
                if (src.Attributes.NumRight > 0)
                {
                    newCrossing.SrcFilter = new AllRightFilter();
                }
                else
                {
                    newCrossing.SrcFilter = new RightMostFilter();
                }
                newCrossing.MappingMethod = new ClampRightMethod();
            }
        }
        
        /// <summary>
        /// The hovered source is marked at its end (distance Length) and the hovered destination at
        /// its start (distance 0). The clicked source is drawn in deep pink, and a yellow arrow
        /// joins the two, with each end offset along the normal by half the pavement width.
        /// </summary>
        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            if (fromHovering != null)
            {
                indicateValid(fromHovering, fromFilter, fromHovering.Length,vertices);
            }
            if (toHovering != null)
            {
                indicateValid(toHovering, toFilter, 0,vertices);
            }
            if (fromClicked != null)
            {
                fromClicked.DrawHoveredOrSelected(vertices, Color.DeepPink);
            }
            if (fromClicked != null && toHovering != null)
            {
                Vector2 start = fromClicked.Coord2+ fromClicked.Normal(fromClicked.Length) *0.5f * fromClicked.Attributes.PavementWidth;
                Vector2 end = toHovering.Coord1 + toHovering.Normal(0) *0.5f* toHovering.Attributes.PavementWidth;
                vertices.Add(ShapeHelper.Arrow(start, end, 2f, Color.Yellow, 1.5f, 1.5f));
            }
        }
        

        /// <summary>
        /// Draws a green bracket across the filtered lanes at distance dist. It takes the lowest
        /// and highest lane index, pushes them outward by half a lane width, and draws two cross
        /// lines with a semicircle at each side. dist is scaled by each lane's
        /// CurveCompensatedLength over seg.Length, so dist = Length lands on every lane's end. A
        /// filter that leaves no lanes makes First throw.
        /// </summary>
        private void indicateValid(RoadSeg seg, LaneFilter filter, double dist, VertexManager vertices)
        {
            // first, get i indicators for the first and last lane seg that you're considering
            IEnumerable<LaneSeg> filteredLanes = filter != null ? filter.ApplyFilter(seg.LaneSegments) :  seg.LaneSegments;
            LaneSeg
                minLaneSeg = filteredLanes.OrderBy(ls => ls.Index).First(),
                maxLaneSeg = filteredLanes.OrderByDescending(ls => ls.Index).First();

            Vector2 
                oneI = minLaneSeg.GetLocation(dist * minLaneSeg.CurveCompensatedLength / seg.Length) + seg.Normal(dist) * -0.5f * seg.Attributes.LaneWidth,
                twoI = maxLaneSeg.GetLocation(dist * maxLaneSeg.CurveCompensatedLength / seg.Length) + seg.Normal(dist) * 0.5f * seg.Attributes.LaneWidth,
                tan = seg.Tan(dist),
                norm = seg.Normal(dist);

            float thickness = 1, elevation = 0.5f, diam = 2;
            Vector2 afterI = oneI + tan * diam,
                   afterI2 = twoI + tan * diam,
                   beforeI = oneI - tan * diam,
                   beforeI2 = twoI - tan * diam;
            vertices.Add(ShapeHelper.LineCentered(afterI, afterI2, Color.LightGreen, thickness, elevation));
            vertices.Add(ShapeHelper.LineCentered(beforeI, beforeI2, Color.LightGreen, thickness, elevation));

            // 21 points give 20 arc pieces of π/20 (9°) each per semicircle.
            int numberOfVerticesPerHalfCircle = 21;
            Vector2[] front = new Vector2[numberOfVerticesPerHalfCircle],
                    back = new Vector2[numberOfVerticesPerHalfCircle];

            for (int i = 0; i < numberOfVerticesPerHalfCircle; i++)
            {
                // From 0 to π, front runs from beforeI to afterI, bulging along -norm, and back
                // runs from afterI2 to beforeI2, bulging along +norm, so the arcs close the ends
                // of the two straight lines.
                double radians = (Math.PI) * i / (numberOfVerticesPerHalfCircle - 1);
                front[i] = oneI - tan * diam * (float)Math.Cos(radians) - norm * diam * (float)Math.Sin(radians);
                back[i] = twoI + tan * diam * (float)Math.Cos(radians) + norm * diam * (float)Math.Sin(radians);
            }
            for (int i = 0; i < numberOfVerticesPerHalfCircle - 1; i++)
            {
                vertices.Add(ShapeHelper.LineCentered(front[i + 1], front[i], Color.LightGreen, thickness, elevation));
                vertices.Add(ShapeHelper.LineCentered(back[i + 1], back[i], Color.LightGreen, thickness, elevation));
            }
        }

        public override IEnumerable<Editable> FilterEditableObjects(IEnumerable<Editable> editableObjects)
        {
            // Before a source is chosen, only segments ending in an Intersection are offered. This
            // is stricter than isValidSource, which also accepts an open end but requires a Road
            // parent.
            if(fromClicked==null)
            {
                // return roadsegs that end with an intersection
                return editableObjects.Where(o => o is RoadSeg && ((RoadSeg)o).EndpointB is Intersection);
            }
            return editableObjects.Where(o => isValidDestination(o as RoadSeg));
        }

        /// <summary>
        /// A source must belong to a Road and end either at an intersection or at no endpoint, the
        /// latter leading createCrossing to make or reuse an intersection there.
        /// </summary>
        private bool isValidSource(RoadSeg rs)
        {
            if (rs == null)
                return false;

            if (!(rs.ParentRouter is Road))
                return false;
            
            if (rs.EndpointB is Intersection)
                return true;

            if (rs.EndpointB == null)
                return true;
            return false;
        }

        private bool isValidDestination(RoadSeg rs)
        {
            // you're not allowed to select a destination if no source has been selected
            if (fromClicked == null)
                return false;
            
            // you're not allowed to select a destination that is null or the source
            if (rs == null || rs == fromClicked)
                return false;

            // Only segments owned by a Road can be destinations, the same as for sources.
            if (!(rs.ParentRouter is Road))
                return false;

            // this exceptional case shouldn't arise. A dead-end road can't lead into another road..
            if (rs.EndpointA != null && !(rs.EndpointA is Intersection))
                return false;
            return true;
        }


        
        private bool hoveringNearStart(Editable o, Vector2 location, double dist)
        {
            // is true if the road you're hovering at has an intersection or dead-end, and the location is near its start

            RoadSeg seg = o as RoadSeg;
            // Segments without lanes are rejected before GetLaneAndDist is asked for a nearest
            // lane.
            if (seg == null || seg.LaneSegments.Count == 0)
                return false;
            if (!isValidDestination(seg))
                return false;
            // With the tolerance of 10, a DistOnSeg of 7 counts as near the start and one of 12
            // does not.
            return seg.GetLaneAndDist(location).DistOnSeg <= dist;
        }

        private bool hoveringNearEnd(Editable o, Vector2 location, double dist)
        {
            // is true if the road you're hovering at has an intersection or dead-end, and the location is near its end
            // dist is in coordinates

            RoadSeg seg = o as RoadSeg;
            // Segments without lanes are rejected here too, before GetLaneAndDist is called.
            if (seg == null || seg.LaneSegments.Count == 0)
                return false;
            if (!isValidSource(seg))
                return false;
            RoadSeg.LaneAndDistResult lad = seg.GetLaneAndDist(location);
            // The end is measured against the nearest lane's curve-compensated length, not
            // seg.Length. With a lane length of 100 and tolerance 10, DistOnSeg 92 passes and 85
            // fails.
            return lad.DistOnSeg >= lad.LaneSegment.CurveCompensatedLength - dist;
        }
        
    }
}
