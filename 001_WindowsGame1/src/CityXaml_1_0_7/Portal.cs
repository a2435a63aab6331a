/*
 * Models an entry/exit point that links to at most one outgoing and one incoming road segment. It
 * spawns vehicles onto the outgoing segment and collects vehicles that arrive on the incoming one.
 * The GeneratorOutput and FinalizerInput2 setters keep each segment's EndpointA or EndpointB
 * pointing back here; for the input they also rebuild a dummy extension segment that finalization
 * drains. Dragging runs moveStarted, then UpdatePortalLocation on each move, then moveEnded, which
 * records an undoable history step. Each simulation step, GenerateTraffic queues vehicles
 * according to elapsed world time, FinalizeTraffic empties the dummy's lanes, and
 * GetAndClearFinalizedVehicles hands those vehicles on.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using WindowsGame1.MyUI;
using System.ComponentModel;
using WindowsGame1.TrafficModel;
using WindowsGame1.Modes;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class Portal : Editable, IRoadEndpoint, IShowInTree
    {
        #region Private Fields

        /// <summary>
        /// The hover and selection circles are drawn at elevation_PortalCircleSelectionIndicator,
        /// 0.1 above this base circle, so the two layers sit at different heights.
        /// </summary>
        protected const float elevation_PortalCircle = 0;
        protected const float elevation_PortalCircleSelectionIndicator = 0.1f;

        float radius = 8;
        RoadSeg generatorOutput;        // this is not serialized, just used to generate traffic
        RoadSeg finalizerInput_DummyNext;
        RoadSeg finalizerInput;         // this is what gets serialized. It is needed for finalization (destroying traffic that reaches it). The *editing* has to use a dummy version of this segment, which is stored in finalizerInput_DummyNext.
        Vector2 moveOffset;
        /// <summary>
        /// Non-null only between moveStarted and moveEnded; UpdatePortalLocation reads .Value and
        /// throws if it is called outside a move.
        /// </summary>
        Vector2? initCenter;
        /// <summary>
        /// Links captured at move start, so the undo action can restore exactly what was connected
        /// before the drag.
        /// </summary>
        RoadSeg initGen;
        RoadSeg initFin;

        /// <summary>
        /// Timing state for GenerateTraffic: first makes the first call only record the clock, and
        /// accum carries unspent ticks from one call to the next.
        /// </summary>
        bool first = true;
        long prevTicks = 0;
        long accum = 0;

        /// <summary>
        /// Filled by FinalizeTraffic and emptied by GetAndClearFinalizedVehicles.
        /// </summary>
        List<Vehicle> finalizedVehicles = new List<Vehicle>();

        /// <summary>
        /// Created on the first GenerateTraffic call that has an output segment; it is used only to
        /// pick a new vehicle's starting speed.
        /// </summary>
        RouterTrafficUpdater updater;
        #endregion

        #region Ctors

        public Portal()
        {

        }

        /// <summary>
        /// ID is assigned only when a city is given; with a null city, ID stays null. Destinations
        /// starts null, so chooseRandomExit falls back to Destination.GetDefaultFor.
        /// </summary>
        public Portal(City c, Vector2 center)
            : base(c)
        {
            Center = center;

            Attributes = new PortalAttributes();
            ID = c?.GetNextID(typeof(Portal));
        }

        #endregion
        #region Public Properties

        public PortalAttributes Attributes { get; set; }

        public Vector2 Center { get; set; }

        public string Name { get; set; }

        public List<Destination> Destinations { get; set; }

        #endregion

        #region Public Methods


        public override string ToString()
        {
            return string.Format("{0} {1}", "Portal", ID);
        }

        #endregion

        #region Private Methods


        #endregion

        #region Private Properties


        /// <summary>
        /// Interval between spawns, in TimeSpan ticks (10,000,000 per second). For example, 2
        /// vehicles per second gives 0.5 × 10,000,000 = 5,000,000 ticks.
        /// </summary>
        private long ticksBtwnVehicles
        {
            get
            {
                // long.MaxValue is so large that GenerateTraffic's accumulator never reaches it,
                // so no vehicles are spawned.
                if (Attributes.VehiclesPerSecond == 0) // this means to never generate traffic
                    return long.MaxValue;

                return (long)((1 / Attributes.VehiclesPerSecond) * TimeSpan.TicksPerSecond);
            }
        }

        /// <summary>
        /// Returns an empty list when no UI manager exists. Otherwise it returns one entry labelled
        /// like "Portal 3 (selected)" with an Info drop-down that lists the portal's links.
        /// </summary>
        public override IEnumerable<IContextItem> ContextItems
        {
            get
            {
                var list = new List<IContextItem>();

                if (MyUIManager.Instance != null)
                {
                    var cen = "Portal " + ID + " (" + hoveredSelectedString() + ")";
                    var centrypoint = MyUIManager.Instance?.NewContextItem(cen);

                    var info = MyUIManager.Instance?.NewContextItem("Info");
                    info.Click += portalInfoMenuItem_Click;

                    centrypoint.AddDropDownItem(info);

                    list.Add(centrypoint);
                }
                return list;
            }
        }


        protected void portalInfoMenuItem_Click(object sender, EventArgs e)
        {
            var list = new List<string> { "Portal ID: " + ID, "Generator/Output: " + GeneratorOutput, "Finalizer/Input: " + FinalizerInput2, "Center: " + Center.ToString() };
            Game1.ShowText(list.ToArray());
        }

        /// <summary>
        /// Yields an empty string when the portal is neither selected nor the closest hovered
        /// object.
        /// </summary>
        private string hoveredSelectedString()
        {
            string items = "";
            if (IsSelected && City.ClosestHoveredObject == this)
            {
                items = "selected, hovered";
            }
            else if (IsSelected)
            {
                items = "selected";
            }
            else if (City.ClosestHoveredObject == this)
            {
                items = "hovered";
            }
            return items;
        }

        #endregion

        #region IRoadEndpoint implementation

        /// <summary>
        /// Output segment whose start (Coord1) touches the portal; new vehicles are queued onto its
        /// lanes.
        /// </summary>
        public RoadSeg GeneratorOutput
        {
            get
            {
                return generatorOutput;
            }
            set
            {
                // Returns early on an unchanged value, so a segment is not detached and then
                // reattached to itself.
                if (value == generatorOutput) return;

                // The old segment's EndpointA is cleared first, so it no longer refers back to
                // this portal.
                if (generatorOutput != null)
                    generatorOutput.EndpointA = null;

                if (value != null) value.EndpointA = this;

                generatorOutput = value;
                // Refreshes the tree node, if one exists, so its Output child matches the new
                // link.
                setNodeAttributes();
            }
        }

        /// <summary>
        /// Used by FinalizeTraffic and RegenerateCrossingsFromSegToThis, both of which read it
        /// without a null check.
        /// </summary>
        public RoadSeg DummyNext // needed for editing. Will never be null unless the underlying road was deleted.
        {
            get
            {
                return finalizerInput_DummyNext;
            }
            set
            {
                finalizerInput_DummyNext = value;
            }
        }

        /// <summary>
        /// Sets only the backing field: unlike FinalizerInput2, it creates no EndpointB link and no
        /// dummy segment.
        /// </summary>
        public RoadSeg FinalizerInputXaml
        {
            get
            {
                return finalizerInput;
            }
            set
            {
                finalizerInput = value;
            }
        }

        /// <summary>
        /// Hidden from designer serialization, so only FinalizerInputXaml carries the input link
        /// when the portal is saved.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RoadSeg FinalizerInput2
        {
            get
            {
                return finalizerInput;
            }
            set
            {
                // Every real change queues the old dummy for removal in City.RoadChanges; the
                // replacement dummy is built from the new segment.
                if (value == finalizerInput) return;

                if (finalizerInput != null)
                    finalizerInput.EndpointB = null;
                if (finalizerInput_DummyNext != null)
                {
                    City.RoadChanges.RemovedRoadSegs.Add(finalizerInput_DummyNext);
                }

                if (value == null)
                {
                    finalizerInput = null;
                    finalizerInput_DummyNext = null;
                }
                else
                {
                    value.EndpointB = this;

                    finalizerInput = value;

                    var geom = getEditingGeomFromFinalizerInput(value);
                    // The dummy reuses the input segment's Attributes, so its lane segments line
                    // up with the input's lanes.
                    finalizerInput_DummyNext = new RoadSeg(City, geom, value.Attributes); // make the dummy
                    // City?. allows a portal that has no city. The RemovedRoadSegs line above uses
                    // City without that guard.
                    City?.RoadChanges.AddedRoadSegs.Add(finalizerInput_DummyNext);
                }
                setNodeAttributes();
            }

        }

        /// <summary>
        /// Builds a straight run continuing past the segment's end along its end tangent. For an
        /// end at (10,0) with TanEnd (1,0), the result runs from (10,0) to (1010,0), with its
        /// control point at (510,0).
        /// </summary>
        private CircularArc getEditingGeomFromFinalizerInput(RoadSeg finalizerInput)
        {
            return new CircularArc()
            {
                Coord1 = finalizerInput.Coord2,

                Coord2 = finalizerInput.Coord2 + finalizerInput.TanEnd * 1000,

                CurvatureCtrlPt = finalizerInput.Coord2 + finalizerInput.TanEnd * 500
            };
        }

        #endregion
        #region Overrides for the City class

        const int maxLanes = 12;

        /// <summary>
        /// Portal geometry is bracketed by StartVertexGen/EndVertexGen on the static buffer. The
        /// arrows point from the centre to the output's start and from the input's end to the
        /// centre, showing the flow direction.
        /// </summary>
        public void Draw(VertexManager staticVertices)
        {
            staticVertices.StartVertexGen(this);

            staticVertices.Add(ShapeHelper.Circle(Center, radius, Color.DarkGreen, 1, elevation_PortalCircle));

            if (GeneratorOutput != null)
                staticVertices.Add(ShapeHelper.Arrow(Center, GeneratorOutput.Coord1, 2, Color.Orange, 1.5f, 1.5f));

            if (FinalizerInput2 != null)
                staticVertices.Add(ShapeHelper.Arrow(FinalizerInput2.Coord2, Center, 2, Color.Orange, 1.5f, 1.5f));

            staticVertices.EndVertexGen(this);
        }

        public override void DrawHovered(VertexManager userVertices)
        {
            userVertices.Add(ShapeHelper.Circle(Center, radius, Color.LightSeaGreen, 1, elevation_PortalCircleSelectionIndicator));
        }

        public override void DrawSelected(VertexManager userVertices)
        {
            userVertices.Add(ShapeHelper.Circle(Center, radius, Color.LightGreen, 1, elevation_PortalCircleSelectionIndicator));
        }

        /// <summary>
        /// Each access builds a fresh, invisible edit point. It reports hover only when this portal
        /// is the city's closest hovered object. Priority -1 is passed through to EditPoint.
        /// </summary>
        public override IEnumerable<EditPoint> DraggablePoints
        {
            get
            {
                var pointList = new List<EditPoint>();
                var portEdit = new EditPoint(Center, UpdatePortalLocation);
                portEdit.Visible = false;
                portEdit.HoverTest = () => City.ClosestHoveredObject == this;
                portEdit.Priority = -1;
                pointList.Add(portEdit);

                portEdit.MoveStarted += this.moveStarted;
                portEdit.MoveEnded += this.moveEnded;

                return pointList;
            }
        }

        /// <summary>
        /// Moves the centre to the new location, then drops any link whose end is now farther than
        /// EntryExitAddMode.LinkedThreshold. If either link is missing, it reconnects to the
        /// nearest free segment end within the threshold.
        /// </summary>
        public void UpdatePortalLocation(object sender, EditPointEventArgs e)
        {
            var delta = e.NewLocation - initCenter.Value;
            Center = initCenter.Value + delta;

            {
                if (GeneratorOutput != null && Vector2.Distance(Center, GeneratorOutput.Coord1) > EntryExitAddMode.LinkedThreshold)
                    GeneratorOutput = null;
            }

            {
                if (FinalizerInput2 != null && Vector2.Distance(Center, FinalizerInput2.Coord2) > EntryExitAddMode.LinkedThreshold)
                    FinalizerInput2 = null;
            }

            // The scan runs when either link is missing, but each result is applied only to a slot
            // that is still empty.
            if (GeneratorOutput == null || finalizerInput == null)
            {
                float bestOut = float.MaxValue;
                float bestIn = float.MaxValue;
                RoadSeg bestOutSeg = null;
                RoadSeg bestInSeg = null;

                // select best inputs
                var segs = City.GetAllSegsInRoads();
                foreach (var seg in segs)
                {
                    float distOut, distIn;
                    // Only ends with no endpoint yet count: a free start (EndpointA null) is an
                    // output candidate, and a free end (EndpointB null) is an input candidate.
                    if (seg.EndpointA == null)
                        distOut = Vector2.Distance(Center, seg.Coord1);
                    else
                        distOut = float.MaxValue;

                    if (seg.EndpointB == null)
                        distIn = Vector2.Distance(Center, seg.Coord2);
                    else
                        distIn = float.MaxValue;


                    // Keeps the closest candidate under the threshold. With a threshold of 10,
                    // ends at distances 4 and 7 leave the segment at 4 as the best.
                    if (distOut < EntryExitAddMode.LinkedThreshold && distOut < bestOut)
                    {
                        bestOutSeg = seg;
                        bestOut = distOut;
                    }

                    if (distIn < EntryExitAddMode.LinkedThreshold && distIn < bestIn)
                    {
                        bestInSeg = seg;
                        bestIn = distIn;
                    }
                }

                if (bestOutSeg != null && GeneratorOutput == null)
                    GeneratorOutput = bestOutSeg;

                if (bestInSeg != null && FinalizerInput2 == null)
                    FinalizerInput2 = bestInSeg;
            }

            NeedsRedraw = true;
        }

        /// <summary>
        /// Snapshots the centre and both links before a drag, so moveEnded can build the undo and
        /// redo steps. Redo and Undo also call it to replay a move.
        /// </summary>
        private void moveStarted()
        {
            initCenter = Center;
            initGen = GeneratorOutput;
            initFin = FinalizerInput2;

            moveOffset = Game1.WorldMousePos - Center;
        }

        /// <summary>
        /// Records history only for user-requested drags that actually moved the centre. It always
        /// clears initCenter at the end.
        /// </summary>
        private void moveEnded(object sender, EditPointEndMoveEventArgs e)
        {
            if (e.UserRequested)
            {
                if (initCenter != Center)
                {
                    var action = new HistoryAction();
                    action.Description = "Changing location of entry/exit";

                    var tempInitCenter = initCenter.Value;
                    var tempInitGen = initGen;
                    var tempInitFin = initFin;

                    var tempFinalCenter = Center;
                    var tempFinalGen = GeneratorOutput;
                    var tempFinalFin = FinalizerInput2;

                    var tempPortal = this;

                    // Replays the move with UserRequested false, so no nested history entry is
                    // made. It then reassigns the exact final links in case the proximity scan
                    // picked different ones.
                    action.Redo = () =>
                    {
                        tempPortal.moveStarted();
                        tempPortal.UpdatePortalLocation(null, new EditPointEventArgs(tempFinalCenter));
                        tempPortal.moveEnded(null, new EditPointEndMoveEventArgs(false));
                        tempPortal.GeneratorOutput = tempFinalGen;
                        tempPortal.FinalizerInput2 = tempFinalFin;
                    };

                    // Mirror of Redo: it moves back to the start centre and restores the links
                    // captured in moveStarted.
                    action.Undo = () =>
                    {
                        tempPortal.moveStarted();
                        tempPortal.UpdatePortalLocation(null, new EditPointEventArgs(tempInitCenter));
                        tempPortal.moveEnded(null, new EditPointEndMoveEventArgs(false));
                        tempPortal.GeneratorOutput = tempInitGen;
                        tempPortal.FinalizerInput2 = tempInitFin;
                    };

                    City.History.UserTookAction(action);
                }
            }
            this.initCenter = null;
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlanRankings Rankings { get; internal set; } // for schools/leisure/work - how attractive will they be to someone selecting from a list of choices (the one with the highest ranking should be considered the closest)
        #endregion
        #region Public non-XNA: For Camera object


        public float Radius
        {
            get
            {
                return radius;
            }
        }

        /// <summary>
        /// Approximates the circle with 12 points at 30° steps. For example, i = 3 gives π/2, which
        /// is the point (Center.X, Center.Y + radius).
        /// </summary>
        private Vector2[] bounds()
        {
            Vector2[] points = new Vector2[12];
            for (int i = 0; i < points.Length; i++)
            {
                var radians = (float)i / points.Length * MathHelper.TwoPi;
                var xn = Center.X + radius * (float)Math.Cos(radians);
                var yn = Center.Y + radius * (float)Math.Sin(radians);
                points[i] = new Vector2(xn, yn);
            }
            return points;
        }

        #endregion

        #region Public IVehicleRouter implementation

        /// <summary>
        /// Spawns vehicles according to world time since the last call. The first call only records
        /// the clock, so no burst comes from time before the first step. Each spawn picks an exit
        /// and a lane, and sets a starting speed.
        /// </summary>
        public void GenerateTraffic()
        {
            if (GeneratorOutput == null) return;
            if (updater == null)
                updater = new RouterTrafficUpdater(City);

            var currTicks = City.WorldTime.Ticks;
            if (first)
            {
                prevTicks = currTicks;
                first = false;
            }

            // Example: at 2 vehicles per second, 12,000,000 elapsed ticks spawn two vehicles and
            // leave 2,000,000 ticks in accum for the next call.
            accum += (currTicks - prevTicks);
            while (accum >= ticksBtwnVehicles)
            {
                // The interval is used up even when no lane can take the vehicle; in that case the
                // vehicle is not queued.
                accum -= ticksBtwnVehicles;
                var vehicle = new Vehicle(City);
                vehicle.State.DistOnControllingLs = 0;

                // Pick an exit for the vehicle
                var exitpt = chooseRandomExit();
                // When chooseRandomExit returns null, the vehicle gets no travel plan.
                if (exitpt != null)
                {
                    vehicle.State.Plan = new TravelPlan(vehicle);
                    vehicle.State.Plan.Entry = this;
                    vehicle.State.Plan.Exit = exitpt;
                }

                // find first available slot for this particular vehicle class

                /*
                 * As redundant/long-winded as this code is, this generate-traffic for sources mechanism tries to get traffic distributed well across the available lanes, rather than just accepting the first available lane, as was the original design.
                 * */

                var finalLanes = GeneratorOutput.LaneSegments;
                // Lanes are examined from the last index down. An empty lane wins at once;
                // otherwise the lane whose last vehicle leaves the largest gap wins, and that gap
                // must exceed 1.
                int best = int.MinValue;
                double longestStretchOfRoadThatCanFitVehicle = double.MinValue;
                var madeIt = false;

                // examine every row of vehicles, but some vehicle rows can be shorter, so examine every row every time.
                for (int i = finalLanes.Count - 1; i >= 0; i--)
                {
                    // we can place a vehicle in an empty row, so one was found, and we don't need to keep looking
                    if (finalLanes[i].Queue.Count == 0)
                    {
                        madeIt = true;
                        best = i;
                        break;
                    }

                    var veh = finalLanes[i].Queue.Last.Value;
                    var vState = veh.State;
                    // The free room behind the lane's last vehicle, after that vehicle's length
                    // and the new vehicle's SpaceGap. Example: a vehicle at 20 with length 5 and
                    // SpaceGap 2 leaves 13.
                    var gap = vState.DistOnControllingLs - vState.Vehicle.Length - vehicle.SpaceGap;
                    // keep track of the longest stretch on the road segment that is available
                    if (gap > longestStretchOfRoadThatCanFitVehicle && gap > 1)
                    {
                        madeIt = true;

                        longestStretchOfRoadThatCanFitVehicle = gap;
                        best = i;
                    }
                }

                if (madeIt)
                {
                    var chosenLs = finalLanes[best];

                    // calculate an initial speed based on the other vehicles in the lane
                    vehicle.State.Speed = GeneratorOutput.Attributes.SpeedLimit * vehicle.MaxSpeedPctOfLimit;
                    // In an occupied lane, the speed starts 5 above the base. Because acc starts
                    // at MinValue, the first pass always steps it back down to the base and
                    // evaluates IdmAcceleration. Later passes lower it by 5 until the acceleration
                    // is at least -25 or the speed drops below 1. Example: limit 31 × 1.0 gives
                    // 36, then 31, then 26 if 31 still decelerates too hard.
                    if (chosenLs.Queue.Last != null)
                    {
                        var gap = chosenLs.Queue.Last.Value.State.DistOnControllingLs - chosenLs.Queue.Last.Value.Length;
                        double acc = double.MinValue;
                        vehicle.State.Speed += 5;
                        while (acc < -25 && vehicle.State.Speed >= 1)
                        {
                            vehicle.State.Speed = Math.Max(0, vehicle.State.Speed - 5);
                            if (vehicle.State.Speed < 0)
                                vehicle.State.Speed = 0;
                            acc = updater.IdmAcceleration(vehicle, GeneratorOutput.Attributes.SpeedLimit, chosenLs.Queue.Last.Value.State.Speed, gap);
                        }
                    }

                    // Appended at the back of the lane queue, behind the vehicle whose gap was
                    // just measured.
                    chosenLs.Queue.AddLast(vehicle);
                }
            }
            // Updated after the loop so the next call measures only time that has not been counted
            // yet.
            prevTicks = currTicks;
        }

        /// <summary>
        /// Weighted pick over cumulative portions using a random value in [0,1). With portions 0.3
        /// and 0.7, a draw of 0.5 passes 0.3 and selects the second destination. If the portions
        /// sum below the draw, the result is null.
        /// </summary>
        private Portal chooseRandomExit()
        {
            var dests = this.Destinations;
            if (dests == null)
                dests = Destination.GetDefaultFor(this);

            double randomDbl = Game1.Rand.NextDouble();
            double total = 0;
            foreach (var dest in dests)
            {
                total += dest.Portion;
                if (randomDbl < total)
                    return dest.DestPortal;
            }

            return null;
        }

        /// <summary>
        /// Moves every vehicle queued on the dummy's lanes into finalizedVehicles and clears those
        /// lanes. It does nothing when there is no input segment.
        /// </summary>
        public void FinalizeTraffic()
        {
            if (FinalizerInput2 == null) return;

            foreach (var ls in finalizerInput_DummyNext.LaneSegments)
            {
                finalizedVehicles.AddRange(ls.Queue);
                ls.Queue.Clear();
            }
        }
        // only use this in City.Update
        internal IEnumerable<Vehicle> GetAndClearFinalizedVehicles()
        {
            // Copied to an array before clearing, so the returned sequence keeps its vehicles
            // after the buffer is emptied.
            var toReturn = finalizedVehicles.ToArray();
            finalizedVehicles.Clear();
            return toReturn;
        }



        #endregion

        #region Public IRoadEndpoint implementation

        public void RecalculateCrossingSegs(RoadSeg seg)
        {
            // do nothing?
        }

        public void RegenerateCrossingsFromSegToThis(RoadSeg seg)
        {
            // Rebuilds the dummy's geometry from the given segment's end and tangent, reapplies
            // the input's attributes, and reports the dummy as modified.
            finalizerInput_DummyNext.EditingGeom = getEditingGeomFromFinalizerInput(seg);
            finalizerInput_DummyNext.UpdateAttributesAndRecalcGeom(finalizerInput.Attributes);
            City.RoadChanges.ModifiedRoadSegs.Add(finalizerInput_DummyNext);
            NeedsRedraw = true;
        }

        public void RegenerateCrossingsFromThisToSeg(RoadSeg seg)
        {
            NeedsRedraw = true;
        }

        /// <summary>
        /// Both links are captured before either is cleared, so the undo restores the pair exactly,
        /// including a segment that was both input and output.
        /// </summary>
        public void NotifyOfDeletion(RoadSeg seg, ref Action undo)
        {
            var tempFinalizerInput = FinalizerInput2;
            var tempGeneratorOutput = GeneratorOutput;

            if (seg == FinalizerInput2)
                FinalizerInput2 = null;

            if (seg == GeneratorOutput)
                GeneratorOutput = null;

            undo = () =>
            {
                FinalizerInput2 = tempFinalizerInput;
                GeneratorOutput = tempGeneratorOutput;
                NeedsRedraw = true;
            };

            NeedsRedraw = true;
        }

        /// <summary>
        /// Goes through the setters, so endpoint back-links and the input dummy are rebuilt for the
        /// new segment.
        /// </summary>
        public void NotifyOfReplacement(RoadSeg oldSeg, RoadSeg newSeg)
        {
            if (FinalizerInput2 == oldSeg)
                FinalizerInput2 = newSeg;

            if (GeneratorOutput == oldSeg)
                GeneratorOutput = newSeg;

            NeedsRedraw = true;
        }

        #endregion

        /// <summary>
        /// Sets the radius only while it is still 0, and copies the centre on every access so hit
        /// tests follow a moved portal.
        /// </summary>
        private BoundingSphere mySphere
        {
            get
            {
                if (_sphere.Radius == 0)
                    _sphere.Radius = radius;

                _sphere.Center.X = Center.X;
                _sphere.Center.Y = Center.Y;
                _sphere.Center.Z = 0;

                return _sphere;
            }
        }

        #region HitTest implementation
        private BoundingSphere _sphere = new BoundingSphere();

        /// <summary>
        /// Intersects the mouse ray with the ground plane z = 0, makes a quick test against the
        /// bounding sphere, then confirms with the 12-point polygon from bounds().
        /// </summary>
        public override HitTestResult HitTest(Ray mouseRay)
        {
            // find whether we hit the ground
            var distOnRay = mouseRay.Intersects(new Plane(new Vector3(0, 0, 1), 0));

            if (distOnRay == null) // ray is parallel to plane and misses it (weird camera edge condition)
                return null;

            // The ground point is also the point the HitTestResult reports, together with the
            // distance along the ray.
            var pointOnPlane = mouseRay.Position + mouseRay.Direction * distOnRay.Value;

            // Look for a circle hit
            var hit = MyMath.IsInSphere(mySphere, mouseRay);

            // Do hit test
            if (hit == true)
            {
                // select vertex
                var testPt = bounds();
                var isInPoly = MyMath.IsInPolygon(testPt, new Vector2(pointOnPlane.X, pointOnPlane.Y));
                if (isInPoly == true)
                    return new HitTestResult(pointOnPlane, distOnRay.Value);
            }

            // No hit
            return null;
        }
        #endregion

        #region Implementation of IShowInDataTree

        ITreeNode pNode; // some say this is a bad idea, but it'll be faster.

        /// <summary>
        /// Created on first request and then reused; the setters keep it current through
        /// setNodeAttributes.
        /// </summary>
        public ITreeNode GetTreeNode()
        {
            if (pNode == null)
            {
                pNode = MyUIManager.Instance?.NewTreeNode();
                setNodeAttributes();
            }
            return pNode;
        }

        void setNodeAttributes()
        {
            if (pNode == null) return;

            pNode.Text = string.Format("Entry/exit ID: {0}", ID);
            pNode.Tag = this;

            // Children are rebuilt from scratch on each refresh, so a cleared link drops its
            // Output or Input child.
            pNode.Nodes.Clear();
            addEndpointNode(pNode, GeneratorOutput, "Output");
            addEndpointNode(pNode, FinalizerInput2, "Input");
        }

        /// <summary>
        /// Adds nothing for a null segment. The child's Tag holds the segment itself, and its label
        /// shows the segment's length as an integer.
        /// </summary>
        void addEndpointNode(ITreeNode parent, RoadSeg endpoint, string name)
        {
            if (endpoint != null)
            {
                var nod = MyUIManager.Instance?.NewTreeNode(string.Format("{0}: Road seg ID: {1}, Length {2}", name, endpoint.ID, (int)endpoint.Length));
                nod.Tag = endpoint;
                parent.Nodes.Add(nod);
            }
        }
        #endregion

        #region DataTree class and load
        internal List<Tuple<Portal, Destination>> DisabledSources;
        #endregion
    }

    /// <summary>
    /// Per-portal traffic settings. VehiclesPerSecond drives ticksBtwnVehicles, and 0 turns
    /// generation off.
    /// </summary>
    public class PortalAttributes
    {
        public double VehiclesPerSecond { get; set; }

        /// <summary>
        /// A shallow copy is enough because the only state is a double.
        /// </summary>
        public PortalAttributes Clone()
        {
            return (PortalAttributes)this.MemberwiseClone();
        }


        /// <summary>
        /// Two attribute sets are equal when their VehiclesPerSecond values match; any other object
        /// falls back to base (reference) equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PortalAttributes)
            {
                var other = (PortalAttributes)obj;
                return VehiclesPerSecond == other.VehiclesPerSecond;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return VehiclesPerSecond.GetHashCode();
        }
    }

}
