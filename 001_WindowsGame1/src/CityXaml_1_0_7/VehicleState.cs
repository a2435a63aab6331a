using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using WindowsGame1.TrafficModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// Runtime position and motion of one vehicle: the lane segment it is on, how far along it is,
    /// its speed, and the segment it will take next.
    /// </summary>
    public class VehicleState : IOnLsAtDist
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Vehicle Vehicle { get; set; }

        public bool StoppedMode;
        double distOnSeg;
        LaneSeg _laneSegment;
        double _speed, _prevSpeed;

        LaneSeg _myNext;

        public Vehicle DebugPredecessor;

        public VehicleState()
        { }

        public VehicleState(Vehicle v)
        {
            Vehicle = v;
            _speed = 0;
        }

        public LaneSeg ControllingLs
        {
            get
            {
                return _laneSegment;
            }
            set
            {
                // Setting the segment always picks a fresh next segment, so MyNext never refers to
                // a successor of the previous segment.
                _laneSegment = value;
                DecideNextLaneSeg();
            }
        }

        public void DecideNextLaneSeg()
        {
            if (_laneSegment == null) // vehicle is probably a parking lot vehicle
            {
                _myNext = null;
                return;
            }

            // if nextlist is 0 then nowhere to go
            if(_laneSegment.NextList.Count() == 0)
            {
                _myNext = null; 
                return;
            }

            // choose randomly based on plan
            int maxRanking = int.MinValue;
            // Without a plan every successor is a candidate; with a plan only those sharing the
            // highest ranking are kept, and ties are broken at random.
            IEnumerable<LaneSeg> filteredCandidates = _laneSegment.NextList;
            if (Plan != null)
            {
                // The highest ranking is kept; the starting value of maxRanking is overwritten
                // whenever a plan exists.
                maxRanking = _laneSegment.NextList.Max(ls => Plan.GetRankingReachabilityNonNull(ls));
                filteredCandidates = _laneSegment.NextList.Where(ls => Plan.GetRankingReachabilityNonNull(ls) == maxRanking);
            }
            int randIndex = Game1.Rand.Next(filteredCandidates.Count());
            // The filtered set is lazy and is counted and walked again here. Because at least one
            // successor matches the maximum, the set is never empty.
            _myNext = filteredCandidates.Skip(randIndex).First();
        }

        public double Speed
        {
            get { return _speed; }
            set
            {
                // Each assignment keeps the old value in _prevSpeed, even when the new value is
                // the same.
                _prevSpeed = _speed;
                _speed = value;
            }
        }

        public double DistOnControllingLs { get { return distOnSeg; } set { distOnSeg = value; } }
        public double Acceleration { get; set; }

        /// <summary>
        /// True when the stopping distance v^2/(2*decel), divided by 0.75, is more than length. For
        /// example, speed 10 and decel 2 give 25 / 0.75 = 33.3, so this is true for any length
        /// under 33.3.
        /// </summary>
        public bool IsTooCloseToStop(double length)
        {
            // length is how much distance we have to stop
            // speed is where we are now
            // and we have a deceleration rate
            // so equation is speed = sqrt(2 * decel * length_where_we_started_decel)
            // so if speed is less than that, we are fast enough to stop
            // and if speed is greater than that, we're going too fast

            // to be realistic we also try to stop 25% before we need to
            return (Speed * Speed / 2 / Vehicle.ComfDeceleration) / .75 > length;
        }
        public Vector2 BackCenter
        {
            // During a lane change the position comes from the change path; otherwise it comes
            // from the controlling segment. The rear sits one vehicle length behind the front
            // distance.
            get { return LaneChange?.GetLocation(DistOnControllingLs - Vehicle.Length) ?? ControllingLs.GetLocation(DistOnControllingLs - Vehicle.Length); }
        }
        public Vector2 FrontCenter
        {
            get { return LaneChange?.GetLocation(DistOnControllingLs) ?? ControllingLs.GetLocation(DistOnControllingLs); }
        }
        public Vector2 Center
        {
            get { return LaneChange?.GetLocation(DistOnControllingLs - Vehicle.Length / 2) ?? ControllingLs.GetLocation(DistOnControllingLs - Vehicle.Length / 2); }
        }
        public Vector2 Tan
        {
            // Unlike the location properties, the direction always comes from the controlling
            // segment, even during a lane change.
            get { return ControllingLs.Tan(DistOnControllingLs); }
        }
        public Vector2 Normal
        {
            // The tangent rotated by 90 degrees, (x, y) -> (y, -x).
            get { return new Vector2(Tan.Y, -Tan.X); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LaneSeg MyNext
        {
            get
            {
                if (_laneSegment == null)
                {
                    return null;
                }
                // If the stored next segment is no longer a successor, a new one is chosen the
                // next time it is read.
                if (!_laneSegment.NextList.Contains(_myNext))
                {
                    // user must have changed nextlist - we need to choose a new plan
                    DecideNextLaneSeg();
                }
                return _myNext;
            }
            set
            {
                _myNext = value;
            }
        }
        [DefaultValue(null)]
        public MergeInfo MergeInfo { get; set; }
        [DefaultValue(null)]
        public SegTransfer Transfer { get; set; }
        [DefaultValue(null)]
        public LaneChange LaneChange { get; set; }
        [DefaultValue(null)]
        public TravelPlan Plan { get; set; }

        /// <summary>
        /// Finds the neighbours on another segment by comparing fractions of curve-compensated
        /// length, so lanes of different lengths line up. Other.Queue must not be empty when
        /// startingPoint is null.
        /// </summary>
        public void GetBeforeAndAfter(LaneSeg other, ref LinkedListNode<Vehicle> beforeMe, ref LinkedListNode<Vehicle> afterMe, LinkedListNode<Vehicle> startingPoint = null)
        {
            if (startingPoint == null) startingPoint = other.Queue.First;

            // Searching starts from wherever startingPoint sits relative to this vehicle, so only
            // one direction needs scanning.
            if (startingPoint.Value.State.distOverCompensatedLength() >= distOverCompensatedLength())
            {
                // if starting point is in front dont go backwards
                afterMe = getFirstAfterMe(startingPoint);
                beforeMe = getFirstBeforeMe(afterMe ?? other.Queue.Last);
            }
            else if (startingPoint.Value.State.distOverCompensatedLength() <= distOverCompensatedLength())
            {
                beforeMe = getFirstBeforeMe(startingPoint);
                afterMe = getFirstAfterMe(beforeMe ?? other.Queue.First);
            }
        }

        /// <summary>
        /// First moves forward through the list to a vehicle with a smaller fraction, then walks
        /// back to the nearest one with a larger fraction. This vehicle itself is always skipped.
        /// </summary>
        private LinkedListNode<Vehicle> getFirstBeforeMe(LinkedListNode<Vehicle> startingPoint)
        {
            for (var n = startingPoint; n != null; n = n.Next)
            {
                if (n.Value.State.distOverCompensatedLength() < distOverCompensatedLength() && n.Value != Vehicle)
                {
                    startingPoint = n;
                    break;
                }
            }
            for (var n = startingPoint; n != null; n = n.Previous)
            {
                if (n.Value.State.distOverCompensatedLength() > distOverCompensatedLength() && n.Value != Vehicle)
                {
                    return n;
                }
            }
            return null;
        }
        /// <summary>
        /// This mirrors getFirstBeforeMe: it moves backward to a larger fraction, then forward to
        /// the first fraction that is equal or smaller.
        /// </summary>
        private LinkedListNode<Vehicle> getFirstAfterMe(LinkedListNode<Vehicle> startingPoint)
        {
            // find the first vehicle after me
            for (var n = startingPoint; n != null; n = n.Previous)
            {
                if (n.Value.State.distOverCompensatedLength() > distOverCompensatedLength() && n.Value != Vehicle)
                {
                    startingPoint = n;
                    break;
                }
            }

            // find the first vehicle before me
            for (var n = startingPoint; n != null; n = n.Next)
            {
                if (n.Value.State.distOverCompensatedLength() <= distOverCompensatedLength() && n.Value != Vehicle)
                {
                    return n;
                }
            }
            return null;
        }

        /// <summary>
        /// The fraction of the controlling segment already covered, from 0 at its start to 1 at its
        /// end.
        /// </summary>
        private double distOverCompensatedLength()
        {
            return DistOnControllingLs / ControllingLs.CurveCompensatedLength;
        }

        /// <summary>
        /// A vehicle projected onto some other segment: where it lands on that segment and how far
        /// the projection is from its real position.
        /// </summary>
        public class VehicleLocationWrtLaneSeg : IOnLsAtDist
        {
            public VehicleLocationWrtLaneSeg(LaneSeg laneSeg, Vector2 closestLocationOnSpecifiedSeg, double distOnSpecifiedSeg, double distFromActualVehicleLocation)
            {
                SpecifiedLs = laneSeg;
                ClosestLocationOnSpecifiedSeg = closestLocationOnSpecifiedSeg;
                DistOnSpecifiedSeg = distOnSpecifiedSeg;
                DistFromActualVehicleLocation = distFromActualVehicleLocation;
            }
            public LaneSeg SpecifiedLs { get; private set; }
            public Vector2 ClosestLocationOnSpecifiedSeg { get; private set; }
            public double DistOnSpecifiedSeg { get; private set; }
            public double DistFromActualVehicleLocation { get; private set; }

            LaneSeg IOnLsAtDist.ControllingLs { get { return SpecifiedLs; } set { SpecifiedLs = value; } }

            double IOnLsAtDist.DistOnControllingLs { get { return DistOnSpecifiedSeg; } set { DistOnSpecifiedSeg = value; } }
        }

        #region distance measurement methods
        // note that we don't know which is in front and which is behind
        public static double? DistanceBothDirections(Vehicle vehicle, Tuple<LaneSeg, double> location)
        {
            var b = new BasicOnLsAtDist(location.Item1, location.Item2);
            return DistanceBothDirections(vehicle.State, b);
        }
        /// <summary>
        /// Tries both orders and returns the smaller positive gap. A negative result means the
        /// first argument is actually ahead of the second.
        /// </summary>
        public static double? DistanceBothDirections(IOnLsAtDist a, IOnLsAtDist b)
        {
            var aMinusB = distanceHelper(a, b);
            var bMinusA = distanceHelper(b, a);

            if (aMinusB.HasValue && !bMinusA.HasValue)
                return aMinusB;
            else if (bMinusA.HasValue && !aMinusB.HasValue)
                return -bMinusA;
            else if (aMinusB.HasValue && bMinusA.HasValue)
            {
                // When both directions are reachable, for example on a loop, the shorter way round
                // wins.
                if (aMinusB <= bMinusA)
                    return aMinusB;
                else
                    return -bMinusA;
            }
            else// both null
                return null;
        }

        public static double? DistanceForwardOnly(Vehicle inBack, Vehicle inFront)
        {
            if (inBack == null || inFront == null)
            {
                return null;
            }
            return distanceHelper(inBack.State, inFront.State);
        }
        public static double? DistanceForwardOnly(IOnLsAtDist inBack, IOnLsAtDist inFront)
        {
            return distanceHelper(inBack, inFront);
        }
        /// <summary>
        /// Distance along the road network from inBack forward to inFront. It returns null if
        /// either position is unset or inFront is not found within the search.
        /// </summary>
        private static double? distanceHelper(IOnLsAtDist inBack, IOnLsAtDist inFront)
        {
            if (inBack == null || inFront == null)
            {
                return null;
            }

            if(inBack.ControllingLs == null)
            {
                return null;
            }

            if(inFront.ControllingLs == null)
            {
                return null;
            }

            if (inBack.ControllingLs.RoadSeg == inFront.ControllingLs.RoadSeg)
            {
                // Lanes of one road segment can differ in length, so inBack's distance is scaled
                // onto inFront's lane. For example, lengths of 100 and 110 with inBack at 50 place
                // it at 55.
                double ratio = inFront.ControllingLs.CurveCompensatedLength / inBack.ControllingLs.CurveCompensatedLength;
                return inFront.DistOnControllingLs - inBack.DistOnControllingLs * ratio;
            }

            // try quick perf approach
            if (inFront is VehicleState)
            {
                if (inBack.ControllingLs.RoadSeg.ParentRouter != null)
                {
                    foreach (var ls in inBack.ControllingLs.RoadSeg.LaneSegments)
                    {
                        var vInfo = ls.GetRelevantNearbyVehicles_Unordered().FirstOrDefault(p => p.Vehicle.State == inFront);// Less performant than getting vInfoAtLocation = inBack and comparing that to vInfo.Wrt.DistOnSpecifiedSeg, but this approach only happens when vehicles are in same RoadSeg
                        if (vInfo != null)
                        {
                            return vInfo.Wrt.DistOnSpecifiedSeg - inBack.DistOnControllingLs;
                        }
                    }
                }
            }
            if (inBack is VehicleState)
            {
                if (inFront.ControllingLs.RoadSeg.ParentRouter != null)
                {
                    foreach (var ls in inFront.ControllingLs.RoadSeg.LaneSegments)
                    {
                        var vInfo = ls.GetRelevantNearbyVehicles_Unordered().FirstOrDefault(p => p.Vehicle.State == inBack);// Less performant than getting vInfoAtLocation = inBack and comparing that to vInfo.Wrt.DistOnSpecifiedSeg, but this approach only happens when vehicles are in same RoadSeg
                        if (vInfo != null)
                        {
                            return inFront.DistOnControllingLs - vInfo.Wrt.DistOnSpecifiedSeg;
                        }
                    }
                }
            }

            // traverse all first level of children and check against front
            // first question is the direction of the children relative to this LaneSeg
            // second question is the length of the children

            var q = new Queue<Tuple<double, LaneSeg>>();
            foreach (var ls in inBack.ControllingLs.NextList)
            {
                // Each entry holds the distance from inBack to the start of that successor,
                // beginning with what remains of inBack's own segment.
                q.Enqueue(new Tuple<double, LaneSeg>(inBack.ControllingLs.CurveCompensatedLength - inBack.DistOnControllingLs, ls));
            }

            int count = 0;

            while (q.Count != 0)
            {
                var pair = q.Dequeue();

                // Branches that are already too long are dropped instead of being expanded.
                if (pair.Item1 > 1000000000000) continue; //prevent roadsegs that are too far away from doing unecessary

                //found it
                if (pair.Item2.RoadSeg == inFront.ControllingLs.RoadSeg)
                {
                    // The match is made on the road segment, so any lane of the road that inFront
                    // is on ends the search.
                    return pair.Item1 + inFront.DistOnControllingLs;
                }

                // try quick perf approach
                if (inFront is VehicleState)
                {
                    if (pair.Item2.RoadSeg.ParentRouter != null)
                    {
                        foreach (var ls in pair.Item2.RoadSeg.LaneSegments)
                        {
                            var vInfo = ls.GetRelevantNearbyVehicles_Unordered().FirstOrDefault(p => p.Vehicle.State == inFront);// Less performant than getting vInfoAtLocation = inBack and comparing that to vInfo.Wrt.DistOnSpecifiedSeg, but this approach only happens when vehicles are in same RoadSeg
                            if (vInfo != null)
                            {
                                return pair.Item1 + vInfo.Wrt.DistOnSpecifiedSeg;
                            }
                        }
                    }
                }

                foreach (var ls in pair.Item2.NextList)
                {
                    // The search is breadth-first, so the first match comes from the fewest
                    // segment hops, which is not necessarily the shortest distance.
                    q.Enqueue(new Tuple<double, LaneSeg>(pair.Item1 + pair.Item2.CurveCompensatedLength, ls));
                }
                count++;
                // After 100 expansions the search stops and reports the vehicle as unreachable.
                if (count > 100)
                {
                    return null; // at this point we just give up and say that there's no where else to go
                }
            }
            return null;
        }
        #endregion
    }

}
