/*
 * Tests of the city simulation and its editor, run against a sample T-intersection city or the
 * full Game1 loop. Some tests call modes, commands and statistics directly on the city object.
 * Others build a Game1 on a WinForms panel and feed it scripted frames through GetMockFrame,
 * checking each result in AfterMockFrameProcessed, then exit once the script ends.
 * MyUIManager.Instance is static, so every test sets it first, to a WinForms manager or to null.
 * Undo and redo are tested by processing UndoCmd and RedoCmd on the same city the change was made
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.Modes;
using WindowsGame1.MyUI;
using WindowsGame1.Stats;
using WindowsGame1.TestData;
using WinFormsGameUi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// There are no shared fields, so each test builds its own city. Static state such as
    /// MyUIManager.Instance and Game1.WorldMousePos is set inside each test that depends on it.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// A frame as the front end's input ends up: the commands, and the mouse straight above the
        /// given world location.
        /// </summary>
        static FrameDebugInfo frame(Vector2? mouseAt, double ms, params UserCmd[] cmds)
        {
            // With no commands, EventInput is null, not an empty list. The ray starts at Z = 100
            // and only its Z direction is set, to -1, so it travels 100 units down to Z = 0 over
            // (x, y). A null mouseAt leaves MouseRay null.
            return new FrameDebugInfo
            {
                ElapsedMilliseconds = ms,
                EventInput = cmds.Length > 0 ? cmds.ToList() : null,
                MouseRay = mouseAt == null ? null : new RayXaml { PositionX = mouseAt.Value.X, PositionY = mouseAt.Value.Y, PositionZ = 100, DirectionZ = -1 }
            };
        }

        /// <summary>
        /// Each step pairs a lazy frame builder with a check. The builder runs only when its frame
        /// is requested, so it can read values stored by earlier checks, such as seg and onRoad.
        /// </summary>
        [Fact]
        public void Game1_RunsFrontEndCommands_ThroughItsMockFrames()
        {
            // The manager and its TreeUpdated hook are set before Game1 is constructed. The second
            // step relies on treeUpdates[0] being the first tree event of the run.
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            var treeUpdates = new List<TreeEventArgs>();
            MyUIManager.Instance.TreeUpdated = e => treeUpdates.Add(e);

            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                // Picks the game's own mode instance of type T from ModeList. ModeCmd then
                // switches to the object the game already holds, not to a new mode.
                GameMode mode<T>() => game.ModeList.First(m => m is T);
                // Outer locals that the steps write and later steps read. The closures capture
                // them, so a value set in one step's check is visible to the next step's builder.
                RoadSeg seg = null;
                Vector2 onRoad = Vector2.Zero;
                Vehicle car = null;
                DateTime time = default(DateTime);
                double distAtStep = 0;

                // Each step builds its frame when it is due, then checks what the frame did.
                var steps = new List<Tuple<Func<FrameDebugInfo>, Action>>
                {
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() =>
                    {
                        // The default sample (Circle): its third quarter has no cars yet.
                        seg = game.City.GetAllSegsInRoads().ElementAt(2);
                        // The second lane of the third segment. Its midpoint, half of
                        // CurveCompensatedLength along the lane, serves as the click point for
                        // selecting the segment and later for adding a car.
                        var ls = seg.LaneSegments[1];
                        onRoad = ls.GetLocation(ls.CurveCompensatedLength / 2);
                        // Stops the simulation before anything else, so world time moves only when
                        // a later step asks it to.
                        return frame(null, 16, new StopCmd(), new ModeCmd(mode<InspectMode>()));
                    }, () =>
                    {
                        Assert.IsType<InspectMode>(game.ActiveMode);
                    }),
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(onRoad, 16, new ClickCmd()), () =>
                    {
                        // The first Draw handed the new city's objects to the tree.
                        Assert.True(treeUpdates[0].ClearAll);
                        // Clicking at onRoad in InspectMode made seg the hovered object and
                        // selected it.
                        Assert.True(treeUpdates[0].ToAdd.Contains(seg));
                        Assert.Same(seg, game.City.ClosestHoveredObject);
                        Assert.True(seg.IsSelected);
                    }),
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(null, 16, new ModeCmd(mode<EditMode>())), () =>
                    {
                        // Entering EditMode sent a tree update that selects seg, carrying over the
                        // existing selection.
                        Assert.True(treeUpdates.Any(e => e.ToSelect.Contains(seg)));
                        Assert.IsType<EditMode>(game.ActiveMode);
                    }),
                    // Leaving EditMode ends it, which clears the selection.
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(null, 16, new ModeCmd(mode<CarsAddMode>())), () =>
                    {
                        Assert.IsType<CarsAddMode>(game.ActiveMode);
                        Assert.False(seg.IsSelected);
                    }),
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(onRoad, 16, new ClickCmd()), () =>
                    {
                        // In CarsAddMode the click adds a car on that lane. Single() fails unless
                        // exactly one vehicle is queued there. The world time and the car's
                        // distance are recorded as a baseline for the later checks.
                        car = seg.LaneSegments[1].Queue.Single();
                        time = game.City.WorldTime;
                        distAtStep = car.State.DistOnControllingLs;
                    }),
                    // Stopped: only a single step moves time on, by that frame's time.
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(null, 50), () => Assert.Equal(time, game.City.WorldTime)),
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(null, 50, new DoSingleTimestepCmd()), () =>
                    {
                        // DoSingleTimestepCmd advances world time by exactly this frame's 50 ms.
                        // For example, a time T becomes T + 50 ms.
                        Assert.Equal(time.AddMilliseconds(50), game.City.WorldTime);
                        time = game.City.WorldTime;
                    }),
                    Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(null, 100, new RunCmd()), () => Assert.Equal(time.AddMilliseconds(100), game.City.WorldTime)),
                };
                // Thirty frames of 100 ms each with no commands or checks. That is 3000 ms of
                // running, at the rate the RunCmd step checked, so the car has time to move before
                // the final assertion.
                for (int i = 0; i < 30; i++)
                    steps.Add(Tuple.Create<Func<FrameDebugInfo>, Action>(() => frame(null, 100), () => { }));

                // Both hooks read index. A step's frame and its check pair up only if the game
                // asks for a frame and then reports it processed, once per frame. The check is the
                // only place index is incremented.
                int index = 0;
                game.IsMouseInWindow = () => false;
                game.GetMockFrame = () => steps[index].Item1();
                game.AfterMockFrameProcessed = () =>
                {
                    steps[index].Item2();
                    // After the last step's check, Exit ends game.Run.
                    if (++index == steps.Count)
                        game.Exit();
                };
                game.Run();

                // Proves every step ran. If Run returned early, index would be smaller than the
                // step count.
                Assert.Equal(steps.Count, index);
                // The added car drove on once the simulation ran.
                Assert.True(car.State.ControllingLs != seg.LaneSegments[1] || car.State.DistOnControllingLs > distAtStep);
            }
        }

        /// <summary>
        /// Delete in EditMode removes the selected objects, one history entry each; undo puts back
        /// everything the deletion unhooked, and redo deletes again.
        /// </summary>
        [Fact]
        public void DeleteKey_DeletesSelected_UndoRestoresLinks()
        {
            // No UI manager: the EditMode and undo/redo commands run here without one.
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            var mode = new EditMode(city);
            mode.Activate(null);
            var isec = city.Intersections.Single();
            // Delete reaches the mode as a Hover with Keys.Delete in the key list. The objects
            // marked IsSelected decide what gets removed.
            Action delete = () => mode.Hover(new Vector2(1000, 1000), new[] { Keys.Delete });
            // Undo and redo are processed straight on the city, with no game loop.
            Action undo = () => new UndoCmd(1).Process(city);
            Action redo = () => new RedoCmd(1).Process(city);

            // A road of one segment, from the intersection to a portal, goes with its segment.
            var portal = city.Portals.First();
            // The first portal's FinalizerInput2 is a segment whose road has only that segment.
            // Deleting the segment should therefore remove the whole road.
            var exitSeg = portal.FinalizerInput2;
            var exitRoad = city.Roads.Single(r => r.Segments.Contains(exitSeg));
            // The crossings into exitSeg are captured before the deletion. After undo, the same
            // objects must be back in isec.Crossings.
            var exitCrossings = isec.Crossings.Where(c => c.Dest == exitSeg).ToList();
            Assert.NotEmpty(exitCrossings);
            exitSeg.IsSelected = true;
            delete();
            Assert.False(city.Roads.Contains(exitRoad));
            Assert.Null(portal.FinalizerInput2);
            Assert.Empty(isec.Crossings.Where(c => c.Dest == exitSeg));
            undo();
            Assert.True(city.Roads.Contains(exitRoad));
            Assert.True(exitRoad.Segments.Contains(exitSeg));
            Assert.Same(exitSeg, portal.FinalizerInput2);
            Assert.True(exitCrossings.All(isec.Crossings.Contains));

            // After undo, the portal is relinked as exitSeg's EndpointB and comes back unselected.
            portal.IsSelected = true;
            delete();
            Assert.False(city.Portals.Contains(portal));
            Assert.Null(exitSeg.EndpointB);
            undo();
            Assert.True(city.Portals.Contains(portal));
            Assert.Same(portal, exitSeg.EndpointB);
            Assert.False(portal.IsSelected);

            // A single crossing deleted on its own, without touching its segments.
            var crossing = isec.Crossings.First();
            crossing.IsSelected = true;
            delete();
            Assert.False(isec.Crossings.Contains(crossing));
            undo();
            Assert.True(isec.Crossings.Contains(crossing));

            // Deleting the intersection clears the endpoint on both segments of the earlier
            // crossing. Undo relinks both, and redo removes the intersection again.
            isec.IsSelected = true;
            delete();
            Assert.False(city.Intersections.Contains(isec));
            Assert.Null(crossing.Src.EndpointB);
            Assert.Null(crossing.Dest.EndpointA);
            undo();
            Assert.True(city.Intersections.Contains(isec));
            Assert.Same(isec, crossing.Src.EndpointB);
            Assert.Same(isec, crossing.Dest.EndpointA);
            redo();
            Assert.False(city.Intersections.Contains(isec));
        }

        /// <summary>
        /// A sample is taken once world time reaches each whole interval; vehicles are counted per
        /// route, and a sub-view holds only its entry's routes.
        /// </summary>
        [Fact]
        public void Statistics_SampleEveryIntervalOfWorldTime()
        {
            // Three statistics read the same city. Each keeps its own sampling state, so speed.Run
            // still returns true after count has sampled.
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            var count = new VehicleCountStat(city);
            var planned = new PlannedDestinationStat(city);
            var speed = new AverageSpeedStat(city);

            // The first Run at the beginning of time takes a sample. A second Run at the same time
            // does not.
            Assert.True(count.Run());
            Assert.False(count.Run());
            Assert.True(speed.Run());

            var west = city.Portals.First();
            var north = city.Portals.ElementAt(1);
            var lane = west.GeneratorOutput.LaneSegments[0];
            // Exactly one car goes on the west portal's first generator lane. Its plan, west to
            // north, puts it in a single route series of the planned-destination statistic.
            lane.AddCarCenteredAt(50);
            var v = lane.Queue.Single();
            v.State.Plan = new TravelPlan(v) { Entry = west, Exit = north };

            // At 9 s no sample is due. At 25 s one is taken. At 29 s none is due again.
            city.WorldTime = city.BeginningOfTime.AddSeconds(9);
            Assert.False(count.Run());
            city.WorldTime = city.BeginningOfTime.AddSeconds(25);
            Assert.True(count.Run());
            Assert.True(planned.Run());
            city.WorldTime = city.BeginningOfTime.AddSeconds(29);
            Assert.False(count.Run());

            var counts = count.Results(null).Single();
            // Points are (seconds since BeginningOfTime, vehicle count): the first sample at 0
            // with no cars, and the sample at 25 s with the one car. The x value is the world time
            // when Run was called.
            Assert.Equal(new[] { Tuple.Create(0.0, 0.0), Tuple.Create(25.0, 1.0) }, counts);
            Assert.Equal(2, count.AllSeriesResultsCount);
            // No vehicles means no speed: a gap, not zero.
            Assert.Equal(double.MinValue, speed.Results(null).Single().Single().Item2);

            // Series names are filtered by the "Entry ID n" text. The west entry has 2 series, and
            // null returns every series, which is more.
            var westView = planned.MatchingSeriesNames("Entry ID " + west.ID);
            Assert.Equal(2, westView.Length);
            Assert.True(planned.MatchingSeriesNames(null).Length > westView.Length);
            var westResults = planned.Results("Entry ID " + west.ID);
            // planned ran only once, so each series holds one sample. The series whose name ends
            // with the north exit's ID counts the car as 1.
            Assert.Equal(1.0, westResults[Array.FindIndex(westView, n => n.EndsWith("Exit ID " + north.ID))].Single().Item2);
            // The west series sum to exactly 1, so every west series other than the north one
            // holds 0.
            Assert.Equal(0.0, westResults.Sum(r => r.Single().Item2) - 1.0);
        }

        [Fact]
        public void IntersectionDialog_RemovingTheController_IsOneUndoableCommand()
        {
            // A WinForms manager is needed here because the dialog goes through its ShowDialog
            // hook.
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            City city = new TIntersection().GetSample();
            Intersection isec = city.Intersections.Single();
            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                // The user picks "(none)" and closes the dialog.
                MyUIManager.Instance.ShowDialog = req => { ((IFormIntersection)req.Form).ControllerType = null; req.Closed(req.Form); };
                // The replaced ShowDialog closes the dialog at once, so when the call returns the
                // command is already queued in game.EventInput. The test processes it against its
                // own city instead of running the game.
                ShowWindowHelper.ShowIntersectionWindow(isec, game);
                ((SetIntersectionControllerCmd)game.EventInput.Single()).Process(city);
                Assert.Null(isec.Controller);
                new UndoCmd(1).Process(city);
                // Undo brings back a controller of the TimedTrafficLight type. Only the type is
                // checked.
                Assert.IsType<WindowsGame1.CityXaml_1_0_7.TrafficControllers.TimedTrafficLight>(isec.Controller);
            }
        }

        /// <summary>
        /// A reversed road runs its segments last to first, each one ending where the next
        /// begins.
        /// </summary>
        [Fact]
        public void Road_CloneReverse_ChainsTheReversedSegments()
        {
            MyUIManager.Instance = null;
            var road = new TIntersection().GetSample().Roads.First();
            var reversed = road.CloneReverse();
            // The first sample road has 3 segments, and its reverse keeps that count.
            Assert.Equal(3, reversed.Segments.Count);
            // The reversed road starts where the original ended. Joins are compared within 0.01
            // units to allow for float error.
            Assert.True(Vector2.Distance(road.Segments.Last().Coord2, reversed.Segments.First().Coord1) < 0.01f);
            for (int i = 0; i < reversed.Segments.Count - 1; i++)
                Assert.True(Vector2.Distance(reversed.Segments[i].Coord2, reversed.Segments[i + 1].Coord1) < 0.01f);
        }

        /// <summary>
        /// Dragging a transition handle at either end of a segment whose neighbour has other lanes
        /// puts an intersection between them; undo puts the fan back on both, redo the
        /// intersection.
        /// </summary>
        [Fact]
        public void TransitionHandleDrag_UndoRestoresTheFan()
        {
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            var mode = new EditMode(city);
            mode.Activate(null);
            var road = city.Roads.First();
            RoadSeg upstream = road.Segments[1], downstream = road.Segments[2];
            // A precondition: the two neighbouring segments have different Attributes objects,
            // which this test needs for the transition.
            Assert.NotSame(upstream.Attributes, downstream.Attributes);

            // The start handle of the downstream segment lies 5 to the left of the join, the end
            // handle of the upstream one 5 to the right.
            foreach (var drag in new[] { Tuple.Create(downstream, new Vector2(-100, 5)), Tuple.Create(upstream, new Vector2(-100, -5)) })
            {
                // Only the segment whose handle is dragged is selected. WorldMousePos is static
                // and is set to the drag start before StartDrag.
                drag.Item1.IsSelected = true;
                Game1.WorldMousePos = drag.Item2;
                // StartDrag must accept the handle at this point, otherwise no drag happens.
                Assert.True(mode.StartDrag(drag.Item2, new Keys[0]));
                // Drags 2 units in -X from the handle.
                mode.Drag(drag.Item2, drag.Item2 + new Vector2(-2, 0), new Keys[0]);
                mode.EndDrag(drag.Item2 + new Vector2(-2, 0), new Keys[0]);
                drag.Item1.IsSelected = false;
                // After either drag, both segments end at the same new intersection.
                var transition = Assert.IsType<Intersection>(downstream.EndpointA);
                Assert.Same(transition, upstream.EndpointB);

                new UndoCmd(1).Process(city);
                Assert.False(city.Intersections.Contains(transition));
                // Undo removes that intersection and links the pair through one-member fans
                // pointing at each other.
                Assert.Same(upstream, Assert.IsType<SegFan>(downstream.EndpointA).Single());
                Assert.Same(downstream, Assert.IsType<SegFan>(upstream.EndpointB).Single());

                new RedoCmd(1).Process(city);
                Assert.Same(transition, downstream.EndpointA);
                Assert.Same(transition, upstream.EndpointB);
                // A final undo returns to the fan layout, so the second iteration starts from the
                // same city as the first.
                new UndoCmd(1).Process(city);
            }
        }

        /// <summary>
        /// A road started on the side of another road splits it at once; leaving the mode before
        /// the first segment is done puts the other road back, linked to its portal, and the next
        /// road starts free.
        /// </summary>
        [Fact]
        public void RoadsCreateMode_EndBeforeTheFirstSegment_ReversesTheSideSplit()
        {
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            // Snapshots the segments and counts so that End can be checked to restore the city
            // exactly.
            var segs = city.GetAllSegsInRoads().ToList();
            int intersections = city.Intersections.Count, roads = city.Roads.Count;
            var mode = new RoadsCreateMode(city);
            mode.Activate(null);

            // A single click at (-350, -7), beside an existing road, already adds an intersection
            // before any segment is finished.
            mode.SingleClick(new Vector2(-350, -7), new Keys[0]);
            Assert.NotEqual(intersections, city.Intersections.Count);
            mode.End();
            Assert.Equal(intersections, city.Intersections.Count);
            Assert.Equal(roads, city.Roads.Count);
            // The same segments remain, compared in ID order.
            Assert.Equal(segs.OrderBy(rs => rs.ID), city.GetAllSegsInRoads().OrderBy(rs => rs.ID));
            // Every portal is linked both ways again, to the segments it held before the split.
            Assert.All(city.Portals, portal =>
            {
                Assert.Contains(portal.GeneratorOutput, segs);
                Assert.Same(portal, portal.GeneratorOutput.EndpointA);
                Assert.Contains(portal.FinalizerInput2, segs);
                Assert.Same(portal, portal.FinalizerInput2.EndpointB);
            });

            // Reactivates the mode and starts a road in free space. The new road's only segment
            // must not keep an EndpointA left over from the undone split.
            mode.Activate(null);
            mode.SingleClick(new Vector2(200, 200), new Keys[0]);
            mode.Hover(new Vector2(200, 300), new Keys[0]);
            mode.Hover(new Vector2(200, 300), new Keys[0]);
            Assert.Null(city.Roads.Last().Segments.Single().EndpointA);
        }

        /// <summary>
        /// A road drawn across another one close to the join of two of its segments, near the
        /// portal that feeds it; undo links the crossed road to its portal and to its next
        /// segment again.
        /// </summary>
        [Fact]
        public void RoadsCreateMode_CrossingNearAJoin_UndoRelinksTheCrossedRoad()
        {
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            var road = city.Roads.First();
            RoadSeg first = road.Segments[0], second = road.Segments[1];
            var portal = city.Portals.First();
            int intersections = city.Intersections.Count;
            var mode = new RoadsCreateMode(city);
            mode.Activate(null);

            // Three clicks draw a road across the first road, near the join of its first and
            // second segments. The first segment is replaced in that road.
            mode.SingleClick(new Vector2(-203.5f, 60), new Keys[0]);
            mode.SingleClick(new Vector2(-203.5f, -60), new Keys[0]);
            mode.SingleClick(new Vector2(-203.25f, 0), new Keys[0]);
            Assert.False(road.Segments.Contains(first));
            Assert.NotEqual(intersections, city.Intersections.Count);

            new UndoCmd(1).Process(city);
            Assert.Equal(intersections, city.Intersections.Count);
            Assert.True(road.Segments.Contains(first));
            // Undo puts the first segment back as the portal's GeneratorOutput and relinks it to
            // the second segment through single-member fans at the join.
            Assert.Same(first, portal.GeneratorOutput);
            Assert.Same(portal, first.EndpointA);
            Assert.Same(second, Assert.IsType<SegFan>(first.EndpointB).Single());
            Assert.Same(first, Assert.IsType<SegFan>(second.EndpointA).Single());
        }

        /// <summary>
        /// A road that ends at an angle inside another road's pavement conflicts with it: the end
        /// caps are tested against that road's own edges.
        /// </summary>
        [Fact]
        public void RoadSplit_RoadEndingAtAnAngleInsideAnotherRoad_Conflicts()
        {
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            var crossed = city.Roads.First().Segments[0];
            var end = new Vector2(-350, -10);
            // (-1, 1) has length √2, so dividing by √2 and scaling by 80 gives a straight segment
            // 80 long at 45°. It ends at (-350, -10), inside the crossed segment.
            var seg = RoadSeg.CreateStraight(city, end + new Vector2(-1, 1) * 80 / (float)Math.Sqrt(2), end, crossed.Attributes);
            // Conflicts are checked both ways: the existing segment's periods list the new
            // segment, and the new segment's periods list the crossed one.
            var lists = RoadSplit.GetCombinedClearPeriods(seg, null, null);
            Assert.Contains(lists.Existing[crossed], period => period.Conflicting.Contains(seg));
            Assert.Contains(lists.New, period => period.Conflicting.Contains(crossed));
        }

        /// <summary>
        /// A crossing from a segment at one intersection into a segment at another merges the two;
        /// undo gives the losing segment its own intersection back.
        /// </summary>
        [Fact]
        public void NewCrossingMode_MergingTwoIntersections_UndoRestoresTheEnds()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            var city = new TIntersection().GetSample();
            RoadSeg from = city.Roads.First().Segments[2];
            // Builds a second intersection and a one-segment road from (-60, 60) to (-60, 160)
            // that starts at it. The road uses the same attributes as the from segment.
            var other = new Intersection(city);
            city.Intersections.Add(other);
            var road = new Road(city);
            city.Roads.Add(road);
            var to = RoadSeg.CreateStraight(city, new Vector2(-60, 60), new Vector2(-60, 160), from.Attributes);
            road.Segments.Add(to);
            to.EndpointA = other;
            // The intersection at the end of from, expected to absorb the other one.
            Intersection kept = (Intersection)from.EndpointB;

            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                var fromLs = from.LaneSegments[0];
                // These frames are built up front, unlike the first test's lazy builders, because
                // every position they need exists before the run.
                var steps = new List<Tuple<FrameDebugInfo, Action>>
                {
                    Tuple.Create<FrameDebugInfo, Action>(frame(null, 16, new LoadGameCmd(city)), () => { }),
                    Tuple.Create<FrameDebugInfo, Action>(frame(null, 16, new ModeCmd(game.ModeList.First(m => m is NewCrossingMode))), () => { }),
                    Tuple.Create<FrameDebugInfo, Action>(frame(fromLs.GetLocation(fromLs.CurveCompensatedLength - 3), 16, new ClickCmd()), () => { }),
                    Tuple.Create<FrameDebugInfo, Action>(frame(to.LaneSegments[0].GetLocation(3), 16, new ClickCmd()), () =>
                    {
                        Assert.Same(kept, to.EndpointA);
                        Assert.Contains(kept.Crossings, cr => cr.Src == from && cr.Dest == to);
                    }),
                    Tuple.Create<FrameDebugInfo, Action>(frame(null, 16, new UndoCmd(1)), () =>
                    {
                        // Undo gives to its own intersection back and drops the crossing from
                        // kept, while from stays on kept.
                        Assert.Same(other, to.EndpointA);
                        Assert.Same(kept, from.EndpointB);
                        Assert.DoesNotContain(kept.Crossings, cr => cr.Dest == to);
                    }),
                };
                // The same step loop as the first test: each check advances index, and the last
                // one exits the game.
                int index = 0;
                game.IsMouseInWindow = () => false;
                game.GetMockFrame = () => steps[index].Item1;
                game.AfterMockFrameProcessed = () =>
                {
                    steps[index].Item2();
                    if (++index == steps.Count)
                        game.Exit();
                };
                game.Run();
                Assert.Equal(steps.Count, index);
            }
        }
    }
}
