/*
 * Holds a city's roads, intersections and portals, and keeps the traffic links between their road
 * segments in step as they change. Handlers on the three observable collections record added and
 * removed segments in RoadChanges, flag drawing or undrawing and update the UI tree.
 * RelinkRelevantRoads later relinks only those recorded segments, while RelinkAllRoads rebuilds
 * every link. After loading, Fixup must run first: it restores back-references, relinks
 * everything, computes portal rankings, primes vehicle state and validates the result. World time
 * advances by scaled game milliseconds, and lazy enumerators walk segments, vehicles and editable
 * objects.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WindowsGame1.MyUI;
using WindowsGame1.TrafficModel;

namespace WindowsGame1.CityXaml_1_0_7
{

    public class City
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FileName { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UnsavedChanges { get; set; }

        public ObservableCollection<Road> Roads => roads;
        public ObservableCollection<Intersection> Intersections => intersections;
        public ObservableCollection<Portal> Portals => portals;

        /// <summary>
        /// Restores back-references after loading and brings the engine to a runnable state. Order
        /// matters: lane back-references come before relinking, roads are relinked before
        /// intersections and portals so those endpoint assignments come after the road pass,
        /// rankings need the finished links, and vehicles pick their next lane segment last.
        /// Validation runs only after all of that, and a thrown exception leaves UnsavedChanges
        /// unchanged.
        /// </summary>
        public void Fixup()
        {
            foreach (Editable editable in EditableObjects)
            {
                editable.City = this;
            }

            foreach (RoadSeg seg in GetAllRoadSegs())
            {
                foreach (LaneSeg ls in seg.LaneSegments)
                {
                    ls.RoadSeg = seg;
                    ls.Queue.ParentLaneSeg = ls;
                }

                // Geometry is rebuilt only after every lane segment of this segment points back to
                // it.
                seg.UpdateRenderingGeometry();
            }

            foreach (Intersection isec in this.Intersections)
            {
                isec.Crossings.Parent = isec;
            }

            RelinkAllRoads();
            RelinkAllIntersections();
            RelinkAllPortals();
            CalculatePlanRankings();

            // GetAllVehicles also reaches vehicles queued on portal dummy segments, so those
            // vehicles are primed here as well.
            foreach (Vehicle vehicle in GetAllVehicles())
            {
                vehicle.State.Vehicle = vehicle;
                // Runs only after relinking and ranking, so the lane links and portal rankings it
                // may consult are already in place.
                vehicle.State.DecideNextLaneSeg();
            }

            // throw an exception if file is corrupt
            Validation.CheckAllLaneSegsHaveParent(this);
            Validation.CheckAllLaneSegsHaveNext(this);
            Validation.CheckAllVehiclesControllingLsExist(this);
            Validation.CheckNextIDsAreAboveAllExistingIDs(this);
            this.UnsavedChanges = false;
        }

        public void CalculatePlanRankings()
        {
            // calc rankings for all portals
            foreach (Portal p in Portals)
            {
                // Each portal's rankings are replaced outright, so this can be called again after
                // any relink.
                p.Rankings = PathCalculator.CalculateRankings(p);
            }
        }

        public string Name { get; set; }

        public override string ToString() => this.Name;

        private ObservableCollection<Road> roads = new ObservableCollection<Road>();
        private ObservableCollection<Intersection> intersections = new ObservableCollection<Intersection>();
        private ObservableCollection<Portal> portals = new ObservableCollection<Portal>();

        // used to report objects that must be undrawn
        public Action<Editable> ReportRequiresUndraw = delegate { };

        private History _history;
        public History History
        {
            get
            {
                // History and TrafficUpdater are both created on first access and then reused for
                // the life of this city.
                if (_history == null)
                {
                    _history = new History();
                }
                return _history;
            }
        }

        private CityTrafficUpdater _trafficUpdater;
        public CityTrafficUpdater TrafficUpdater
        {
            get
            {
                if (_trafficUpdater == null)
                {
                    _trafficUpdater = new CityTrafficUpdater(this);
                }
                return _trafficUpdater;
            }
        }

        // interface ICanUpgradeFileFormat
        public interface ICanUpgradeFileFormat
        {
            City Upgrade();
        }

        // constructor

        public City()
        {
            // Subscribing here means every later Add or Remove on the three collections is
            // recorded in RoadChanges. WorldTime starts at BeginningOfTime, and EndOfTime is the
            // largest DateTime value.
            this.HighestIDs = new Dictionary<Type, int>();
            this.BeginningOfTime = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            this.EndOfTime = DateTime.MaxValue;
            this.WorldTime = this.BeginningOfTime;

            this.roads.CollectionChanged += this.roads_CollectionChanged;
            this.intersections.CollectionChanged += this.intersections_CollectionChanged;
            this.portals.CollectionChanged += this.portals_CollectionChanged;
        }

        // IDs for Editable objects

        public Dictionary<Type, int> HighestIDs {get; set; }

        /// <summary>
        /// Counters are kept per type, and the first call for a type returns 1. For example, if
        /// HighestIDs[typeof(Road)] is 4, the call raises it to 5 and returns 5. Fixup's last
        /// validation checks that these counters are above every existing ID.
        /// </summary>
        public int GetNextID(Type type)
        {
            if (!this.HighestIDs.ContainsKey(type))
            {
                this.HighestIDs.Add(type, 0);
            }

            this.HighestIDs[type]++;
            return this.HighestIDs[type];
        }

        /// <summary>
        /// Collects added, removed and modified segments until RelinkRelevantRoads or
        /// RelinkAllRoads clears it.
        /// </summary>
        public RoadChangeInfo RoadChanges = new RoadChangeInfo();

        // event handlers

        private void roads_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled: Replace, Move and Reset (which Clear raises) record
            // nothing.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (Road r in e.NewItems)
                {
                    // Every segment of an added road is reported on its own, so a road with three
                    // segments adds three entries to AddedRoadSegs.
                    foreach (RoadSeg seg in r.Segments)
                    {
                        ReportRoadSegAdded(seg);
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (Road r in e.OldItems)
                {
                    foreach (RoadSeg seg in r.Segments)
                    {
                        ReportRoadSegRemoved(seg);
                    }
                }
            }
        }

        /// <summary>
        /// Records a segment that joined the city's roads for relinking, drawing and the tree.
        /// </summary>
        internal void ReportRoadSegAdded(RoadSeg seg)
        {
            // The segment waits in AddedRoadSegs until the next relink picks it up.
            this.RoadChanges.AddedRoadSegs.Add(seg);
            seg.NeedsRedraw = true;
            MyUIManager.Instance?.TreeAdd(seg);
        }

        /// <summary>
        /// Records a segment that left the city's roads for relinking, undrawing and the tree.
        /// </summary>
        internal void ReportRoadSegRemoved(RoadSeg seg)
        {
            this.RoadChanges.RemovedRoadSegs.Add(seg);
            this.ReportRequiresUndraw(seg);
            MyUIManager.Instance?.TreeRemove(seg);
        }

        private void intersections_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (Intersection isec in e.NewItems)
                {
                    // The intersection's City is set on add and cleared on remove.
                    isec.City = this;
                    isec.NeedsRedraw = true;
                    MyUIManager.Instance?.TreeAdd(isec);

                    // Segments inside an intersection are queued for relinking and redraw, but
                    // unlike road segments they get no tree entry of their own.
                    foreach (RoadSeg seg in isec.SegmentsToDraw)
                    {
                        this.RoadChanges.AddedRoadSegs.Add(seg);
                        seg.NeedsRedraw = true;
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (Intersection isec in e.OldItems)
                {
                    isec.City = null;
                    ReportRequiresUndraw(isec);
                    MyUIManager.Instance?.TreeRemove(isec);

                    foreach (RoadSeg seg in isec.SegmentsToDraw)
                    {
                        this.RoadChanges.RemovedRoadSegs.Add(seg);
                        this.ReportRequiresUndraw(seg);
                    }

                }
            }
            
        }

        private void portals_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (Portal p in e.NewItems)
                {
                    p.NeedsRedraw = true;
                    MyUIManager.Instance?.TreeAdd(p);
                    // DummyNext can be null, and then the portal adds no segment to relink.
                    if (p.DummyNext != null)
                    {
                        this.RoadChanges.AddedRoadSegs.Add(p.DummyNext);
                        p.DummyNext.NeedsRedraw = true;
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (Portal p in e.OldItems)
                {
                    this.ReportRequiresUndraw(p);
                    MyUIManager.Instance?.TreeRemove(p);
                    if (p.DummyNext != null)
                    {
                        this.RoadChanges.RemovedRoadSegs.Add(p.DummyNext);
                        this.ReportRequiresUndraw(p.DummyNext);
                    }
                }
            }
        }

        // World time

        public DateTime WorldTime { get; set; }

        private double _elapsedMs;

        public void AddElapsedGameMilliseconds(double elapsedMilliseconds)
        {
            // World time advances by the scaled amount, but _elapsedMs keeps the unscaled frame
            // time. With 16 ms and a scale of 2, WorldTime moves 32 ms while ElapsedSeconds
            // reports 0.016.
            this.WorldTime = this.WorldTime.AddMilliseconds(elapsedMilliseconds * this.SpeedScaleFactor);
            _elapsedMs = elapsedMilliseconds;
            // Every tick marks the city as changed.
            this.UnsavedChanges = true;
        }

        private float _worldSpeedScale = 1.0f;

        public float SpeedScaleFactor
        {
            get
            {
                return this._worldSpeedScale;
            }
            internal set
            {
                // Values are clamped to the range 0 to 10. A scale of 0 freezes WorldTime, though
                // ElapsedSeconds still reports the raw frame time.
                this._worldSpeedScale = MathHelper.Clamp(value, 0, 10);
            }
        }
        internal double ElapsedSeconds
        {
            get
            {
                // Converts the last unscaled frame time from milliseconds to seconds.
                return _elapsedMs * 0.001;
            }
        }

        public IEnumerable<CrossingInfo> GetAllCrossings()
        {
            foreach (Intersection i in this.Intersections)
            {
                {
                    foreach (CrossingInfo ps in i.Crossings)
                    {
                        yield return ps;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every segment from GetAllRoadSegs, including portal dummy segments, lazily and in
        /// queue order.
        /// </summary>
        public IEnumerable<Vehicle> GetAllVehicles()
        {
            foreach (var r in this.GetAllRoadSegs())
            {
                foreach (var ls in r.LaneSegments)
                {
                    foreach (var v in ls.Queue)
                    {
                        yield return v;
                    }
                }
            }
        }

        /// <summary>
        /// Yields road segments with their vehicles, then portals, then each intersection with its
        /// inner segments, their vehicles and its crossings. Portal dummy segments and any vehicles
        /// on them are not yielded. The sequence is lazy and is rebuilt on every enumeration.
        /// </summary>
        public IEnumerable<Editable> EditableObjects
        {
            get
            {
                // add road segs and vehicles
                foreach (RoadSeg r in this.GetAllSegsInRoads())
                {
                    yield return r;

                    foreach (var ls in r.LaneSegments)
                    {
                        foreach (var v in ls.Queue)
                        {
                            yield return v;
                        }
                    }
                }

                // add portals
                foreach (Portal p in this.Portals)
                {
                    yield return p;
                }

                // add intersections
                foreach (Intersection i in Intersections)
                {
                    yield return i;

                    foreach (RoadSeg segInIsec in i.SegmentsToDraw)
                    {
                        yield return segInIsec;

                        foreach (var ls in segInIsec.LaneSegments)
                        {
                            foreach (var v in ls.Queue)
                            {
                                yield return v;
                            }
                        }
                    }

                    foreach (CrossingInfo x in i.Crossings)
                    {
                        yield return x;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the same objects minus vehicles and minus segments inside intersections, and
        /// portals come last here.
        /// </summary>
        public IEnumerable<Editable> EditableNonCarObjects
        {
            get
            {
                // add road segs
                foreach (RoadSeg r in this.GetAllSegsInRoads())
                {
                    yield return r;
                }

                // add intersections
                foreach (Intersection i in Intersections)
                {
                    yield return i;

                    foreach (CrossingInfo x in i.Crossings)
                    {
                        yield return x;
                    }
                }

                // add portals
                foreach (Portal p in this.Portals)
                {
                    yield return p;
                }
            }
        }

        // clone (used to generate different copies of the same scenario)

        public City BinaryClone(string tempFile = null)
        {
            bool ownTempFile = tempFile == null;
            if (ownTempFile)
            {
                tempFile = System.IO.Path.GetTempFileName();
            }

            FilesHelper.SerializeCity(this, tempFile);

            City clonedCity = FilesHelper.DeserializeCity(tempFile);
            if (ownTempFile)
            {
                System.IO.File.Delete(tempFile);
            }
            return clonedCity;
        }

        // common ops
        

        public bool MoreThanZeroSelected
        {
            get
            {
                // Stops at the first selected object, so the cost grows only until one is found.
                foreach (Editable c in this.EditableObjects)
                {
                    if (c.IsSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public DateTime BeginningOfTime { get; set; }
        public DateTime EndOfTime { get; set; }

        // road relink

        public IEnumerable<RoadSeg> GetAllSegsInRoads()
        {
            foreach (var road in roads)
            {
                foreach (RoadSeg seg in road.Segments)
                {
                    yield return seg;
                }
            }
        }

        public IEnumerable<RoadSeg> GetAllSegsInIntersections()
        {
            foreach (var isect in intersections)
            {
                foreach (RoadSeg seg in isect.SegmentsToDraw)
                {
                    yield return seg;
                }
            }
        }

        /// <summary>
        /// Road segments come first, then intersection segments; portal dummy segments are left
        /// out.
        /// </summary>
        public IEnumerable<RoadSeg> GetAllDrawableRoadSegs()
        {
            foreach (RoadSeg seg in GetAllSegsInRoads())
            {
                yield return seg;
            }
            foreach (RoadSeg seg in GetAllSegsInIntersections())
            {
                yield return seg;
            }
        }

        public IEnumerable<RoadSeg> GetAllRoadSegs()
        {
            foreach (RoadSeg seg in GetAllDrawableRoadSegs())
            {
                yield return seg;
            }
            // A portal contributes its DummyNext only when its FinalizerInput2 is set.
            foreach (Portal p in this.Portals)
            {
                if (p.FinalizerInput2 != null)
                {
                    yield return p.DummyNext;
                }
            }
        }

        public void RelinkAllIntersections()
        {
            foreach (Intersection isec in this.Intersections)
            {
                // Each crossing runs from its source segment, which ends at this intersection, to
                // its destination segment, which starts at it.
                foreach (var c in isec.Crossings)
                {
                    // update local references to real offset
                    c.Src.EndpointB = isec;
                    c.Dest.EndpointA = isec;

                    // Gives each crossing's CrossingPairs a reference to this city.
                    c.CrossingPairs.SetCity(this);
                }
            }
        }

        public void RelinkAllPortals()
        {
            foreach (var portal in this.Portals)
            {
                // A portal's generator output starts at the portal, and its finalizer input ends
                // at it.
                if (portal.GeneratorOutput != null)
                {
                    portal.GeneratorOutput.EndpointA = portal;
                }

                if (portal.FinalizerInput2 != null)
                {
                    portal.FinalizerInput2.EndpointB = portal;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds every lane link from scratch in two passes: unlink everything, then try every
        /// ordered pair of segments. A segment is also paired with itself, so 100 segments make
        /// 10,000 link attempts.
        /// </summary>
        public void RelinkAllRoads()
        {
            // to refresh state of engine, reset all the lane links and the endpoints to null
            foreach (RoadSeg seg in this.GetAllRoadSegs())
            {
                foreach (var ls in seg.LaneSegments)
                {
                    ls.UnlinkAll();
                }

                // Only fan endpoints are cleared. Intersection and portal endpoints survive, and a
                // fan is rebuilt below where appropriate.
                if (seg.EndpointA is SegFan) seg.EndpointA = null;
                if (seg.EndpointB is SegFan) seg.EndpointB = null;
            }

            // recreate links between lane segs
            foreach (RoadSeg segFrom in this.GetAllRoadSegs())
            {
                foreach (RoadSeg segTo in this.GetAllRoadSegs())
                {
                    // Two segments that both belong to intersections must meet within 0.25 to
                    // link; any other pair may be up to 2 apart.
                    var maxEndpointDistance = (segFrom.ParentRouter is Intersection && segTo.ParentRouter is Intersection) ? 
                        0.25f : 
                        2;
                    // A fan is considered only when at least one lane pair was linked.
                    if (RoadSeg.LinkClosestLaneSegs(segFrom, segTo, maxEndpointDistance) > 0)
                    {
                        RoadSeg.LinkRoadSegsWithFanIfAppropriate(segFrom, segTo);
                    }
                }
            }

            // A full relink covers every pending change, so the change log is emptied.
            this.RoadChanges.Clear();
        }

        /// <summary>
        /// Relinks only what RoadChanges recorded since the last relink. Modified and removed
        /// segments first drop all their lane links and fans. Then every segment still in the city
        /// is paired in both directions with each modified or added segment. With n segments and m
        /// changed ones, that makes 2·n·m link attempts instead of RelinkAllRoads' n².
        /// </summary>
        public void RelinkRelevantRoads()
        {
            this.RoadChanges.Consolidate();

            // remove links to relevant road segs
            foreach (RoadSeg seg in this.RoadChanges.ModifiedRoadSegs.Concat(this.RoadChanges.RemovedRoadSegs))
            {
                seg.UnlinkAllLaneSegs();

                seg.UnlinkAllFans();
            }

            // relink
            foreach (RoadSeg existingSeg in this.GetAllRoadSegs())
            {
                foreach (RoadSeg modifiedSeg in this.RoadChanges.ModifiedRoadSegs.Concat(this.RoadChanges.AddedRoadSegs))
                {
                    // The pair is unlinked in both directions first, so the links between these
                    // two come only from this pass.
                    RoadSeg.UnlinkAllLaneSegs(existingSeg, modifiedSeg);
                    RoadSeg.UnlinkAllLaneSegs(modifiedSeg, existingSeg);

                    var maxEndpointDistance = (existingSeg.ParentRouter is Intersection && modifiedSeg.ParentRouter is Intersection) ?
                        0.25f :
                        2;
                    var ab = RoadSeg.LinkClosestLaneSegs(existingSeg, modifiedSeg, maxEndpointDistance);
                    var ba = RoadSeg.LinkClosestLaneSegs(modifiedSeg, existingSeg, maxEndpointDistance);

                    // A fan is tried only in the directions where lane links were made.
                    if (ab > 0) RoadSeg.LinkRoadSegsWithFanIfAppropriate(existingSeg, modifiedSeg);
                    if (ba > 0) RoadSeg.LinkRoadSegsWithFanIfAppropriate(modifiedSeg, existingSeg);
                }
            }

            this.RoadChanges.Clear();
        }


        /// <summary>
        /// Searches only segments that belong to roads, so a selected vehicle inside an
        /// intersection or on a portal segment is not found. The first selected vehicle wins.
        /// </summary>
        public Vehicle SelectedVehicle
        {
            get
            {
                foreach (Road r in this.Roads)
                {
                    foreach (RoadSeg rs in r.Segments)
                    {
                        foreach (LaneSeg ls in rs.LaneSegments)
                        {
                            foreach (Vehicle v in ls.Queue)
                            {
                                if (v.IsSelected)
                                {
                                    return v;
                                }
                            }
                        }
                    }
                }
                return null;
            }
        }

        public Editable ClosestHoveredObject
        {
            get;
            internal set;
        }

        public int VehiclesCount
        {
            get
            {
                int total = 0;

                // Counts vehicles on road and intersection segments only, so vehicles on portal
                // dummy segments that GetAllVehicles yields are not counted.
                foreach (var r in this.GetAllDrawableRoadSegs())
                {
                    foreach (var ls in r.LaneSegments)
                    {
                        total += ls.Queue.Count;
                    }
                }

                return total;
            }
        }

        public int EditableObjectCount
        {
            get
            {
                // Sums vehicles, drawable segments and portals; intersections and crossings are
                // not counted, so the total can differ from the number of objects EditableObjects
                // yields.
                return 0 + 
                    this.VehiclesCount +
                    this.GetAllDrawableRoadSegs().Count() +
                    this.Portals.Count;
            }
        }
    }
}
