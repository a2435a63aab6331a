/*
 * Lets the user edit the city by mouse. Hovering keeps a split handle on a nearby road segment,
 * and while Delete is held it deletes every selected object. Clicking splits a segment at that
 * handle, or otherwise selects the hovered object and can change a crossing's traffic-light stage
 * by key. Dragging moves the handles of the selected objects, or of all objects when none is
 * selected, through a StartDrag, Drag, EndDrag sequence that shares the activePoints list. Start
 * must run before any drag call, since it creates that list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.MyUI;

namespace WindowsGame1.Modes
{
    public class EditMode : GameMode
    {
        public EditMode() : base()
        {

        }

        public EditMode(City c) : base(c) { }

        /// <summary>
        /// Last cursor position seen by Hover or SingleClick; calcSplitHandle searches from it.
        /// </summary>
        private Vector2 hoverLocation;

        /// <summary>
        /// Handles moved by the current drag: filled in StartDrag, moved in Drag, emptied in
        /// EndDrag.
        /// </summary>
        private List<EditPoint> activePoints;

        public override void DoubleClick(Vector2 location, Keys[] keys)
        {
            // Opens the window ShowWindowHelper picks for the object nearest the cursor.
            ShowWindowHelper.ShowAuto(City.ClosestHoveredObject, game);
        }

        public override void End()
        {
            // Clears the selection on every editable object, so no object stays selected after the
            // mode ends.
            foreach(var e in City.EditableObjects)
            {
                e.IsSelected = false;
            }
        }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            hoverLocation = location;
            // The handle is recomputed on every hover, so drawing and the next click see its
            // current position.
            calcSplitHandle();

            if(keys.Contains(Keys.Delete))
            {
                // Selected objects are gathered first, so the deletions run on a fixed list rather
                // than during enumeration of City.EditableObjects.
                var allSelected = new List<Editable>();
                foreach(var o in City.EditableObjects)
                {
                    if (o.IsSelected)
                        allSelected.Add(o);
                }

                foreach(var sel in allSelected)
                {
                    // Each selected object goes to the delete action for its type. A road segment
                    // is deleted only when its parent router is a Road, and it is passed as a
                    // one-item list of road and segment. Objects of any other type are left alone.
                    switch(sel)
                    {
                        case CrossingInfo crossing:
                            takeAction_DeleteCrossing(sel as CrossingInfo);
                            break;

                        case Intersection intersection:
                            takeAction_DeleteIntersection(sel as Intersection);
                            break;

                        case Portal portal:
                            takeAction_DeletePortal(sel as Portal);
                            break;

                        case RoadSeg roadSeg when roadSeg.ParentRouter is Road:
                            var tupleList = new List<Tuple<Road, RoadSeg>>();
                            tupleList.Add(new Tuple<Road, RoadSeg>(roadSeg.ParentRouter as Road, sel as RoadSeg));
                            takeAction_DeleteRoadSegs(tupleList);
                            break;
                    }
                }
            }
           
        }

        public override bool StartDrag(Vector2 location, Keys[] keys)
        {
            // Handles under the cursor, before priority filtering.
            var activePoints_temp = new List<EditPoint>();
            var atLeastOneSelected = City.MoreThanZeroSelected;
            foreach (var e in City.EditableObjects)
            {
                // If anything is selected, only handles of selected objects can be grabbed;
                // otherwise handles of every object can.
                if ( (atLeastOneSelected && e.IsSelected) || !atLeastOneSelected)
                {
                    if (e != null && e.DraggablePoints != null)
                    {
                        foreach (var pt in e.DraggablePoints)
                        {
                            if (pt.HoverTest())
                                activePoints_temp.Add(pt);
                        }
                    }
                }
            }

            // Only handles sharing the highest priority among those hit start moving, so an
            // overlapping lower-priority handle stays put while equal-priority ones move together.
            // With no hits, the int.MaxValue fallback matches nothing and the method returns
            // false.
            int maxPriority = activePoints_temp.OrderByDescending(pt => pt.Priority).FirstOrDefault()?.Priority ?? int.MaxValue;
            foreach(var pt in activePoints_temp.Where(pt => pt.Priority == maxPriority))
            {
                activePoints.Add(pt);
                pt.StartMove();
            }

            return activePoints.Count != 0;
        }

        public override bool Drag(Vector2 prevLocation, Vector2 newLocation, Keys[] keys)
        {
            // Every active handle gets the same cursor location and then recomputes itself.
            foreach(var pt in activePoints)
            {
                pt.NewLocation = newLocation;
                pt.Update();
            }

            return activePoints.Count > 0;
        }

        public override bool EndDrag(Vector2 newLocation, Keys[] keys)
        {
            foreach (var pt in activePoints)
            {
                pt.EndMove();
            }
            // Counted before Clear, so the result still reports whether a drag had been active.
            var count = activePoints.Count;

            activePoints.Clear();

            return count > 0;
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            hoverLocation = location;
            // Recomputed at the click location, so the hit test below does not rely on a stale
            // hover position.
            calcSplitHandle();

            // calcSplitHandle sets foundRs and splitHandleLocation together, so
            // splitHandleLocation has a value whenever foundRs is non-null. A click within
            // splitHandleRadius of the handle splits the segment and skips selection.
            if (foundRs != null &&
                Vector2.Distance(location, splitHandleLocation.Value) <= splitHandleRadius)
            {
                splitExistingRoad(foundRs);
                return;
            }
            selectHoveredObject(keys);

            changeStageIfAppropriate(keys);
        }

        /// <summary>
        /// Edits the current stage of a manually controlled intersection when exactly one of R, G
        /// or B is held while clicking a crossing. It returns early unless the hovered object is a
        /// CrossingInfo, the segment of its first pair belongs to an Intersection whose controller
        /// has a ManualStageNumber, and that segment has a Crossing. R removes the crossing from
        /// the stage. G or B add it as RightOfWay or Yield only when it is absent, so an existing
        /// entry keeps its priority.
        /// </summary>
        private void changeStageIfAppropriate(Keys[] keys)
        {
            if (keys.Length != 1)
                return;

            var k = keys[0];

            if (k != Keys.R && k != Keys.G && k != Keys.B)
                return;

            if (City.ClosestHoveredObject == null || !(City.ClosestHoveredObject is CrossingInfo))
                return;

            var co = City.ClosestHoveredObject as CrossingInfo;
            var seg = co.CrossingPairs[0].Item1;

            if (!(seg.ParentRouter is Intersection))
                return;
            var i = seg.ParentRouter as Intersection;
            if (i.Controller == null || i.Controller.ManualStageNumber == null)
                return;

            if (seg.Crossing == null)
                return;

            var s = i.Controller.CurrentStage;

            var entry = s.FirstOrDefault(pair => pair.Crossing == seg.Crossing);

            var nextPriority = keyToPriority(k);

            if(nextPriority == Priority.Blocked && entry != null)
            {
                s.Remove(entry);
            }
            else if(nextPriority != Priority.Blocked && entry == null)
            {
                s.Add(seg.Crossing, nextPriority);
            }
        }

        /// <summary>
        /// Maps R, G and B to Blocked, RightOfWay and Yield; any other key throws, so callers must
        /// filter first.
        /// </summary>
        private Priority keyToPriority(Keys k)
        {
            switch(k)
            {
                case Keys.R:
                    return Priority.Blocked;
                case Keys.G:
                    return Priority.RightOfWay;
                case Keys.B:
                    return Priority.Yield;
            }

            throw new Exception();
        }

        /// <summary>
        /// Centre of the green split handle, or null when no segment qualifies.
        /// </summary>
        private Vector2? splitHandleLocation;
        private const float splitHandleRadius = 3f;
        /// <summary>
        /// Split point measured along the segment's basic length; it is fed to Tan and
        /// BasicLocation.
        /// </summary>
        private double? basicDist;
        /// <summary>
        /// Segment the split handle sits on, or null when none.
        /// </summary>
        private RoadSeg foundRs;

        private void splitExistingRoad(RoadSeg foundRs)
        {
            var road = foundRs.ParentRouter as Road;

            // Both halves are built before the action from values at click time, so later hovers
            // that reset the split fields do not affect redo or undo. The tangent at the split
            // point serves as the first half's end tangent and the second half's start tangent.
            var foundRs_split1 = new RoadSeg(City, foundRs.Coord1, splitHandleLocation.Value, foundRs.TanStart, foundRs.Tan(basicDist.Value), foundRs.Attributes);
            var foundRs_split2 = new RoadSeg(City, splitHandleLocation.Value, foundRs.Coord2, foundRs.Tan(basicDist.Value), foundRs.TanEnd, foundRs.Attributes);

            var action = new HistoryAction();
            action.Description = String.Format("Splitting existing road seg, ID {0}", foundRs.ID);
            action.Redo = () =>
            {
                road.Segments.Remove(foundRs);
                road.Segments.Add(foundRs_split1);
                road.Segments.Add(foundRs_split2);

                // The halves take over the original's outer endpoints, and those endpoints are
                // told to swap the original for the matching half. The halves are then joined to
                // each other through SegFan endpoints.
                foundRs_split1.EndpointA = foundRs.EndpointA;
                foundRs_split2.EndpointB = foundRs.EndpointB;
                foundRs.EndpointA?.NotifyOfReplacement(foundRs, foundRs_split1);
                foundRs.EndpointB?.NotifyOfReplacement(foundRs, foundRs_split2);

                foundRs_split1.EndpointB = new SegFan(foundRs_split2);
                foundRs_split2.EndpointA = new SegFan(foundRs_split1);

                // Vehicles are moved lane by lane, pairing lanes by position i, so each half must
                // have as many lane segments as the original.
                for (int i = 0; i < foundRs.LaneSegments.Count; ++i)
                {
                    var ls = foundRs.LaneSegments[i];
                    var ls1 = foundRs_split1.LaneSegments[i];
                    var ls2 = foundRs_split2.LaneSegments[i];

                    foreach (var v in ls.Queue)
                    {
                        // Lane-change indexes are read before the vehicle is re-queued;
                        // Int32.MinValue marks that no lane change is under way.
                        int lcFrom = Int32.MinValue;
                        int lcTo = Int32.MinValue;
                        if (v.State.LaneChange != null)
                        {
                            lcFrom = v.State.LaneChange.From.Index;
                            lcTo = v.State.LaneChange.To.Index;
                        }

                        // A vehicle within the first half's curve-compensated length stays there
                        // at the same distance. Past that point, its distance is rebased onto the
                        // second half: with a first half 40 long, a vehicle at 55 lands on the
                        // second half at 15.
                        if (v.State.DistOnControllingLs <= ls1.CurveCompensatedLength)
                        {
                            ls1.Queue.AddAtSpecificDistance(v, ls1.Queue.Last);

                            if (lcFrom != Int32.MinValue && lcTo != Int32.MinValue)
                            {
                                // The lane change is re-pointed by index to the lanes of the half
                                // the vehicle now drives on.
                                v.State.LaneChange.From = foundRs_split1.LaneSegments.First(ls => ls.Index == lcFrom);
                                v.State.LaneChange.To = foundRs_split1.LaneSegments.First(ls => ls.Index == lcTo);
                            }
                        }
                        else
                        {
                            v.State.DistOnControllingLs -= ls1.CurveCompensatedLength;
                            ls2.Queue.AddAtSpecificDistance(v, ls2.Queue.Last);

                            if (lcFrom != Int32.MinValue && lcTo != Int32.MinValue)
                            {
                                v.State.LaneChange.From = foundRs_split2.LaneSegments.First(ls => ls.Index == lcFrom);
                                v.State.LaneChange.To = foundRs_split2.LaneSegments.First(ls => ls.Index == lcTo);
                            }
                        }
                    }

                    ls.Queue.Clear();
                }
            };

            action.Undo = () =>
            {
                // Reverses redo: the endpoints swap back to the original, the halves leave the
                // road, and vehicles return to the original's lanes.
                foundRs.EndpointA?.NotifyOfReplacement(foundRs_split1, foundRs);
                foundRs.EndpointB?.NotifyOfReplacement(foundRs_split2, foundRs);

                road.Segments.Remove(foundRs_split1);
                road.Segments.Remove(foundRs_split2);
                road.Segments.Add(foundRs);

                for (int i = 0; i < foundRs.LaneSegments.Count; ++i)
                {
                    var lsOriginal = foundRs.LaneSegments[i];
                    var ls1 = foundRs_split1.LaneSegments[i];
                    var ls2 = foundRs_split2.LaneSegments[i];


                    // Adds the first half's length back, so with a first half 40 long, a vehicle
                    // at 15 on the second half returns to 55.
                    foreach (var v in ls2.Queue)
                    {
                        v.State.DistOnControllingLs += ls1.CurveCompensatedLength;
                    }
                    foreach (var v in ls1.Queue.Concat(ls2.Queue))
                    {
                        if (v.State.LaneChange != null)
                        {
                            var lcFrom = v.State.LaneChange.From.Index;
                            var lcTo = v.State.LaneChange.To.Index;
                            v.State.LaneChange.From = foundRs.LaneSegments.First(ls => ls.Index == lcFrom);
                            v.State.LaneChange.To = foundRs.LaneSegments.First(ls => ls.Index == lcTo);
                        }

                        lsOriginal.Queue.AddAtSpecificDistance(v, lsOriginal.Queue.Last);
                    }

                    ls1.Queue.Clear();
                    ls2.Queue.Clear();
                }
            };

            City.History.TakeAction(action);
            return;
        }

        protected override void Start()
        {
            activePoints = new List<EditPoint>();
        }

        /// <summary>
        /// Scans roads in order and takes the first segment where the cursor lies on a lane within
        /// 15 units, or that is the closest hovered object, provided the point is at least 15 units
        /// from both ends. The lane distance is scaled to the segment's basic length: a segment of
        /// 100 with a lane of 110 curve-compensated turns 55 along the lane into a basicDist of 50.
        /// The fields are cleared first, so a miss leaves no handle.
        /// </summary>
        private void calcSplitHandle()
        {
            foundRs = null;
            splitHandleLocation = null;
            basicDist = null;

            foreach (var road in City.Roads)
            {
                foreach (var seg in road.Segments)
                {
                    var laneAndDist = seg.GetLaneAndDist(hoverLocation);
                    if (laneAndDist != null)
                    {
                        if (laneAndDist.LocationError <= 15f || seg == City.ClosestHoveredObject)
                        {
                            var lengthRatio = laneAndDist.LaneSegment.RoadSeg.Length / laneAndDist.LaneSegment.CurveCompensatedLength;
                            basicDist = laneAndDist.DistOnSeg * lengthRatio;

                            if (basicDist >= 15f)
                            {
                                if (basicDist <= (seg.Length - 15.0))
                                {
                                    splitHandleLocation = seg.BasicLocation(basicDist.Value);
                                    foundRs = seg;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Stops at the first hit, since the inner break only leaves that road's loop.
                if (foundRs != null)
                    return;
            }
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            drawEditableHandles(vertices);
            drawSplitHandle(vertices);
        }

        private void drawSplitHandle(VertexManager vertices)
        {
            // Drawn only while a handle exists.
            if(splitHandleLocation != null)
            {
                vertices.Add(ShapeHelper.Circle(splitHandleLocation.Value, splitHandleRadius, Color.Green, 1f, 0.5f));
            }
        }

        private void drawEditableHandles(VertexManager vertices)
        {
            // Uses the same filter as StartDrag: with a selection, only the visible handles of
            // selected objects are drawn; otherwise every visible handle is drawn.
            var drawOnlySelected = City.MoreThanZeroSelected;
            foreach(var e in City.EditableObjects)
            {
                if(e != null && e.DraggablePoints != null)
                {
                    foreach(var pt in e.DraggablePoints)
                    {
                        if((drawOnlySelected && e.IsSelected) || !drawOnlySelected)
                        {
                            if(pt.Visible)
                                pt.Draw(vertices);
                        }
                    }
                }
            }
        }
    }
}
