using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.Modes;
using WindowsGame1.MyUI;
using WindowsGame1.TestData;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        const string DefaultSample = "(default)";

        public static IEnumerable<object[]> Samples()
        {
            return TestDataManager.GetSamplesList().Select(s => new object[] { s.Name })
                .Concat(new[] { new object[] { DefaultSample } });
        }

        /// <summary>
        /// One running frame as Game1.updateHelper drives the city.
        /// </summary>
        static void step(City city)
        {
            if (city.RoadChanges.RelinkRequired)
                city.RelinkRelevantRoads();
            city.AddElapsedGameMilliseconds(50);
            city.TrafficUpdater.UpdateTraffic(null);
            city.TrafficUpdater.UpdateTrafficControllers(true, null);
        }

        static void run(City city, double seconds)
        {
            for (int f = 0; f < seconds * 20; f++)
                step(city);
        }

        /// <summary>
        /// 150 s of world time: cars keep changing segments in both halves of the run and pass
        /// through the intersections, never onto a red one unless already merging; every
        /// controller serves more than one stage, each for its green time, turning each served
        /// crossing red and green (or blue); and a merge ends once the car is past the
        /// intersection.
        /// </summary>
        [Theory]
        [MemberData(nameof(Samples))]
        public void Sample_Loads_ThenCarsMoveThroughItsLights(string name)
        {
            MyUIManager.Instance = null;
            var sample = name == DefaultSample ? TestDataManager.GetDefault() : TestDataManager.GetSamplesList().Single(s => s.Name == name);
            City city = sample.GetSample();

            var lastSeg = new Dictionary<Vehicle, RoadSeg>();
            var segChanges = new int[2];
            var throughIntersection = new HashSet<Vehicle>();
            var controllers = city.Intersections.Select(i => i.Controller).Where(c => c != null && c.Stages.Count > 0).ToList();
            var served = controllers.ToDictionary(c => c, c => new HashSet<Stage>());
            var stageChanges = controllers.ToDictionary(c => c, c => 0);
            var stageBefore = new Dictionary<TrafficController, Stage>();
            var phases = city.GetAllCrossings().ToDictionary(cr => cr, cr => new HashSet<SignalPhase>());
            var phaseBefore = new Dictionary<RoadSeg, SignalPhase>();

            const int frames = 3000;
            for (int f = 0; f < frames; f++)
            {
                foreach (var rs in city.GetAllSegsInIntersections())
                    phaseBefore[rs] = rs.Phase;
                step(city);
                foreach (var v in city.GetAllVehicles())
                {
                    var rs = v.State.ControllingLs.RoadSeg;
                    if (lastSeg.TryGetValue(v, out var prev) && prev != rs)
                    {
                        segChanges[f * 2 / frames]++;
                        // a car already merging has committed to go
                        if (!(prev.ParentRouter is Intersection) && rs.ParentRouter is Intersection && v.State.MergeInfo == null)
                            Assert.NotEqual(SignalPhase.Red, phaseBefore[rs]);
                    }
                    lastSeg[v] = rs;
                    if (rs.ParentRouter is Intersection)
                        throughIntersection.Add(v);
                    Assert.True(v.State.MergeInfo == null || rs.ParentRouter is Intersection || v.State.MyNext?.RoadSeg.ParentRouter is Intersection);
                }
                foreach (var c in controllers)
                {
                    if (f > 0 && c.CurrentStage != stageBefore[c])
                        stageChanges[c]++;
                    stageBefore[c] = c.CurrentStage;
                    served[c].Add(c.CurrentStage);
                }
                foreach (var kv in phases)
                    kv.Value.Add(kv.Key.CrossingPairs[0].Item1.Phase);
            }

            Assert.True(segChanges[0] > 0 && segChanges[1] > 0);
            if (city.Intersections.Any())
                Assert.NotEmpty(throughIntersection);
            foreach (var c in controllers)
            {
                Assert.True(served[c].Count >= Math.Min(2, c.Stages.Count));
                // the samples' stages keep the default green of 30 s (or longer)
                Assert.True(stageChanges[c] <= 150 / 30 + 1);
                foreach (var entry in served[c].SelectMany(s => s))
                {
                    Assert.True(phases[entry.Crossing].Contains(SignalPhase.Red));
                    Assert.True(phases[entry.Crossing].Contains(entry.Priority == Priority.Yield ? SignalPhase.Blue : SignalPhase.Green));
                }
            }
        }

        /// <summary>
        /// The user's stage command carries the 1-based display number; the light holds that
        /// stage, with its crossings green or blue and the others red, and cycles again once it is
        /// released.
        /// </summary>
        [Fact]
        public void ManualStage_HoldsTheStageOfThatNumber_UntilReleased()
        {
            MyUIManager.Instance = null;
            var city = new FourWayLeftYields().GetSample();
            var isec = city.Intersections.Single(i => i.Controller != null);
            var ctrl = isec.Controller;
            var third = ctrl.Stages[2];

            new SetControllerStageCmd { IntersectionID = isec.ID.Value, DisplayNumber = 3 }.Process(city);
            run(city, 60);
            Assert.Same(third, ctrl.CurrentStage);
            foreach (var cr in isec.Crossings)
            {
                var entry = third.FirstOrDefault(e => e.Crossing == cr);
                var expected = entry == null ? SignalPhase.Red : entry.Priority == Priority.Yield ? SignalPhase.Blue : SignalPhase.Green;
                Assert.All(cr.CrossingPairs.SelectMany(p => p.Segments), rs => Assert.Equal(expected, rs.Phase));
            }

            new UnsetControllerStageCmd { IntersectionID = isec.ID.Value }.Process(city);
            // Its green has run long enough, so after yellow and all-clear the next stage follows.
            run(city, 8);
            Assert.Same(ctrl.Stages[3], ctrl.CurrentStage);
            run(city, 90);
            Assert.NotSame(third, ctrl.CurrentStage);
        }

        /// <summary>
        /// A queue stays ordered front (largest distance) first whatever hint it is given, even a
        /// node of another queue or one already removed, and each car added is driven by that
        /// lane.
        /// </summary>
        [Fact]
        public void VehicleQueue_OrdersByDistance_AndTakesOverTheCar()
        {
            MyUIManager.Instance = null;
            var city = new Circle().GetSample();
            var lane = city.GetAllSegsInRoads().ElementAt(2).LaneSegments[0];
            var queue = lane.Queue;
            var otherQueuesNode = city.GetAllSegsInRoads().First().LaneSegments[0].Queue.First;
            Vehicle car(double dist)
            {
                var v = new Vehicle(city);
                v.State.DistOnControllingLs = dist;
                return v;
            }

            queue.AddLast(car(50));
            queue.AddAtSpecificDistance(car(10), otherQueuesNode);
            queue.AddAtSpecificDistance(car(80), queue.Last);
            var removed = queue.AddAtSpecificDistance(car(20));
            queue.Remove(removed);
            queue.AddAtSpecificDistance(car(30), removed);
            queue.AddAtSpecificDistance(car(60), queue.Last);

            Assert.Equal(new double[] { 80, 60, 50, 30, 10 }, queue.Select(v => v.State.DistOnControllingLs));
            Assert.All(queue, v => Assert.Same(lane, v.State.ControllingLs));
            Assert.All(queue, v => Assert.True(lane.NextList.Contains(v.State.MyNext)));
        }

        /// <summary>
        /// In DeleteMode a click on a car hits the car rather than the road under it, and only
        /// that car goes.
        /// </summary>
        [Fact]
        public void DeleteMode_ClickOnACar_DeletesThatCar()
        {
            MyUIManager.Instance = null;
            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                Vehicle car = null;
                int count = 0;
                var frames = new List<Func<FrameDebugInfo>>
                {
                    () => new FrameDebugInfo { ElapsedMilliseconds = 16, EventInput = new List<UserCmd> { new StopCmd(), new ModeCmd(game.ModeList.First(m => m is DeleteMode)) } },
                    () =>
                    {
                        car = game.City.GetAllVehicles().ElementAt(5);
                        count = game.City.VehiclesCount;
                        var at = car.State.Center;
                        return new FrameDebugInfo
                        {
                            ElapsedMilliseconds = 16,
                            EventInput = new List<UserCmd> { new ClickCmd() },
                            MouseRay = new RayXaml { PositionX = at.X, PositionY = at.Y, PositionZ = 100, DirectionZ = -1 },
                        };
                    },
                };
                int index = 0;
                game.IsMouseInWindow = () => false;
                game.GetMockFrame = () => frames[index]();
                game.AfterMockFrameProcessed = () =>
                {
                    if (++index == frames.Count)
                        game.Exit();
                };
                game.Run();

                Assert.Equal(count - 1, game.City.VehiclesCount);
                Assert.False(game.City.GetAllVehicles().Contains(car));
                Assert.Equal(4, game.City.Roads.Single().Segments.Count);
            }
        }

        /// <summary>
        /// A width change from three narrow lanes to two wide ones: the outer two merge into one
        /// and the third goes on, so the main run starts at the first pair (lane 0 to lane 0)
        /// and the merging lane 1 gets its own partition, which yields.
        /// </summary>
        [Fact]
        public void WidthChange_MainRunKeepsItsFirstPair()
        {
            MyUIManager.Instance = null;
            var city = new City();
            var before = RoadSeg.CreateStraight(city, new Vector2(0, 0), new Vector2(100, 0), new RoadAttributes { NumStraight = 3, LaneWidth = 3 });
            var after = RoadSeg.CreateStraight(city, new Vector2(100, 0), new Vector2(200, 0), new RoadAttributes { NumStraight = 2, LaneWidth = 6 });
            var b = before.LaneSegments;
            var a = after.LaneSegments;

            var parts = new WidthChangeMethod().Map(b, a).ToList();

            var main = parts.Single(p => p.IsMain);
            Assert.Equal(new[] { b[0], b[2] }, main.From);
            Assert.Equal(new[] { a[0], a[1] }, main.To);
            var merging = parts.Single(p => p.From.Contains(b[1]));
            Assert.Equal(new[] { a[0] }, merging.To);
            Assert.Equal(Priority.Yield, merging.Priority);
        }

        /// <summary>
        /// The first car of a lane heading into an empty intersection segment takes as its leader
        /// the car standing on the segment after it, and so brakes.
        /// </summary>
        [Fact]
        public void FirstCarBeforeAnEmptyIntersectionSeg_FollowsTheCarBeyondIt()
        {
            MyUIManager.Instance = null;
            var city = new TIntersection().GetSample();
            if (city.RoadChanges.RelinkRequired)
                city.RelinkRelevantRoads();
            var inIsec = city.GetAllCrossings().SelectMany(cr => cr.CrossingPairs).First().Item1.LaneSegments[0];
            var beyond = inIsec.NextList.First();
            var road = inIsec.PrevList.First();
            Assert.True(inIsec.Queue.Count == 0 && beyond.Queue.Count == 0 && road.Queue.Count == 0);
            inIsec.RoadSeg.Phase = SignalPhase.Green;

            var standing = new Vehicle(city);
            standing.State.DistOnControllingLs = 5;
            beyond.Queue.AddLast(standing);
            var coming = new Vehicle(city);
            coming.State.DistOnControllingLs = road.CurveCompensatedLength - 2;
            road.Queue.AddLast(coming);
            coming.State.MyNext = inIsec;
            coming.State.Speed = 10;

            city.AddElapsedGameMilliseconds(50);
            city.TrafficUpdater.UpdateTraffic(null);

            Assert.True(coming.State.Acceleration < 0);
        }

        /// <summary>
        /// A car projected onto another lane of its curved segment lands at the same fraction of
        /// that lane, and the distance given is the one of the point given.
        /// </summary>
        [Fact]
        public void ProjectionOntoASiblingLane_ScalesTheDistance()
        {
            MyUIManager.Instance = null;
            var city = new Circle().GetSample();
            var lanes = city.GetAllSegsInRoads().First().LaneSegments;
            var car = lanes[0].Queue.First.Value;
            Assert.NotEqual(lanes[0].CurveCompensatedLength, lanes[2].CurveCompensatedLength, 3);

            var wrt = lanes[2].LocationWrtSpecifiedLs(car.State);

            Assert.Equal(car.State.DistOnControllingLs / lanes[0].CurveCompensatedLength, wrt.DistOnSpecifiedSeg / lanes[2].CurveCompensatedLength, 6);
            Assert.True(Vector2.Distance(lanes[2].GetLocation(wrt.DistOnSpecifiedSeg), wrt.ClosestLocationOnSpecifiedSeg) < 0.01f);
        }
    }
}
