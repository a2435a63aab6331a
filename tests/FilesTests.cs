/*
 * Checks that saved cities, options and input logs come back unchanged after going through files.
 * Sample cities are first advanced with Run, then saveAndOpen saves them, reopens them and saves
 * them again, and compares both the XAML of the two saves and a Describe listing of the city's
 * state. Malformed packages are opened to check the error each one gives. The options test points
 * XDG_CONFIG_HOME at a fresh temporary folder and restores it afterwards. The input log tests
 * queue frames on an InputLogger, wait for its writer thread to finish, and only then read the
 * file back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Threading;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.TestData;
using WinFormsGameUi;
using Xunit;

namespace Tests
{
    public class FilesTests
    {
        /// <summary>
        /// Part URI that Pack writes to and XamlOf reads from, so a test package looks like a saved
        /// city to the loader.
        /// </summary>
        static readonly Uri cityPart = new Uri("/Content/City.xaml", UriKind.Relative);

        internal static string TempFile()
        {
            // A new GUID on each call gives a fresh file name, so tests and repeated saves in one
            // test never share a file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".trfgame");
        }

        /// <summary>
        /// A package laid out as a saved city, holding the given XAML.
        /// </summary>
        internal static string Pack(string xaml)
        {
            string file = TempFile();
            // The writer is inside the package's using block, so it is disposed first and flushes
            // its text into the part before the package closes.
            using (var package = Package.Open(file, FileMode.Create))
            using (var writer = new StreamWriter(package.CreatePart(cityPart, "text/xml").GetStream()))
            {
                writer.Write(xaml);
            }
            return file;
        }

        internal static string XamlOf(string file)
        {
            // Read-only access, so reading the XAML does not change the file being compared.
            using (var package = Package.Open(file, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(package.GetPart(cityPart).GetStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Frames as Game1 runs them while the simulation is running.
        /// </summary>
        internal static void Run(City city, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // 16 ms a frame, so 150 frames advance about 2.4 s of game time and 60 frames 0.96
                // s.
                city.AddElapsedGameMilliseconds(16);
                // Roads are relinked before traffic moves, so changes made by commands are in
                // place before vehicles use them.
                if (city.RoadChanges.RelinkRequired)
                    city.RelinkRelevantRoads();
                city.TrafficUpdater.UpdateTraffic(null);
                city.TrafficUpdater.UpdateTrafficControllers(true, null);
            }
        }

        /// <summary>
        /// What a city holds, object by object in list order.
        /// </summary>
        internal static List<string> Describe(City city)
        {
            // The "o" format keeps every tick of each time, so any loss of precision in the file
            // shows up as a difference.
            var d = new List<string> { city.Name, city.WorldTime.ToString("o"), city.BeginningOfTime.ToString("o"), city.EndOfTime.ToString("o") };
            // Sorting by type name keeps the listing from depending on the dictionary's
            // enumeration order.
            d.AddRange(city.HighestIDs.OrderBy(kv => kv.Key.Name).Select(kv => kv.Key.Name + "=" + kv.Value));
            foreach (RoadSeg seg in city.GetAllRoadSegs())
            {
                var a = seg.Attributes;
                // A segment whose parent is not an Intersection prints an empty ID. The four lane
                // counts are joined with no separator: 1, 2, 0, 0 prints as "1200".
                d.Add($"seg {seg.ID} in {(seg.ParentRouter as Intersection)?.ID} {seg.EditingGeom} {seg.Phase} {seg.IsMain} {seg.Crossing?.ID} {a.Name} {a.LaneWidth} {a.ShoulderWidthInner} {a.ShoulderWidthOuter} {a.SpeedLimit} {a.NumLeft}{a.NumStraight}{a.NumRight}{a.NumWithinIntersection}");
                foreach (LaneSeg ls in seg.LaneSegments)
                {
                    d.Add($" lane {ls.Info} stop {string.Join(",", ls.FirstToStop.Select(v => v.ID))}");
                    foreach (Vehicle v in ls.Queue)
                    {
                        var s = v.State;
                        // Records whether this lane controls the car, so a car restored under the
                        // wrong lane gives a different line.
                        d.Add($"  car {v.ID} {v.MaxLinearAccel} {s.ControllingLs == ls} {s.DistOnControllingLs} {s.Speed} {s.Acceleration} {s.Plan?.Entry?.ID}>{s.Plan?.Exit?.ID}"
                            + $" {s.LaneChange?.From?.Info}{s.LaneChange?.To?.Info}{s.LaneChange?.CompletionRatio} {s.MergeInfo?.MergeCoord_MyLs?.Info}{s.MergeInfo?.AfterMe?.ID}{s.MergeInfo?.BeforeMe?.ID}");
                    }
                }
            }
            foreach (Road road in city.Roads)
            {
                d.Add("road " + string.Join(",", road.Segments.Select(s => s.ID)));
            }
            foreach (Intersection isec in city.Intersections)
            {
                d.Add($"isec {isec.ID} {isec.Controller}");
                foreach (CrossingInfo cr in isec.Crossings)
                {
                    d.Add($" crossing {cr.ID} {cr.Src.ID}>{cr.Dest.ID} {cr.SrcFilter} {cr.DestFilter} {cr.MappingMethod?.GetType().Name} {string.Join(",", cr.CrossingPairs.Select(p => p.Item1.ID + "+" + p.Item2.ID))}");
                }
                // An intersection without a controller lists no stages instead of throwing.
                foreach (Stage stage in isec.Controller?.Stages ?? new System.Collections.ObjectModel.ObservableCollection<Stage>())
                {
                    d.Add($" stage {stage.TimeGreen} {string.Join(",", stage.Select(e => e.Crossing.ID + ":" + e.Priority))}");
                }
            }
            foreach (Portal p in city.Portals)
            {
                // A portal with null Destinations is listed like one with an empty list.
                d.Add($"portal {p.ID} {p.Center} {p.Attributes.VehiclesPerSecond} {p.GeneratorOutput?.ID} {p.FinalizerInput2?.ID} {p.DummyNext?.ID} "
                    + string.Join(",", (p.Destinations ?? new List<Destination>()).Select(x => x.DestPortal?.ID + ":" + x.Portion + ":" + x.BarValue)));
            }
            return d;
        }

        /// <summary>
        /// Saves, opens and saves again. The second file must hold the same XAML as the first, so
        /// nothing written is lost on the way back; Describe checks what the writer must not drop.
        /// </summary>
        static City saveAndOpen(City city)
        {
            // The second save is made from the loaded city, so comparing the two XAML texts finds
            // anything the reader drops or changes.
            string file = TempFile(), again = TempFile();
            FilesHelper.SerializeCity(city, file);
            City loaded = FilesHelper.DeserializeCity(file);
            FilesHelper.SerializeCity(loaded, again);

            Assert.Equal(XamlOf(file), XamlOf(again));
            Assert.Equal(Describe(city), Describe(loaded));
            // Opening records the path it read and starts with no unsaved changes.
            Assert.Equal(file, loaded.FileName);
            Assert.False(loaded.UnsavedChanges);
            return loaded;
        }

        public static IEnumerable<object[]> Samples()
        {
            // Test cases carry only the type name, so each case is labelled by its sample. Two
            // samples that are not in the list are added here.
            return TestDataManager.GetSamplesList().Concat(new Sample[] { new CurvatureSpectrum(), new FourWayWithDedicatedGreen() })
                .Select(s => new object[] { s.GetType().Name });
        }

        [Theory]
        [MemberData(nameof(Samples))]
        public void SampleCity_ComesBackFromSaveAndOpen_AndSimulatesOn(string sample)
        {
            // The name is resolved back to a type in the assembly that defines Sample, under
            // WindowsGame1.TestData, and must have a parameterless constructor.
            City city = ((Sample)Activator.CreateInstance(typeof(Sample).Assembly.GetType("WindowsGame1.TestData." + sample))).GetSample();
            // Cars on their way, lights in mid-cycle, lane changes and merges under way.
            Run(city, 150);

            City loaded = saveAndOpen(city);

            // Running the loaded city checks that the restored state can keep simulating without
            // throwing.
            Run(loaded, 60);
        }

        [Fact]
        public void EditedCity_ComesBackFromSaveAndOpen()
        {
            City city = new TIntersection().GetSample();
            Portal entry = city.Portals.First();
            RoadSeg seg = entry.GeneratorOutput;
            CrossingInfo crossing = city.GetAllCrossings().First();
            Intersection isec = city.Intersections.First();
            // Every portal but the first becomes a destination with portion 0.5 and bar value 50.
            var destinations = city.Portals.Skip(1).Select(p => new Destination(p) { Portion = 0.5, BarValue = 50 }).ToList();

            new ChangeRoadAttrCmd(seg.ID.Value, new RoadAttributes { Name = "High st", LaneWidth = 3.5f, NumLeft = 1, NumStraight = 2, SpeedLimit = 14 }).Process(city);
            new ChangePortalAttrCmd(entry.ID.Value, new PortalAttributes { VehiclesPerSecond = 1.25 }, destinations).Process(city);
            new ChangeCrossingSrcFilterCmd(crossing.ID.Value, new LsIndexFilter(1, 2)).Process(city);
            new ChangeCrossingMappingMethodCmd(crossing.ID.Value, new WidthChangeMethod()).Process(city);
            new SetIntersectionControllerCmd(isec.ID.Value, nameof(AdaptiveTrafficLight), 2, 12).Process(city);
            // Stage index 1 only exists if the controller set above created at least two stages.
            isec.Controller.Stages[1].Add(crossing, Priority.Yield);
            Run(city, 60);

            City loaded = saveAndOpen(city);

            // Checks that the filter comes back as LsIndexFilter with its indexes, not just as an
            // equal description.
            Assert.Equal(new[] { 1, 2 }, ((LsIndexFilter)loaded.GetAllCrossings().Single(c => c.ID == crossing.ID).SrcFilter).Indexes);
            Assert.IsType<AdaptiveTrafficLight>(loaded.Intersections.First().Controller);
        }

        /// <summary>
        /// Returns null when opening succeeds, so an assertion on the returned exception fails for
        /// a file that should have been rejected.
        /// </summary>
        static Exception openError(string file)
        {
            try
            {
                FilesHelper.DeserializeCity(file);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        [Fact]
        public void OpeningAFileThatIsNoSavedCity_Throws_AndLeavesTheFileAlone()
        {
            // The four bad files are: plain text that is not a package, a package whose part holds
            // other XAML, City XAML cut off mid-element, and XAML naming a System type.
            string notAPackage = TempFile();
            File.WriteAllText(notAPackage, "just some text");
            string otherXaml = Pack("<x:String xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">hello</x:String>");
            string cut = Pack("<City xmlns=\"clr-namespace:WindowsGame1.CityXaml_1_0_7;assembly=WindowsGame1\" Name=\"a\"><City.Roads><Road");
            string foreign = Pack("<Random xmlns=\"clr-namespace:System;assembly=mscorlib\" />");

            Assert.NotNull(openError(notAPackage));
            // A failed open must leave the file's contents as they were.
            Assert.Equal("just some text", File.ReadAllText(notAPackage));
            Assert.EndsWith("Not a recognized file format.", openError(otherXaml).Message);
            Assert.StartsWith("Error opening saved traffic game", openError(cut).Message);
            // Only the game's own types are built from a file.
            Assert.EndsWith("is not allowed in this file.", openError(foreign).Message);
        }

        [Fact]
        public void Options_AreSavedAndLoadedBack()
        {
            // The old value is kept for the finally block. A new, empty folder makes LoadOrCreate
            // start without any options file.
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            try
            {
                // A city file has been handled before, so WindowsBase is loaded.
                FilesHelper.SerializeCity(new City(), TempFile());
                Options options = Options.LoadOrCreate(null);
                // Setting these properties must store them, because the next LoadOrCreate reads
                // them back from the folder.
                options.ShowAccel = true;
                options.NumThreads = 3;

                Options loaded = Options.LoadOrCreate(null);

                Assert.True(loaded.ShowAccel);
                Assert.Equal(3, loaded.NumThreads);
                // Vsync was never set, so this checks that its default comes back false.
                Assert.False(loaded.Vsync);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }
        }

        [Fact]
        public void InputLog_IsWrittenAndReadBack()
        {
            string file = TempFile();
            var logger = new InputLogger();
            // Setting FileName starts logging to that file.
            logger.FileName = file;
            var frames = logAndReadBack(logger, file, new[]
            {
                new FrameDebugInfo
                {
                    ID = 7,
                    ElapsedMilliseconds = 16.5,
                    Keys = new[] { Keys.A, Keys.Left },
                    MouseRay = new RayXaml { PositionX = 1.5f, PositionZ = 100, DirectionZ = -1 },
                    EventInput = new List<UserCmd> { new ScrollDeltaCmd(120), new ModeCmd { Mode = typeof(WindowsGame1.Modes.EditMode) }, new ChangeRoadAttrCmd(3, new RoadAttributes { Name = "Hauptstraße" }) }
                },
                new FrameDebugInfo { ID = 8, ElapsedMilliseconds = 17 }
            });

            Assert.Equal(new[] { 7, 8 }, frames.Select(f => f.ID));
            Assert.Equal(new[] { Keys.A, Keys.Left }, frames[0].Keys);
            Assert.Equal(1.5f, frames[0].MouseRay.PositionX);
            Assert.Equal(120, ((ScrollDeltaCmd)frames[0].EventInput[0]).Delta);
            Assert.Equal(typeof(WindowsGame1.Modes.EditMode), ((ModeCmd)frames[0].EventInput[1]).Mode);
            Assert.Equal("Hauptstraße", ((ChangeRoadAttrCmd)frames[0].EventInput[2]).Attributes.Name);
            // A frame logged without keys or input reads back with null, not empty, collections.
            Assert.Null(frames[1].Keys);
            Assert.Null(frames[1].EventInput);
        }

        /// <summary>
        /// Logs the frames and reads the file back once the logger's thread has taken the last of
        /// them and ended. The file is not opened before that: Mono keeps the share mode of a
        /// file's first open while any handle to it is open, so a reader that opens the file
        /// during the writer's append makes the writer's next append fail, and that ends the
        /// process.
        /// </summary>
        static List<FrameDebugInfo> logAndReadBack(InputLogger logger, string file, IList<FrameDebugInfo> frames)
        {
            foreach (FrameDebugInfo frame in frames)
            {
                logger.LogFrameIfEnabled(frame);
            }
            // The private queue "q" is read through reflection. The loop polls every 100 ms,
            // giving up after 100 tries (about 10 s), until the writer has taken every frame.
            var queue = (ConcurrentQueue<FrameDebugInfo>)typeof(InputLogger).GetField("q", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger);
            for (int i = 0; i < 100 && !queue.IsEmpty; i++)
            {
                Thread.Sleep(100);
            }
            // The writer finishes the pass that took the last frame, then stops.
            logger.FileName = null;
            ((Thread)typeof(InputLogger).GetField("writerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger)).Join();
            return logger.GetFrames(file).ToList();
        }

        [Fact]
        public void InputLog_StartedAgainWhileRunning_WritesEachFrameOnceInOrder()
        {
            string file = TempFile();
            var logger = new InputLogger();
            logger.FileName = file;
            // Setting the same file name a second time restarts logging while it is already
            // running. The assertion then requires ids 1 to 40, each once and in order.
            logger.FileName = file;

            var frames = logAndReadBack(logger, file, Enumerable.Range(1, 40).Select(id => new FrameDebugInfo { ID = id }).ToList());

            Assert.Equal(Enumerable.Range(1, 40), frames.Select(f => f.ID));
        }

        [Fact]
        public void InputLog_KeepsTheMouseRayUnderADecimalCommaCulture()
        {
            var culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
            var threadCulture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1.5 as "1,5". Both the default culture for new threads, which covers
            // the writer thread, and the current thread's culture are switched.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string file = TempFile();
                var logger = new InputLogger();
                logger.FileName = file;

                var frames = logAndReadBack(logger, file, new[] { new FrameDebugInfo { ID = 1, MouseRay = new RayXaml { PositionX = 1.5f, PositionY = -2.25f, PositionZ = 100, DirectionZ = -1 } } });

                RayXaml ray = frames.Single().MouseRay;
                // Direction X and Y were never set, so they must read back as 0.
                Assert.Equal(new[] { 1.5f, -2.25f, 100, 0, 0, -1 }, new[] { ray.PositionX, ray.PositionY, ray.PositionZ, ray.DirectionX, ray.DirectionY, ray.DirectionZ });
            }
            finally
            {
                // Both cultures are restored, so later tests on this or new threads run under the
                // culture they started with.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
                Thread.CurrentThread.CurrentCulture = threadCulture;
            }
        }
    }
}
