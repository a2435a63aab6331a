using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_6.TrafficControllers;
using V7 = WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// The root of an older-format file. It only holds what the file carries; Upgrade builds the
    /// equivalent newer-format city, and FilesHelper runs the newer city's Fixup afterwards.
    /// </summary>
    public class City : V7.City.ICanUpgradeFileFormat
    {
        public City()
        {
            Roads = new List<Road>();
            Intersections = new List<Intersection>();
            Portals = new List<Portal>();
            HighestIDs = new Dictionary<Type, int>();
        }

        public string Name { get; set; }
        public string FileName { get; set; }
        public bool UnsavedChanges { get; set; }

        public IList<Road> Roads { get; set; }
        public IList<Intersection> Intersections { get; set; }
        public IList<Portal> Portals { get; set; }

        /// <summary>
        /// Keyed by the older types; Upgrade matches them to the newer ones by name.
        /// </summary>
        public Dictionary<Type, int> HighestIDs { get; set; }

        public DateTime WorldTime { get; set; }
        public DateTime BeginningOfTime { get; set; }
        public DateTime EndOfTime { get; set; }

        // old object -> its upgraded counterpart
        private V7.City city;
        private Dictionary<RoadSeg, V7.RoadSeg> segs;
        private Dictionary<LaneSeg, V7.LaneSeg> lanes;
        private Dictionary<Portal, V7.Portal> portals;
        private Dictionary<CrossingInfo, V7.CrossingInfo> crossings;
        private Dictionary<Vehicle, V7.Vehicle> vehicles;

        /// <summary>
        /// Builds the newer city object by object and keeps every ID. Segments are built from
        /// their geometry and attributes, which recreate the lanes, and the old lanes are matched
        /// to the new ones by direction and number. Per-frame transfers are dropped, and so is a
        /// vehicle's merge when its lanes no longer exist.
        /// </summary>
        public V7.City Upgrade()
        {
            city = new V7.City { Name = Name };
            segs = new Dictionary<RoadSeg, V7.RoadSeg>();
            lanes = new Dictionary<LaneSeg, V7.LaneSeg>();
            portals = new Dictionary<Portal, V7.Portal>();
            crossings = new Dictionary<CrossingInfo, V7.CrossingInfo>();
            vehicles = new Dictionary<Vehicle, V7.Vehicle>();

            // A time the file does not hold keeps the newer default.
            if (WorldTime != default(DateTime)) city.WorldTime = WorldTime;
            if (BeginningOfTime != default(DateTime)) city.BeginningOfTime = BeginningOfTime;
            if (EndOfTime != default(DateTime)) city.EndOfTime = EndOfTime;

            foreach (Road road in Roads)
            {
                var newRoad = new V7.Road();
                foreach (RoadSeg seg in road.Segments)
                {
                    newRoad.Segments.Add(upgradeSeg(seg));
                }
                // Segments go in before the road joins the city, which registers them.
                city.Roads.Add(newRoad);
            }

            foreach (Portal portal in Portals)
            {
                var newPortal = new V7.Portal(city, portal.Center);
                newPortal.ID = portal.ID;
                newPortal.Attributes.VehiclesPerSecond = portal.Attributes?.VehiclesPerSecond ?? 0;
                portals[portal] = newPortal;
                city.Portals.Add(newPortal);

                newPortal.GeneratorOutput = upgradeSeg(portal.GeneratorOutput);
                if (portal.DummyNext != null)
                {
                    // As a newer file loads: the saved dummy keeps the vehicles that are on it.
                    newPortal.FinalizerInputXaml = upgradeSeg(portal.FinalizerInputForXaml);
                    newPortal.DummyNext = upgradeSeg(portal.DummyNext);
                }
                else
                {
                    newPortal.FinalizerInput2 = upgradeSeg(portal.FinalizerInputForXaml);
                }
            }

            foreach (Intersection isec in Intersections)
            {
                upgradeIntersection(isec);
            }

            // Queues are filled first, so that every vehicle a state refers to exists.
            foreach (var seg in segs)
            {
                foreach (LaneSeg ls in seg.Key.LaneSegments ?? new LaneSegListInRoadSeg())
                {
                    V7.LaneSeg newLs;
                    if (ls.Queue == null || !lanes.TryGetValue(ls, out newLs))
                    {
                        continue;
                    }
                    foreach (Vehicle v in ls.Queue)
                    {
                        var newV = new V7.Vehicle(city);
                        newV.ID = v.ID;
                        newV.MaxLinearAccel = v.MaxLinearAccel;
                        vehicles[v] = newV;
                        // AddLast makes the queue's lane the controlling one.
                        newLs.Queue.AddLast(newV);
                        if (v.State != null)
                        {
                            newV.State.Speed = v.State.Speed;
                            newV.State.DistOnControllingLs = v.State.DistOnControllingLs;
                            newV.State.Acceleration = v.State.Acceleration;
                        }
                    }
                }
            }
            foreach (var v in vehicles)
            {
                upgradeVehicleState(v.Key.State, v.Value);
            }
            foreach (var ls in lanes)
            {
                foreach (Vehicle v in ls.Key.FirstToStop ?? new List<Vehicle>())
                {
                    if (v != null && vehicles.ContainsKey(v))
                    {
                        ls.Value.FirstToStop.Add(vehicles[v]);
                    }
                }
            }

            upgradeIDs(typeof(V7.RoadSeg), segs.Values);
            upgradeIDs(typeof(V7.Intersection), city.Intersections);
            upgradeIDs(typeof(V7.Portal), portals.Values);
            upgradeIDs(typeof(V7.CrossingInfo), crossings.Values);
            upgradeIDs(typeof(V7.Vehicle), vehicles.Values);

            return city;
        }

        /// <summary>
        /// Returns the one upgraded segment for an old one, building it on first use.
        /// </summary>
        private V7.RoadSeg upgradeSeg(RoadSeg seg)
        {
            if (seg == null)
            {
                return null;
            }
            V7.RoadSeg newSeg;
            if (segs.TryGetValue(seg, out newSeg))
            {
                return newSeg;
            }

            var arc = (CircularArc)seg.EditingGeom;
            var geom = new V7.CircularArc() { Coord1 = arc.Coord1, Coord2 = arc.Coord2, CurvatureCtrlPt = arc.CurvatureCtrlPt };
            newSeg = new V7.RoadSeg(city, geom, seg.Attributes.Upgrade());
            newSeg.ID = seg.ID;
            // Both SignalPhase enums keep the same member order.
            newSeg.Phase = (V7.TrafficControllers.SignalPhase)seg.Phase;
            newSeg.IsMain = seg.IsMain;
            segs[seg] = newSeg;

            foreach (LaneSeg ls in seg.LaneSegments ?? new LaneSegListInRoadSeg())
            {
                var info = new V7.LaneInfo((V7.LaneDirection)ls.Info.Direction, ls.Info.Number);
                var newLs = newSeg.LaneSegments.FirstOrDefault(l => l.Info == info);
                if (newLs != null)
                {
                    lanes[ls] = newLs;
                }
            }
            return newSeg;
        }

        /// <summary>
        /// The intersection joins the city before its crossings, whose list registers their
        /// segments with the city. A timed light's single green time goes to each of its stages.
        /// </summary>
        private void upgradeIntersection(Intersection isec)
        {
            var newIsec = new V7.Intersection(city);
            newIsec.ID = isec.ID;
            city.Intersections.Add(newIsec);

            foreach (CrossingInfo cr in isec.Crossings)
            {
                var newCr = new V7.CrossingInfo(city)
                {
                    Src = upgradeSeg(cr.Src),
                    Dest = upgradeSeg(cr.Dest),
                    SrcFilter = cr.SrcFilter?.Upgrade() ?? new V7.AllFilter(),
                    DestFilter = cr.DestFilter?.Upgrade() ?? new V7.AllFilter(),
                    MappingMethod = cr.MappingMethod?.Upgrade()
                };
                newCr.ID = cr.ID;
                crossings[cr] = newCr;

                var partitions = new Dictionary<MapPartition, V7.MapPartition>();
                foreach (SegPair pair in cr.CrossingPairs)
                {
                    var a = upgradeSeg(pair.Item1);
                    var b = upgradeSeg(pair.Item2);
                    a.Crossing = newCr;
                    b.Crossing = newCr;
                    a.Partition = upgradePartition(pair.Item1.Partition, partitions);
                    b.Partition = upgradePartition(pair.Item2.Partition, partitions);
                    newCr.CrossingPairs.Add(new V7.SegPair(a, b));
                }
                newIsec.Crossings.Add(newCr);
            }

            V7.TrafficControllers.TrafficController controller = null;
            if (isec.Controller is StopSign)
            {
                controller = new V7.TrafficControllers.StopSign();
            }
            else if (isec.Controller is TimedTrafficLight)
            {
                controller = new V7.TrafficControllers.TimedTrafficLight();
            }
            else if (isec.Controller is AdaptiveTrafficLight)
            {
                controller = new V7.TrafficControllers.AdaptiveTrafficLight();
            }
            if (controller != null)
            {
                foreach (Stage stage in isec.Controller.Stages ?? new List<Stage>())
                {
                    var newStage = new V7.TrafficControllers.Stage();
                    foreach (var entry in stage)
                    {
                        V7.CrossingInfo newCr;
                        if (crossings.TryGetValue(entry.Key, out newCr))
                        {
                            // Both Priority enums keep the same member order.
                            newStage.Add(newCr, (V7.TrafficControllers.Priority)entry.Value);
                        }
                    }
                    var timed = isec.Controller as TimedTrafficLight;
                    if (timed != null && timed.TimeGreen > TimeSpan.Zero)
                    {
                        newStage.TimeGreen = timed.TimeGreen;
                    }
                    controller.Stages.Add(newStage);
                }
            }
            newIsec.Controller = controller;
        }

        /// <summary>
        /// The old partition has no members, so only which segments share one is kept. A
        /// crossing segment always gets one, because its drawing reads it.
        /// </summary>
        private static V7.MapPartition upgradePartition(MapPartition old, Dictionary<MapPartition, V7.MapPartition> map)
        {
            V7.MapPartition p;
            if (old == null || !map.TryGetValue(old, out p))
            {
                p = new V7.MapPartition();
                if (old != null)
                {
                    map[old] = p;
                }
            }
            return p;
        }

        /// <summary>
        /// Links a vehicle's plan, lane change and merge to the upgraded portals, lanes and
        /// vehicles. Nothing that would point outside the upgraded city is kept.
        /// </summary>
        private void upgradeVehicleState(VehicleState state, V7.Vehicle v)
        {
            if (state == null)
            {
                return;
            }

            if (state.Plan != null)
            {
                v.State.Plan = new V7.TravelPlan(v) { Entry = find(portals, state.Plan.Entry), Exit = find(portals, state.Plan.Exit) };
            }

            var lc = state.LaneChange;
            if (lc != null && find(lanes, lc.To) != null)
            {
                v.State.LaneChange = new V7.LaneChange()
                {
                    Vehicle = v,
                    From = find(lanes, lc.From),
                    To = find(lanes, lc.To),
                    EnterDist = lc.EnterDist,
                    Direction = lc.Direction,
                    CompletionRatio = lc.CompletionRatio
                };
            }

            var mi = state.MergeInfo;
            if (mi != null && find(lanes, mi.MergeCoord_MyLs) != null && find(lanes, mi.MergeCoord_OtherLs) != null)
            {
                v.State.MergeInfo = new V7.MergeInfo()
                {
                    DestLs = find(lanes, mi.DestLs),
                    MergeCoord = mi.MergeCoord,
                    MergeCoord_MyLs = find(lanes, mi.MergeCoord_MyLs),
                    MergeCoord_OtherLs = find(lanes, mi.MergeCoord_OtherLs),
                    Passed = mi.Passed,
                    BeforeMe = find(vehicles, mi.BeforeMe),
                    AfterMe = find(vehicles, mi.AfterMe),
                    BeforeMe_DistToMergeLocation = mi.BeforeMe_DistToMergeLocation,
                    AfterMe_DistToMergeLocation = mi.AfterMe_DistToMergeLocation
                };
            }
        }

        private static TNew find<TOld, TNew>(Dictionary<TOld, TNew> map, TOld old) where TNew : class
        {
            TNew found;
            return old != null && map.TryGetValue(old, out found) ? found : null;
        }

        /// <summary>
        /// Raises the newer city's next ID for the type above every kept ID and the file's own
        /// counter, then numbers the objects that came without an ID.
        /// </summary>
        private void upgradeIDs(Type type, IEnumerable<Editable> objects)
        {
            int highest;
            city.HighestIDs.TryGetValue(type, out highest);
            foreach (var old in HighestIDs.Where(kv => kv.Key != null && kv.Key.Name == type.Name))
            {
                highest = Math.Max(highest, old.Value);
            }
            foreach (Editable e in objects)
            {
                highest = Math.Max(highest, e.ID ?? 0);
            }
            city.HighestIDs[type] = highest;

            foreach (Editable e in objects.Where(o => o.ID == null))
            {
                e.ID = city.GetNextID(type);
            }
        }
    }
}
