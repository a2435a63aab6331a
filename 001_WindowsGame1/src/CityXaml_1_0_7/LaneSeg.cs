/*
 * Represents one lane of a road segment, where the segment is an arc around a centre point and
 * each lane sits at its own radial offset set by its index. Lanes link to the lanes that follow
 * and precede them, and each lane holds a queue of vehicles. CalcRelevantVehicles_Unordered fills
 * a cache with nearby vehicles from adjacent lanes and from intersection branches that join or
 * split from the same lane. GetRelevantNearbyVehicles_Unordered and
 * GetMyAndRelevantNearbyVehicles_Ordered read that cache, so the cache must be refreshed before
 * they are called. GetLocation and the LocationWrtSpecifiedLs overloads convert between a distance
 * along a lane and a world point, so vehicles on other lanes can be measured against this one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WindowsGame1.TrafficModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class LaneSeg
    {
        /// <summary>
        /// This constructor leaves RoadSeg and Info null. Center, Index and every geometry method
        /// dereference them, so both must be assigned before any of those are used.
        /// </summary>
        public LaneSeg()
        {
            Queue = new VehicleQueue(this);
            FirstToStop = new List<Vehicle>();
        }

        public LaneSeg(RoadSeg seg, LaneInfo laneInfo)
        {
            this.RoadSeg = seg;

            this.Info = laneInfo;
            Queue = new VehicleQueue(this);
            FirstToStop = new List<Vehicle>();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RoadSeg RoadSeg { get; set; }

        public LaneInfo Info { get; set; }
        public VehicleQueue Queue { get; set; }
        public List<Vehicle> FirstToStop { get; set; }

        /// <summary>
        /// Hash sets make repeated links between the same pair of lanes collapse into one entry.
        /// </summary>
        private System.Collections.Generic.HashSet<LaneSeg> _nextList = new System.Collections.Generic.HashSet<LaneSeg>();
        private System.Collections.Generic.HashSet<LaneSeg> _prevList = new System.Collections.Generic.HashSet<LaneSeg>();
        public IEnumerable<LaneSeg> NextList { get { return _nextList; } }
        public IEnumerable<LaneSeg> PrevList { get { return _prevList; } }

        /// <summary>
        /// Updates both sides so that NextList and PrevList stay mirror images of each other;
        /// linking an existing pair again changes nothing.
        /// </summary>
        public static void LinkFromTo(LaneSeg from, LaneSeg to)
        {
            from._nextList.Add(to);
            to._prevList.Add(from);
        }

        public static void UnlinkFromTo(LaneSeg from, LaneSeg to)
        {
            from._nextList.Remove(to);
            to._prevList.Remove(from);
        }

        /// <summary>
        /// Clears only this lane's own sets. Lanes that still list this one in their sets keep
        /// those entries.
        /// </summary>
        public void UnlinkAll()
        {
            _nextList.Clear();
            _prevList.Clear();
        }

        /// <summary>
        /// Gives the signed radial offset of the lane centre from the road's reference arc, which
        /// is always negative. With LaneWidth 3 and InnerMargin 1, Index 0 gives -(1.5+1) = -2.5
        /// and Index 1 gives -5.5.
        /// </summary>
        public float Center
        {
            get
            {
                return -(this.RoadSeg.Attributes.LaneWidth * (0.5f + Index) + this.RoadSeg.Attributes.InnerMargin);
            }
        }

        /// <summary>
        /// Orders lanes across the road as left-turn lanes, then straight lanes, then right-turn
        /// lanes. With NumLeft 1 and NumStraight 2, Right lane Number 0 gets index 0+1+2 = 3. Lanes
        /// inside an intersection use Number directly, and any other direction throws.
        /// </summary>
        public int Index
        {
            get
            {
                RoadAttributes a = this.RoadSeg.Attributes;
                if (Info.Direction == LaneDirection.WithinIntersection)
                {
                    return Info.Number;
                }
                else if (Info.Direction == LaneDirection.Left)
                {
                    return Info.Number;
                }
                else if (Info.Direction == LaneDirection.Straight)
                {
                    return Info.Number + a.NumLeft;
                }
                else if (Info.Direction == LaneDirection.Right)
                {
                    return Info.Number + a.NumLeft + a.NumStraight;
                }
                else
                {
                    throw new Exception("No lane direction found.");
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double CurveCompensatedLength { get; set; }

        /// <summary>
        /// Gives the absolute radius of the lane centreline. With Radius 50, Direction 1 and Center
        /// -2.5, the result is |50 + 2.5| = 52.5.
        /// </summary>
        public double RadiusAbs
        {
            get
            {
                return Math.Abs(this.RoadSeg.Radius - this.RoadSeg.Direction * this.Center);
            }
        }

        /// <summary>
        /// This stays null until CalcRelevantVehicles_Unordered runs, and each run replaces the
        /// whole list.
        /// </summary>
        private System.Collections.Generic.List<TrafficVehicleInfo> cache_RelevantNearby;


        public IEnumerable<TrafficVehicleInfo> GetRelevantNearbyVehicles_Unordered()
        {
            return cache_RelevantNearby;
        }

        /// <summary>
        /// Collects vehicles that belong to other lanes but matter to this one. Vehicles in the
        /// adjacent lanes count only when they are changing lanes from or to this lane or one of
        /// its predecessors. On intersection lanes, vehicles on sibling branches that feed into, or
        /// split from, the same outside lane also count. Every candidate must also project within
        /// 0.8 lane widths of this lane.
        /// </summary>
        public void CalcRelevantVehicles_Unordered()
        {
            int myIndex = this.RoadSeg.LaneSegments.IndexOf(this);
            LaneSeg neighborLsLeft = null;
            LaneSeg neighborLsRight = null;

            // Neighbours are chosen by position in the road segment's list. If this lane is not in
            // the list, IndexOf returns -1 and both bounds checks fail, so there are no
            // neighbours.
            if (myIndex - 1 >= 0 && myIndex - 1 < this.RoadSeg.LaneSegments.Count)
                neighborLsLeft = this.RoadSeg.LaneSegments[myIndex - 1];

            if (myIndex + 1 > 0 && myIndex + 1 < this.RoadSeg.LaneSegments.Count)
                neighborLsRight = this.RoadSeg.LaneSegments[myIndex + 1];

            var merged = new List<TrafficVehicleInfo>();

            if (neighborLsLeft != null)
            {
                foreach (var v in neighborLsLeft.Queue)
                {
                    var current = LocationWrtSpecifiedLs(v.State);
                    if (v.State.LaneChange != null)
                        if (v.State.LaneChange.From == this || v.State.LaneChange.To == this || PrevList.Contains(v.State.LaneChange.From) || PrevList.Contains(v.State.LaneChange.To))
                        {
                            // With LaneWidth 3.5, a vehicle more than 2.8 units from its
                            // projection onto this lane is ignored.
                            if (current.DistFromActualVehicleLocation > this.RoadSeg.Attributes.LaneWidth * 0.8) continue;

                            merged.Add(new TrafficVehicleInfo(v, current));
                        }
                }
            }
            if (neighborLsRight != null)
            {
                foreach (var v in neighborLsRight.Queue)
                {
                    var current = LocationWrtSpecifiedLs(v.State);
                    if (v.State.LaneChange != null)
                        if (v.State.LaneChange.From == this || v.State.LaneChange.To == this || PrevList.Contains(v.State.LaneChange.From) || PrevList.Contains(v.State.LaneChange.To))  // lane change at intersection
                        {
                            if (current.DistFromActualVehicleLocation > this.RoadSeg.Attributes.LaneWidth * 0.8) continue;


                            merged.Add(new TrafficVehicleInfo(v, current));
                        }
                }
            }

            // Steps forward over up to two intersection lanes to reach the lane after the
            // intersection. Other predecessors of that lane, excluding this lane and its own
            // successors, are converging branches.
            if (this.RoadSeg.ParentRouter is Intersection && this.NextList.Count() > 0)
            {
                var afterItsc = this.NextList.First();
                if (afterItsc.RoadSeg.ParentRouter is Intersection)
                    afterItsc = afterItsc.NextList.FirstOrDefault();
                if (afterItsc != null)
                {
                    foreach (var otherSegInAfterItsc in afterItsc.PrevList)
                    {
                        if (otherSegInAfterItsc != this && !NextList.Contains(otherSegInAfterItsc))
                        {
                            foreach (var v in otherSegInAfterItsc.Queue)
                            {
                                // On converging branches, only vehicles whose MergeInfo is marked
                                // Passed are considered.
                                if (v.State.MergeInfo != null && v.State.MergeInfo.Passed == true)
                                    checkRelevantHelper(merged, v);
                            }
                            // Also scans the lane before each converging branch. When that branch
                            // has no predecessor, a new VehicleQueue is used so the loop does not
                            // hit null.
                            foreach (var v in otherSegInAfterItsc.PrevList.FirstOrDefault()?.Queue ?? new VehicleQueue())
                            {
                                if (v.State.MergeInfo != null && v.State.MergeInfo.Passed == true)
                                    checkRelevantHelper(merged, v);
                            }
                        }
                    }
                }
            }

            // This mirrors the forward search by walking back to the lane before the intersection
            // and scanning the diverging branches that leave it. There is no MergeInfo filter on
            // this side.
            if (this.RoadSeg.ParentRouter is Intersection && this.PrevList.Count() > 0)
            {
                var beforeItsc = this.PrevList.First();
                if (beforeItsc.RoadSeg.ParentRouter is Intersection)
                    beforeItsc = beforeItsc.PrevList.FirstOrDefault();
                if (beforeItsc != null)
                {
                    foreach (var otherSegInBeforeItsc in beforeItsc.NextList)
                    {
                        if (otherSegInBeforeItsc != this && !PrevList.Contains(otherSegInBeforeItsc))
                        {
                            foreach (var v in otherSegInBeforeItsc.Queue)
                            {
                                checkRelevantHelper(merged, v);
                            }
                            foreach (var v in otherSegInBeforeItsc.NextList.FirstOrDefault()?.Queue ?? new VehicleQueue())
                            {
                                checkRelevantHelper(merged, v);
                            }
                        }
                    }
                }
            }

            cache_RelevantNearby = merged;
        }

        /// <summary>
        /// Rejects vehicles whose projection is null or lies farther than 0.8 lane widths from the
        /// vehicle's actual position.
        /// </summary>
        void checkRelevantHelper(List<TrafficVehicleInfo> merged, Vehicle v)
        {
            var wrt = LocationWrtSpecifiedLs(v.State);

            if (wrt == null || wrt.DistFromActualVehicleLocation > this.RoadSeg.Attributes.LaneWidth * 0.8) return;

            merged.Add(new TrafficVehicleInfo(v, wrt));
        }

        /// <summary>
        /// Returns the unit tangent to the arc at the given distance by rotating the radius vector
        /// 90 degrees. The sign follows the direction in which the angle sweeps. With centre (0,0),
        /// point (10,0) and increasing angle, the raw vector (0,10) normalises to (0,1).
        /// </summary>
        internal Vector2 Tan(double distOnControllingLs)
        {
            var location = this.GetLocation(distOnControllingLs);

            var sign = this.RoadSeg.EndAngle < this.RoadSeg.StartAngle ? -1 : 1;

            Vector2 result = new Vector2(sign * -(location.Y - this.RoadSeg.Center.Y), sign * (location.X - this.RoadSeg.Center.X));
            result.Normalize();

            return result;
        }

        /// <summary>
        /// Combines the cached nearby vehicles with this lane's own queue. Own vehicles carry a
        /// null Wrt, so getDistance uses their own distance. The result is sorted so the
        /// farthest-along vehicle comes first.
        /// </summary>
        public IEnumerable<TrafficVehicleInfo> GetMyAndRelevantNearbyVehicles_Ordered()
        {
            var merged = new List<TrafficVehicleInfo>();

            IEnumerable<TrafficVehicleInfo> relevantNearby = this.GetRelevantNearbyVehicles_Unordered();
            if (relevantNearby != null)
                merged.AddRange(relevantNearby);

            for (var vNode = Queue.First; vNode != null; vNode = vNode.Next)
            {
                merged.Add(new TrafficVehicleInfo(vNode, null));
            }

            return merged.OrderByDescending(pair => getDistance(pair)).ToList();
        }

        /// <summary>
        /// Uses the projected distance on this lane for vehicles from other lanes, and the
        /// vehicle's own lane distance for vehicles in this lane.
        /// </summary>
        private double getDistance(TrafficVehicleInfo pair)
        {
            if (pair.Wrt != null)
            {
                return pair.Wrt.DistOnSpecifiedSeg;
            }
            else
            {
                return pair.Vehicle.State.DistOnControllingLs;
            }
        }

        /// <summary>
        /// Handles three cases. On this lane, the distance is reused with zero lateral offset. On a
        /// sibling lane of the same road segment, the distance is scaled by the ratio of lane
        /// lengths; for example, 20 on a 40-long lane maps to 25 on a 50-long lane, and the offset
        /// is the gap between the two points. Anywhere else, the vehicle's world position is
        /// projected.
        /// </summary>
        public VehicleState.VehicleLocationWrtLaneSeg LocationWrtSpecifiedLs(IOnLsAtDist item)
        {

            var globalLocation = item.ControllingLs.GetLocation(item.DistOnControllingLs);

            if (item.ControllingLs == this)
            {
                return new VehicleState.VehicleLocationWrtLaneSeg(this, globalLocation, item.DistOnControllingLs, 0);
            }
            else if (item.ControllingLs.RoadSeg == this.RoadSeg)
            {
                var sameDist = item.DistOnControllingLs * this.CurveCompensatedLength / item.ControllingLs.CurveCompensatedLength;
                var sameLocation = this.GetLocation(sameDist);
                return new VehicleState.VehicleLocationWrtLaneSeg(this, sameLocation, sameDist, Vector2.Distance(sameLocation, globalLocation));
            }
            else
            {
                return LocationWrtSpecifiedLs(globalLocation);
            }
        }




        /// <summary>
        /// Projects a point radially onto this lane's arc by moving along the line from the road
        /// centre out to RadiusAbs. With centre (0,0), RadiusAbs 10 and point (3,4), the projection
        /// is (6,8) at distance 5.
        /// </summary>
        public VehicleState.VehicleLocationWrtLaneSeg LocationWrtSpecifiedLs(Vector2 frontCenter)
        {
            double xDiff = (double)frontCenter.X - this.RoadSeg.Center.X;
            double yDiff = (double)frontCenter.Y - this.RoadSeg.Center.Y;
            double normOfDiff = Math.Sqrt(xDiff * xDiff + yDiff * yDiff);

            double xNew = this.RoadSeg.Center.X + xDiff / normOfDiff * this.RadiusAbs;
            double yNew = this.RoadSeg.Center.Y + yDiff / normOfDiff * this.RadiusAbs;

            Vector2 pointGlobal = new Vector2((float)xNew, (float)yNew);

            if (this.RoadSeg.IsValidPoint(pointGlobal))
            {
                var distance = Vector2.Distance(pointGlobal, frontCenter);
                var laneAndDistResult = this.RoadSeg.GetLaneAndDist(pointGlobal);
                // GetLaneAndDist can return null, in which case this method returns null as well.
                if (laneAndDistResult == null) return null;

                return new VehicleState.VehicleLocationWrtLaneSeg(this, pointGlobal, laneAndDistResult.DistOnSeg, distance);
            }

            // When the projection falls outside the segment, the nearer lane endpoint is used
            // instead, and a tie resolves to the start.
            Vector2 pointGlobal1 = this.GetLocation(0);
            Vector2 pointGlobal2 = this.GetLocation(this.CurveCompensatedLength);
            var distance1 = Vector2.Distance(pointGlobal1, frontCenter);
            var distance2 = Vector2.Distance(pointGlobal2, frontCenter);

            if (distance1 <= distance2)
            {
                return new VehicleState.VehicleLocationWrtLaneSeg(this, pointGlobal1, this.RoadSeg.GetLaneAndDist(pointGlobal1).DistOnSeg, distance1);
            }
            else
            {
                return new VehicleState.VehicleLocationWrtLaneSeg(this, pointGlobal2, this.RoadSeg.GetLaneAndDist(pointGlobal2).DistOnSeg, distance2);
            }
        }


        /// <summary>
        /// Uses the radial offset Center + LaneWidth/2, which equals -(LaneWidth*Index +
        /// InnerMargin), the boundary this lane shares with the lane of Index-1. With LaneWidth 3,
        /// InnerMargin 1 and Index 1, that offset is -4, taken at StartAngle.
        /// </summary>
        public Vector2 StartCorner()
        {
            var dist = this.RoadSeg.Radius - this.RoadSeg.Direction * (this.Center + 0.5f * this.RoadSeg.Attributes.LaneWidth);
            double x = this.RoadSeg.Center.X + dist * Math.Cos(this.RoadSeg.StartAngle);
            double y = this.RoadSeg.Center.Y + dist * Math.Sin(this.RoadSeg.StartAngle);
            return new Vector2((float)x, (float)y);
        }

        /// <summary>
        /// Same edge offset as StartCorner, taken at EndAngle.
        /// </summary>
        public Vector2 EndCorner()
        {
            var dist = this.RoadSeg.Radius - this.RoadSeg.Direction * (this.Center + 0.5f * this.RoadSeg.Attributes.LaneWidth);
            double x = this.RoadSeg.Center.X + dist * Math.Cos(this.RoadSeg.EndAngle);
            double y = this.RoadSeg.Center.Y + dist * Math.Sin(this.RoadSeg.EndAngle);
            return new Vector2((float)x, (float)y);
        }

        /// <summary>
        /// Converts arc length to an angle by dividing by the signed lane radius, then sweeps from
        /// StartAngle in the segment's Direction. With a radius of 20, a distance of 10 advances
        /// 0.5 radians.
        /// </summary>
        public Vector2 GetLocation(double dist) // distOnRoadSeg distOnCurve
        {
            var laneRadius = this.RoadSeg.Radius - this.RoadSeg.Direction * this.Center;

            double angleDiffAbs = dist / laneRadius;

            var angle = this.RoadSeg.StartAngle + this.RoadSeg.Direction * angleDiffAbs;

            double x = this.RoadSeg.Center.X + laneRadius * Math.Cos(angle);
            double y = this.RoadSeg.Center.Y + laneRadius * Math.Sin(angle);

            return new Vector2((float)x, (float)y);
        }


        /// <summary>
        /// DistOnControllingLs holds the vehicle's front position, so half the car length is added
        /// to the requested centre. A car of length 4 centred at 10 is stored at 12. An empty queue
        /// takes the car directly; otherwise it is inserted by distance.
        /// </summary>
        public void AddCarCenteredAt(double dist)
        {
            var car = new Vehicle(RoadSeg.City);
            car.State.DistOnControllingLs = dist + (car.Length / 2);

            if (Queue.Count == 0)
                Queue.AddLast(car);
            else
                Queue.AddAtSpecificDistance(car);
        }

        /// <summary>
        /// Intersects every pairing of the two lanes' edge circles, using four circle pairs. Edges
        /// are taken at ±0.4 lane widths, which is slightly inside the true lane edges. A point is
        /// kept only if it lies within both road segments' extents.
        /// </summary>
        public static System.Collections.Generic.List<Vector2> GetLsLsEdgeIntersections(LaneSeg ls1, LaneSeg ls2)
        {
            var intersections = new System.Collections.Generic.List<Vector2>();

            var ls1InnerRadius = ls1.RoadSeg.Radius - ls1.RoadSeg.Direction * (ls1.Center - 0.4f * ls1.RoadSeg.Attributes.LaneWidth);
            var ls1OuterRadius = ls1.RoadSeg.Radius - ls1.RoadSeg.Direction * (ls1.Center + 0.4f * ls1.RoadSeg.Attributes.LaneWidth);
            var ls2InnerRadius = ls2.RoadSeg.Radius - ls2.RoadSeg.Direction * (ls2.Center - 0.4f * ls2.RoadSeg.Attributes.LaneWidth);
            var ls2OuterRadius = ls2.RoadSeg.Radius - ls2.RoadSeg.Direction * (ls2.Center + 0.4f * ls2.RoadSeg.Attributes.LaneWidth);

            var edgeIntersections = MyMath.FindCircleCircleIntersections(ls1.RoadSeg.Center, ls1InnerRadius, ls2.RoadSeg.Center, ls2InnerRadius);
            edgeIntersections.AddRange(MyMath.FindCircleCircleIntersections(ls1.RoadSeg.Center, ls1InnerRadius, ls2.RoadSeg.Center, ls2OuterRadius));
            edgeIntersections.AddRange(MyMath.FindCircleCircleIntersections(ls1.RoadSeg.Center, ls1OuterRadius, ls2.RoadSeg.Center, ls2InnerRadius));
            edgeIntersections.AddRange(MyMath.FindCircleCircleIntersections(ls1.RoadSeg.Center, ls1OuterRadius, ls2.RoadSeg.Center, ls2OuterRadius));

            foreach (var item in edgeIntersections)
            {
                if (ls1.RoadSeg.IsValidPoint(item) && ls2.RoadSeg.IsValidPoint(item))
                    intersections.Add(item);
            }

            return intersections;
        }

        /// <summary>
        /// Same filtering as the edge version, but uses only the two centreline circles.
        /// </summary>
        public static System.Collections.Generic.List<Vector2> GetLsLsCenterlineIntersections(LaneSeg ls1, LaneSeg ls2)
        {
            var intersections = new System.Collections.Generic.List<Vector2>();

            var ls1Radius = ls1.RoadSeg.Radius - ls1.RoadSeg.Direction * (ls1.Center);
            var ls2Radius = ls2.RoadSeg.Radius - ls2.RoadSeg.Direction * (ls2.Center);

            var centerIntersections = MyMath.FindCircleCircleIntersections(ls1.RoadSeg.Center, ls1Radius, ls2.RoadSeg.Center, ls2Radius);

            foreach (var item in centerIntersections)
            {
                if (ls1.RoadSeg.IsValidPoint(item) && ls2.RoadSeg.IsValidPoint(item))
                    intersections.Add(item);
            }

            return intersections;
        }
    }
}
