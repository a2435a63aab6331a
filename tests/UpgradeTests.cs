/*
 * Loads a city saved in the older XAML format and checks that it comes out as the current object
 * model with the same roads, intersection, timed light, entry/exit points and cars. openOldFile
 * reads the sample text found beside this source file, passes it through FilesTests.Pack and
 * deserializes it; each test opens its own copy, so no state is shared between tests. seg looks up
 * a segment by ID, and lanes formats a segment's lanes and queued cars into strings that the
 * assertions compare against. The last test saves the upgraded city, reloads it and runs it
 * through the simulation.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Opens tests/data/Crossroads_1_0_6.xaml, a city in the older file format: a road into an
    /// intersection with a timed light, two roads out, three entry/exit points and cars.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>
        /// CallerFilePath fills in this source file's path, so the data folder is found beside it
        /// whatever the working directory.
        /// </summary>
        static City openOldFile([CallerFilePath] string source = "")
        {
            string xaml = File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "data", "Crossroads_1_0_6.xaml"));
            return FilesHelper.DeserializeCity(FilesTests.Pack(xaml));
        }

        static RoadSeg seg(City city, int id)
        {
            // Single throws if the ID is missing or appears twice.
            return city.GetAllRoadSegs().Single(s => s.ID == id);
        }

        static string lanes(RoadSeg seg)
        {
            // Formats each lane as direction and number, a colon, then the queued vehicle IDs in
            // queue order, with lanes separated by spaces, e.g. "Straight0:1,2 Straight1:3".
            return string.Join(" ", seg.LaneSegments.Select(ls => ls.Info.Direction + "" + ls.Info.Number + ":" + string.Join(",", ls.Queue.Select(v => v.ID))));
        }

        [Fact]
        public void OldFile_BecomesTheSameCityInTheNewerFormat()
        {
            City city = openOldFile();

            Assert.Equal("Crossroads 1.0.6", city.Name);
            Assert.Equal(new DateTime(2000, 1, 1, 0, 5, 0, DateTimeKind.Utc), city.WorldTime);
            Assert.Equal(DateTimeKind.Utc, city.BeginningOfTime.Kind);
            // A freshly loaded city, even an upgraded one, has no unsaved changes.
            Assert.False(city.UnsavedChanges);

            // roads and segments, with their geometry, attributes and lanes
            Assert.Equal(new[] { "1,2", "3", "4" }, city.Roads.Select(r => string.Join(",", r.Segments.Select(s => s.ID))));
            RoadSeg approach = seg(city, 2);
            Assert.Same(city.Roads[0], approach.ParentRouter);
            Assert.Equal(new Vector2(-60, 0.25f), approach.EditingGeom.CurvatureCtrlPt);
            // The expected values follow the order of the attribute list on the next line: name,
            // lane width, both shoulders, speed limit, then the left, straight and right lane
            // counts.
            Assert.Equal(new object[] { "Main street", 4f, 0.5f, 1f, 15f, 1, 1, 0 },
                new object[] { approach.Attributes.Name, approach.Attributes.LaneWidth, approach.Attributes.ShoulderWidthInner, approach.Attributes.ShoulderWidthOuter, approach.Attributes.SpeedLimit, approach.Attributes.NumLeft, approach.Attributes.NumStraight, approach.Attributes.NumRight });
            Assert.Equal("Left0: Straight0:4", lanes(approach));

            // the intersection: crossings with their filters, mapping and segment pairs
            Intersection isec = city.Intersections.Single();
            Assert.Equal(1, isec.ID);
            CrossingInfo straight = isec.Crossings[0], left = isec.Crossings[1];
            // Crossing ID, source ID, destination ID, then the first pair's two segment IDs, in
            // that order.
            Assert.Equal(new int?[] { 1, 2, 3, 5, 6 }, new[] { straight.ID, straight.Src.ID, straight.Dest.ID, straight.CrossingPairs[0].Item1.ID, straight.CrossingPairs[0].Item2.ID });
            Assert.IsType<AllStraightFilter>(straight.SrcFilter);
            Assert.IsType<AllFilter>(straight.DestFilter);
            Assert.IsType<ClampLeftMethod>(straight.MappingMethod);
            Assert.Equal(new int?[] { 2, 2, 4, 7, 8 }, new[] { left.ID, left.Src.ID, left.Dest.ID, left.CrossingPairs[0].Item1.ID, left.CrossingPairs[0].Item2.ID });
            var leftN = Assert.IsType<LeftNFilter>(left.SrcFilter);
            Assert.Equal(new LeftNFilter(LaneDirection.Left, 1), leftN);
            Assert.Equal(new[] { 0 }, Assert.IsType<LsIndexFilter>(left.DestFilter).Indexes);
            Assert.IsType<ClampRightMethod>(left.MappingMethod);
            RoadSeg turn = left.CrossingPairs[0].Item1;
            Assert.Same(isec, turn.ParentRouter);
            Assert.Same(left, turn.Crossing);
            // The two segments of one crossing pair share a partition, while segments of different
            // crossings don't.
            Assert.Same(turn.Partition, left.CrossingPairs[0].Item2.Partition);
            Assert.NotSame(turn.Partition, straight.CrossingPairs[0].Item1.Partition);
            Assert.Equal(SignalPhase.Blue, turn.Phase);
            Assert.Equal("WithinIntersection0:", lanes(left.CrossingPairs[0].Item2));

            // the controller: the light's green time goes to each of its stages
            var light = Assert.IsType<TimedTrafficLight>(isec.Controller);
            Assert.Same(isec, light.Intersection);
            // Each stage reads as its green time followed by crossing ID:priority entries.
            Assert.Equal(new[] { "00:00:20 1:RightOfWay,2:Yield", "00:00:20 2:RightOfWay,1:Blocked" },
                light.Stages.Select(st => st.TimeGreen + " " + string.Join(",", st.Select(e => e.Crossing.ID + ":" + e.Priority))));
            Assert.True(light.Stages.SelectMany(st => st).All(e => isec.Crossings.Contains(e.Crossing)));

            // entry/exit points
            Assert.Equal(new[] { "1 -320 0.5 1  ", "2 320 0  3 9", "3 0 0  4 10" },
                city.Portals.Select(p => $"{p.ID} {p.Center.X} {p.Attributes.VehiclesPerSecond} {p.GeneratorOutput?.ID} {p.FinalizerInput2?.ID} {p.DummyNext?.ID}"));
            Assert.Same(city.Portals[0], seg(city, 1).EndpointA);
            Assert.Same(city.Portals[1], seg(city, 3).EndpointB);
        }

        [Fact]
        public void OldFile_Cars_KeepTheirLanesOrderAndState()
        {
            City city = openOldFile();

            // Segment 1 has two straight lanes, with cars 1 and 2 queued on the first and car 3 on
            // the second.
            Assert.Equal("Straight0:1,2 Straight1:3", lanes(seg(city, 1)));
            Assert.Equal("WithinIntersection0:5", lanes(seg(city, 5)));
            Assert.Equal("Straight0:7 Straight1:", lanes(seg(city, 9)));
            Vehicle first = city.GetAllVehicles().First(v => v.ID == 1);
            // Maximum acceleration, speed, distance on the controlling lane segment, and current
            // acceleration, in that order.
            Assert.Equal(new double[] { 2.5, 14, 150, 0.2 }, new double[] { first.MaxLinearAccel, first.State.Speed, first.State.DistOnControllingLs, first.State.Acceleration });
            Assert.Same(city.Portals[0], first.State.Plan.Entry);
            Assert.Same(city.Portals[1], first.State.Plan.Exit);
            Assert.Same(first, first.State.Plan.Vehicle);

            LaneChange change = city.GetAllVehicles().Single(v => v.ID == 3).State.LaneChange;
            Assert.Same(seg(city, 1).LaneSegments[0], change.From);
            Assert.Same(seg(city, 1).LaneSegments[1], change.To);
            Assert.Equal(0.4, change.CompletionRatio);
            Assert.Equal(1, change.Direction);

            // Car 5 keeps its merge state, including the car after it and that car's distance to
            // the merge point.
            Vehicle merging = city.GetAllVehicles().Single(v => v.ID == 5);
            Assert.Same(seg(city, 5).LaneSegments[0], merging.State.MergeInfo.MergeCoord_MyLs);
            Assert.Same(seg(city, 7).LaneSegments[0], merging.State.MergeInfo.MergeCoord_OtherLs);
            Assert.Same(seg(city, 3).LaneSegments[0], merging.State.MergeInfo.DestLs);
            Assert.Equal(4, merging.State.MergeInfo.AfterMe.ID);
            Assert.Equal(12.5, merging.State.MergeInfo.AfterMe_DistToMergeLocation);
            // a transfer only lives within one frame
            Assert.Null(merging.State.Transfer);
            Assert.Equal(new int?[] { 4 }, seg(city, 2).LaneSegments[1].FirstToStop.Select(v => v.ID));

            // the car saved without an ID gets the next one, and new IDs stay above all kept ones
            Assert.Equal(7, city.GetAllVehicles().Single(v => v.State.DistOnControllingLs == 30).ID);
            // Keys are type names; the entries are sorted so the dictionary's order doesn't
            // matter.
            Assert.Equal(new[] { "CrossingInfo=2", "Intersection=1", "Portal=3", "RoadSeg=10", "Vehicle=7" },
                city.HighestIDs.Select(kv => kv.Key.Name + "=" + kv.Value).OrderBy(s => s));
        }

        [Fact]
        public void OldFile_IsSavedInTheNewerFormat_AndSimulates()
        {
            City upgraded = openOldFile();
            string file = FilesTests.TempFile();
            FilesHelper.SerializeCity(upgraded, file);
            string xaml = FilesTests.XamlOf(file);
            // The written text has the City element on its second line and uses the newer format's
            // namespace.
            Assert.StartsWith("<City ", xaml.Split('\n')[1]);
            Assert.True(xaml.Contains("xmlns=\"clr-namespace:WindowsGame1.CityXaml_1_0_7;"));
            City city = FilesHelper.DeserializeCity(file);
            // the merge, the lane change and the car to stop come back too
            Assert.Equal(FilesTests.Describe(upgraded), FilesTests.Describe(city));

            // The checks below need a run long enough for new cars to appear, car 1 to leave and
            // the light to change stage.
            FilesTests.Run(city, 1800);

            // cars came in from the west, the exits took the first ones, and the light changed stage
            Assert.True(city.GetAllVehicles().Any(v => v.ID > 7));
            // Car 1 has left through an exit.
            Assert.False(city.GetAllVehicles().Any(v => v.ID == 1));
            Assert.True(city.Intersections[0].SegmentsToDraw.Any(s => s.Phase == SignalPhase.Red));
        }
    }
}
