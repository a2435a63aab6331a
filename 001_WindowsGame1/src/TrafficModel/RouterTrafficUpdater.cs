#define RELEASE_CODE
#undef RELEASE_CODE

using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using Microsoft.Xna.Framework.Graphics;
using WindowsGame1.TrafficModel;

namespace WindowsGame1.TrafficModel
{
    public class RouterTrafficUpdater
    {

        public RouterTrafficUpdater(City c)
        {
            this.city = c;
        }

        City city;
        double radiusLimit_CentripetalAccel = 500;

        #region top vehicle in segment
        public void UpdateRoadSegTraffic(RoadSeg seg, Dictionary<Vehicle, IAfterUpdateTrafficAction> afterActions)
        {
            IEnumerator<TrafficVehicleInfo>[] enumerators = new IEnumerator<TrafficVehicleInfo>[seg.LaneSegments.Count];
            TrafficVehicleInfo[] pending = new TrafficVehicleInfo[seg.LaneSegments.Count];
            TrafficVehicleInfo[] predecessor = new TrafficVehicleInfo[seg.LaneSegments.Count];
            LinkedListNode<Vehicle>[] startingPoint = new LinkedListNode<Vehicle>[seg.LaneSegments.Count];
            bool[] laneChangeFound = new bool[seg.LaneSegments.Count];

            for (int i = 0; i < seg.LaneSegments.Count; i++)
            {
                enumerators[i] = seg.LaneSegments[i].GetMyAndRelevantNearbyVehicles_Ordered().GetEnumerator();

                if (seg.LaneSegments[i].Queue.Count > 0)
                {
                    predecessor[i] = getFirstVehiclesPredecessor(seg.LaneSegments[i]);
                    startingPoint[i] = seg.LaneSegments[i].Queue.First;
                }
            }

            while (true)
            {
                for (int i = 0; i < pending.Length; i++)
                {
                    if (pending[i] == null && enumerators[i].MoveNext())
                    {
                        pending[i] = enumerators[i].Current;
                    }
                }
                if (pending.All(p => p == null)) break;

                int isFromQ = Int32.MinValue;
                var nextVehicle = getNextVehicleToUpdate(pending, ref isFromQ);
                var vehicle = nextVehicle.Vehicle;
                var wrt = nextVehicle.Wrt;

                if (vehicle.State.ControllingLs == seg.LaneSegments[isFromQ])
                {
                    processVehicle(afterActions, seg.LaneSegments[isFromQ], ref laneChangeFound[isFromQ], predecessor[isFromQ], vehicle, startingPoint);
                }
                predecessor[isFromQ] = nextVehicle;
                if (nextVehicle.Wrt == null)
                {
                    startingPoint[isFromQ] = nextVehicle.Node;
                }
            }
        }

        private TrafficVehicleInfo getNextVehicleToUpdate(TrafficVehicleInfo[] pending, ref int isFromQ)
        {
            TrafficVehicleInfo result = null;
            double max = double.MinValue;
            for (int i = 0; i < pending.Length; i++)
            {
                if (pending[i] != null)
                {
                    var v = pending[i].Vehicle;
                    var wrt = pending[i].Wrt;
                    double progress = wrt != null
                        ? wrt.DistOnSpecifiedSeg / wrt.SpecifiedLs.CurveCompensatedLength //out of 1
                        : v.State.DistOnControllingLs / v.State.ControllingLs.CurveCompensatedLength;
                    if (progress > max)
                    {
                        max = progress;
                        result = pending[i];
                        isFromQ = i;
                    }
                }
            }
            if (result != null) pending[isFromQ] = null;

            return result;
        }

        static object lockAfterActions = new object();
        private void processVehicle(Dictionary<Vehicle, IAfterUpdateTrafficAction> afterActions, LaneSeg laneSeg, ref bool laneChangeFoundInThisLs, TrafficVehicleInfo predecessor, Vehicle vehicle, LinkedListNode<Vehicle>[] startingPoint)
        {
#if !RELEASE_CODE
            if (vehicle.DebugTrigger)
            {
                vehicle.DebugTrigger = false;
            }
#endif
            vehicle.State.DebugPredecessor = predecessor.Vehicle; //for debugging only
            if (vehicle.State.LaneChange != null)
            {
                vehicle.State.LaneChange.AddSeconds(city.ElapsedSeconds * city.SpeedScaleFactor);
            }

            vehicle.State.Transfer = null;

            var strategy = decideStrategy(predecessor, vehicle);

            if (strategy == Strategy.FollowPredecessor)
            {
                if (predecessor.Vehicle.State.DebugPredecessor == vehicle) //oddball situation #1 -----> !!!!!!!!! encountered also in later versions.
                                                                           //can't follow a predecessor that is getting ready to merge behind you. Also to prevent DEADLOCK
                {
                    strategy = Strategy.MaxAcceleration;
                }
            }

            if (vehicle.State.MyNext?.RoadSeg.Phase == SignalPhase.Green && vehicle.State.ControllingLs.FirstToStop.Count > 0)
            {
                vehicle.State.ControllingLs.FirstToStop.Clear();
            }

            IdmInputs idmInputs = getIdmInputs(predecessor, vehicle, strategy);
            setOrUnsetStoppedMode(vehicle, idmInputs.NetDistance);

            var planPrefs = getPlanPrefs(vehicle);

            double AccelToUse = IdmAcceleration(vehicle, idmInputs.SpeedLimit, idmInputs.PredecessorSpeed, idmInputs.NetDistance, idmInputs);

            double NewSpeed = Math.Max(0, vehicle.State.Speed + city.ElapsedSeconds * (AccelToUse) * city.SpeedScaleFactor);
            double NewDistOnControllingSeg = vehicle.State.DistOnControllingLs + NewSpeed * city.ElapsedSeconds * city.SpeedScaleFactor;
            bool moved = false;

            if (vehicle.State.StoppedMode == false && NewDistOnControllingSeg >= laneSeg.CurveCompensatedLength && vehicle.State.MyNext != null)
            {
                var st = new SegTransfer(vehicle, vehicle.State.MyNext);
                vehicle.State.Transfer = st;
                moved = true;

                lock (lockAfterActions)
                {
                    afterActions.Add(vehicle, st);
                }
            }

            if (!laneChangeFoundInThisLs && !moved)
            {
                var lc = evaluatePotentialLaneChanges(laneSeg, vehicle, AccelToUse, planPrefs, startingPoint);
                if (lc != null)
                {
                    laneChangeFoundInThisLs = true;

                    lock (lockAfterActions)
                    {
                        afterActions.Add(vehicle, lc);
                    }
                }
            }

            if (vehicle.State.StoppedMode == false)
            {
                vehicle.State.Acceleration = AccelToUse;
                vehicle.State.Speed = NewSpeed;
                vehicle.State.DistOnControllingLs = NewDistOnControllingSeg;
            }
        }

        private TrafficVehicleInfo getFirstVehiclesPredecessor(LaneSeg laneSeg)
        {
            var myNext = laneSeg.Queue.First.Value.State.MyNext;

            if (myNext == null)
            {
                return new TrafficVehicleInfo((Vehicle)null, null);
            }
            if (myNext.Queue.Count == 0)
            {
                /*you are about to get on an intersection for which a vehicle is waiting on the other side!
                As long as the yellow/green of this ls allows you to pass on through, you are fine!  */
                List<TrafficVehicleInfo> preds = new List<TrafficVehicleInfo>();
                foreach (var ls in myNext.NextList)
                {
                    if (ls.Queue.Count == 0) continue;
                    var p = ls.GetMyAndRelevantNearbyVehicles_Ordered().LastOrDefault();
                    if (p != null)
                    {
                        preds.Add(p);
                    }
                }
                Vehicle closest = null;
                double minDist = Double.MaxValue;
                foreach (var p in preds)
                {
                    double dist = p.Wrt?.DistOnSpecifiedSeg ?? p.Vehicle.State.DistOnControllingLs;
                    if (dist < minDist)
                    {
                        closest = p.Vehicle;
                        minDist = dist;
                    }
                }

                return new TrafficVehicleInfo(closest, null);
            }

            var result = laneSeg.Queue.First.Value.State.MyNext.GetMyAndRelevantNearbyVehicles_Ordered().Last();
            return new TrafficVehicleInfo(result.Vehicle, null);
        }
        #endregion

        #region strategies and methods used for composing and evaluating strategies
        private void reduceAccelForSmoothMerge(Vehicle vehicle, IdmInputs idmInputs)
        {
            //the heuristic used here is to try to attain the average current speed for the merging lss

            var dt = WindowsGame1.CityXaml_1_0_7.VehicleState.DistanceBothDirections(vehicle, new Tuple<LaneSeg, double>(vehicle.State.MergeInfo.MergeCoord_MyLs, vehicle.State.MergeInfo.MergeCoord_DistOnMyLs));
            if (dt < 0)
            {
                vehicle.State.MergeInfo.Passed = true;
            }
            var dt2 = vehicle.State.MergeInfo.MergeCoord;

            var lsa = vehicle.State.ControllingLs.NextList.First();

            while (lsa.RoadSeg.ParentRouter is Intersection)
            {
                lsa = lsa.NextList.First();
            }

            var dt1 = WindowsGame1.CityXaml_1_0_7.VehicleState.DistanceBothDirections(vehicle, new Tuple<LaneSeg, double>(vehicle.State.MergeInfo.MergeCoord_MyLs, vehicle.State.MergeInfo.MergeCoord_DistOnMyLs));
            double dtm = dt1 ?? 0;
            int biggestQCount = Int32.MinValue;
            LaneSeg couldCause_maxDeceleration = null;
            LaneSeg mergingLs = null;
            LaneSeg mergingLsBack = null;
            foreach (var ls in lsa.PrevList)
            {
                if (ls != vehicle.State.ControllingLs && ls != vehicle.State.ControllingLs.NextList.First())
                {
                    if (ls.RoadSeg.Phase == SignalPhase.Green)
                    {
                        var ap = ls.PrevList.First();
                        var ao = ap.PrevList.First();
                        int qsum = ls.Queue.Count + ap.Queue.Count + ao.Queue.Count;
                        if (qsum > biggestQCount)
                        {
                            biggestQCount = qsum;
                            couldCause_maxDeceleration = ap;
                            mergingLs = ls;
                            mergingLsBack = ao;
                        }
                    }
                }
            }

            if (couldCause_maxDeceleration == null) return;
            if (mergingLs == null) return;
            if (mergingLsBack == null) return;

            var all = concatLinkedLists(new LaneSeg[] { lsa, mergingLs, couldCause_maxDeceleration, mergingLsBack });

            if (all.Count() == 0) return;

            var avgSpeed = all.Average(v => v.State.Speed);

            var x = IdmAcceleration(vehicle, Math.Max(2, avgSpeed - 8), 1000, 1000, null);

            int cnt = 0;
            double sum = 0;
            foreach (var v2 in all)
            {
                cnt += 1;
                sum += v2.State.Speed;
                if (v2.State.MergeInfo == null)
                {
                    var dtx = VehicleState.DistanceBothDirections(v2, new Tuple<LaneSeg, double>(vehicle.State.MergeInfo.MergeCoord_OtherLs,
                        vehicle.State.MergeInfo.MergeCoord_DistOnOtherLs));
                    double dtxx = dtx ?? 0;
                    var needed = dtm + vehicle.Length + vehicle.SpaceGap * 1.5;
                    if (vehicle.State.Speed < avgSpeed - 5)
                    {
                        needed += (avgSpeed - vehicle.State.Speed) * 1.2;
                    }
                    if (dtxx < needed)
                    {
                        vehicle.State.MergeInfo.BeforeMe = v2;
                        vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation = dtxx;
                    }
                    if (dtxx >= needed)
                    {
                        vehicle.State.MergeInfo.AfterMe = v2;
                        vehicle.State.MergeInfo.AfterMe_DistToMergeLocation = dtxx;

                        if (vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation != null && vehicle.State.MergeInfo.AfterMe_DistToMergeLocation - vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation < vehicle.State.MergeInfo.BeforeMe.Length + 2 * vehicle.SpaceGap + vehicle.Length)
                        {
                            vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation = vehicle.State.MergeInfo.AfterMe_DistToMergeLocation;
                            vehicle.State.MergeInfo.AfterMe_DistToMergeLocation = null;
                            vehicle.State.MergeInfo.BeforeMe = vehicle.State.MergeInfo.AfterMe;
                            vehicle.State.MergeInfo.AfterMe = null;
                            continue;
                        }
                        break;
                    }
                }
            }

            var avg = sum / (double)cnt;
            idmInputs.SpeedLimit = avg;
            var beMedian = ((vehicle.State.MergeInfo.AfterMe_DistToMergeLocation ?? (vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation + 10)) + (vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation ?? (vehicle.State.MergeInfo.AfterMe_DistToMergeLocation - 10))) / 2;
            if (beMedian != null)
            {
                if (vehicle.State.MergeInfo.AfterMe_DistToMergeLocation != null)
                {
                    if (vehicle.State.MergeInfo.AfterMe_DistToMergeLocation - dtm < vehicle.Length + vehicle.SpaceGap) //<------fixes a bug or two with sitting on top of the guy
                    {
                        idmInputs.OverrideAccel = vehicle.MaxLinearAccel * 6;
                        idmInputs.OverrideMaxLinearAccel = 100;
                        idmInputs.OverrideComfDeceleration = 100;
                    }
                }
                if (vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation != null)
                {
                    if (dtm - vehicle.State.MergeInfo.BeforeMe_DistToMergeLocation < vehicle.State.MergeInfo.BeforeMe.Length + vehicle.SpaceGap)
                    {
                        idmInputs.OverrideAccel = -vehicle.MaxLinearAccel * 6;
                        idmInputs.OverrideMaxLinearAccel = 100;
                        idmInputs.OverrideComfDeceleration = 100;
                    }
                }
                vehicle.State.MergeInfo.BeforeMe = vehicle.State.MergeInfo.BeforeMe;
                vehicle.State.MergeInfo.AfterMe = vehicle.State.MergeInfo.AfterMe;
            }
        }

        private double getAccelGivenGoalTimeAndDist(Vehicle vehicle, double time, double dist)
        {
            var v = vehicle.State.Speed;
            //dist = vt + 1/2 at^2
            //1/2at^2 = dist - vt
            //a * t^2 = 2(dist-vt)
            //a = (dist-vt) *2 / (t^2)
            return 2 * (dist - v * time) / (time * time);
        }

        private IEnumerable<Vehicle> concatLinkedLists(params LaneSeg[] lsArray)
        {
            foreach (var ls in lsArray)
            {
                foreach (var v in ls.Queue)
                {
                    yield return v;
                }
            }
        }

        private double getTimeToCoverDistance(Vehicle vehicle, double dist, double accel)
        {
            var v = vehicle.State.Speed;

            if (accel == 0) return dist / v;
            else return (-v + Math.Sqrt(v * v + 2 * accel * dist)) / accel;
        }

        private void setOrUnsetStoppedMode(Vehicle vehicle, double netDistance)
        {
            if (netDistance < vehicle.SpaceGap + 0.5f)
            {
                vehicle.State.Speed = 0;
                vehicle.State.StoppedMode = true;
                vehicle.State.Acceleration = 0;
                return;
            }
            if (netDistance > vehicle.SpaceGap + 1.5f && vehicle.State.StoppedMode)
            {
                vehicle.State.StoppedMode = false;
            }
        }

        private IdmInputs getIdmInputs(TrafficVehicleInfo predecessor1, Vehicle vehicle, Strategy strategy)
        {
            var ActualControllingLs = vehicle.State.ControllingLs;
            IdmInputs result = new IdmInputs();
            result.SpeedLimit = ActualControllingLs.RoadSeg.Attributes.SpeedLimit;

            var predecessor = predecessor1.Vehicle;

            #region evaluate strategies
            if (strategy == Strategy.StopNow)
            {
                result.PredecessorSpeed = 0;
                result.NetDistance = 0;
            }
            else if (strategy == Strategy.StopAtEndOfSeg)
            {
                result.PredecessorSpeed = 0;
                result.NetDistance = ActualControllingLs.CurveCompensatedLength - vehicle.State.DistOnControllingLs;
            }
            else if (strategy == Strategy.MaxAcceleration)
            {
                result.PredecessorSpeed = Double.MaxValue;
                result.NetDistance = Double.MaxValue;
            }
            else if (strategy == Strategy.StartMerge)
            {
                var blockage = (vehicle.State.MyNext.RoadSeg.ParentRouter as Intersection).FirstBlockage(vehicle);
                result.PredecessorSpeed = 0;
                double? myDeadlockDist = null;
                double? confDeadlockDist = null;
                if (blockage != null)
                {
                    myDeadlockDist = vehicle.State.MyNext.RoadSeg.GetLaneAndDist(blockage.Value)?.DistOnSeg;
                    confDeadlockDist = vehicle.State.MyNext.NextList.First().RoadSeg.GetLaneAndDist(blockage.Value)?.DistOnSeg;
                }
                if (myDeadlockDist > vehicle.State.MyNext.RoadSeg.Length) myDeadlockDist = null;
                if (confDeadlockDist > vehicle.State.MyNext.NextList.First().RoadSeg.Length) confDeadlockDist = null;
                if (myDeadlockDist == null && confDeadlockDist == null)
                {
                    result.PredecessorSpeed = 0;
                    result.NetDistance = 0;
                }
                else if (predecessor == null)
                {
                    result.NetDistance = Double.MaxValue;
                    result.PredecessorSpeed = Double.MaxValue;
                }
                else
                {
                    result.NetDistance = Vector2.Distance(vehicle.State.FrontCenter, predecessor.State.FrontCenter) - predecessor.Length;
                    result.PredecessorSpeed = predecessor.State.Speed;
                }

                if (vehicle.State.MergeInfo.Passed == false)
                {
                    reduceAccelForSmoothMerge(vehicle, result);
                }
            }
            else if (strategy == Strategy.ContinueMerge)
            {
                if (predecessor == null)
                {
                    result.NetDistance = Double.MaxValue;
                    result.PredecessorSpeed = Double.MaxValue;
                }
                else
                {
                    result.NetDistance = Vector2.Distance(vehicle.State.FrontCenter, predecessor.State.FrontCenter) - predecessor.Length;
                    result.PredecessorSpeed = predecessor.State.Speed;
                }
                if (vehicle.State.MergeInfo.Passed == false)
                {
                    reduceAccelForSmoothMerge(vehicle, result);
                }
            }
            else if (strategy == Strategy.FollowPredecessor)
            {
                result.PredecessorSpeed = predecessor.State.Speed;
                if (predecessor1.Wrt != null)
                {
                    result.NetDistance = VehicleState.DistanceForwardOnly(vehicle.State, predecessor1.Wrt).Value - predecessor.Length;
                }
                else
                {
                    result.NetDistance = VehicleState.DistanceForwardOnly(vehicle.State, predecessor.State).Value - predecessor.Length;
                }
            }
            #endregion

            return result;
        }

        private Strategy decideStrategy(TrafficVehicleInfo predecessor1, Vehicle vehicle)
        {
            var predecessor = predecessor1.Vehicle;
            if (vehicle.State.MergeInfo != null)
            {
                if (vehicle.State.MergeInfo.Passed)
                {
                    if (predecessor == null)
                    {
                        return Strategy.MaxAcceleration;
                    }
                    else
                    {
                        return Strategy.FollowPredecessor;
                    }
                }
                else
                {
                    return Strategy.ContinueMerge;
                }
            }
            var ControllingLs = vehicle.State.ControllingLs;
            bool isHeadOfQ = ControllingLs.Queue.First.Value == vehicle;

            bool hasNoNext = vehicle.State.MyNext == null || (vehicle.State.MyNext.RoadSeg.Phase == SignalPhase.Red && vehicle.State.ControllingLs.RoadSeg.ParentRouter is Road);
            bool blueAtNext = vehicle.State.MyNext != null && vehicle.State.MyNext.RoadSeg.Phase == SignalPhase.Blue && vehicle.State.ControllingLs.RoadSeg.ParentRouter is Road;
            bool yellowAtNext = vehicle.State.MyNext != null && vehicle.State.MyNext.RoadSeg.Phase == SignalPhase.Yellow && vehicle.State.ControllingLs.RoadSeg.ParentRouter is Road;

            if (isHeadOfQ && hasNoNext) return Strategy.StopAtEndOfSeg;

            if (isHeadOfQ && blueAtNext)
            {
                var nt = (vehicle.State.MyNext.RoadSeg.ParentRouter as Intersection);
                var blockage = nt.FirstBlockage(vehicle);
                var mergeInfo = blockage == null ? null : nt.IsMerge(vehicle);

                if (blockage == null)
                {
                    if (predecessor == null)
                    {
                        return Strategy.MaxAcceleration;
                    }
                    return Strategy.FollowPredecessor;
                }
                else if (mergeInfo != null)
                {
                    vehicle.State.MergeInfo = mergeInfo;
                    return Strategy.StartMerge;
                }
                return Strategy.StopAtEndOfSeg;
            }

            if (yellowAtNext)
            {
                if (ControllingLs.FirstToStop.Count == 0)
                {
                    var dist = ControllingLs.CurveCompensatedLength - vehicle.State.DistOnControllingLs;
                    if (vehicle.State.IsTooCloseToStop(dist))
                    {
                        if (predecessor == null)
                        {
                            return Strategy.MaxAcceleration;
                        }
                        return Strategy.FollowPredecessor;
                    }
                    else
                    {
                        ControllingLs.FirstToStop.Add(vehicle);
                        return Strategy.StopAtEndOfSeg;
                    }
                }

                if (ControllingLs.FirstToStop.Contains(vehicle))
                {
                    if (!isHeadOfQ) return Strategy.FollowPredecessor;
                    return Strategy.StopAtEndOfSeg;
                }

                if (predecessor == null)
                {
                    return Strategy.MaxAcceleration;
                }
                return Strategy.FollowPredecessor;
            }

            if (predecessor == null)
            {
                return Strategy.MaxAcceleration;
            }

            #region extra checks added after... hacky stuff
            if (predecessor.State.MergeInfo != null && predecessor.State.MergeInfo.Passed == true
                && vehicle.State.ControllingLs != predecessor.State.ControllingLs
                && vehicle.State.ControllingLs.NextList.First() != predecessor.State.ControllingLs)
            {
                return Strategy.FollowPredecessor;
            }
            #endregion

            if (vehicle.State.ControllingLs.RoadSeg == predecessor.State.ControllingLs.RoadSeg)
            {
                return Strategy.FollowPredecessor; //from another lane on the same road seg
            }
            if (predecessor.State.ControllingLs.RoadSeg.LaneSegments.Contains(vehicle.State.MyNext))
            {
                return Strategy.FollowPredecessor; //from another lane on the road seg that you are turning to
            }
            if (VehicleState.DistanceForwardOnly(vehicle, predecessor) != null) return Strategy.FollowPredecessor;
            return Strategy.StopNow;
        }

        class PlanPreferences
        {
            public Tuple<LaneSeg, float> Left;
            public Tuple<LaneSeg, float> Right;
            public Tuple<LaneSeg, float> Current;
        }

        private static PlanPreferences getPlanPrefs(Vehicle vehicle)
        {
            var road = vehicle.State.ControllingLs.RoadSeg;
            var Left = road.LaneSegments.FirstOrDefault(ls => ls.Index == vehicle.State.ControllingLs.Index - 1);
            var Right = road.LaneSegments.FirstOrDefault(ls => ls.Index == vehicle.State.ControllingLs.Index + 1);

            PlanPreferences result = new PlanPreferences();
            var rankings = vehicle.State.Plan?.Rankings;
            float leftPlanBias = 0;
            float rightPlanBias = 0;
            float currentPlanBias = 0;
            if (vehicle.State.Plan != null && rankings != null)
            {
                if (Left != null && rankings.ContainsKey(Left)) leftPlanBias += rankings[Left].Reachability;
                if (Right != null && rankings.ContainsKey(Right)) rightPlanBias += rankings[Right].Reachability;
                if (rankings.ContainsKey(vehicle.State.ControllingLs)) currentPlanBias += rankings[vehicle.State.ControllingLs].Reachability;
            }

            if (Left != null)
                result.Left = new Tuple<LaneSeg, float>(Left, leftPlanBias);
            if (Right != null)
                result.Right = new Tuple<LaneSeg, float>(Right, rightPlanBias);

            result.Current = new Tuple<LaneSeg, float>(vehicle.State.ControllingLs, currentPlanBias);
            return result;
        }

        private LaneChange evaluatePotentialLaneChanges(LaneSeg laneSeg, Vehicle vehicle, double accel, PlanPreferences prefs, LinkedListNode<Vehicle>[] startingPoints)
        {
            if (vehicle.State.Transfer != null || vehicle.State.LaneChange != null) return null; //in the middle of transfer or lane change already

            #region segment wraparound
            var distToBack = Math.Abs(vehicle.State.DistOnControllingLs);
            var distToFront = Math.Abs(vehicle.State.DistOnControllingLs - vehicle.State.ControllingLs.CurveCompensatedLength);

            var MinDistFromSegEnds = 2;
            if (!(laneSeg.RoadSeg.ParentRouter is Road)) return null; //not going into lane swap at intersections.
            if (distToFront < MinDistFromSegEnds || distToBack < MinDistFromSegEnds) return null;
            #endregion

            LaneChange resultLeft = null;
            LaneChange resultRight = null;

            if (prefs.Left != null)
            {
                resultLeft = TestLaneChange(vehicle, prefs.Left, accel, prefs.Current, startingPoints[prefs.Left.Item1.Index]);
            }
            if (prefs.Right != null)
            {
                resultRight = TestLaneChange(vehicle, prefs.Right, accel, prefs.Current, startingPoints[prefs.Right.Item1.Index]);
            }
            if (resultLeft != null || resultRight != null)
            {
                if (resultLeft != null && resultRight != null)
                {
                    resultLeft = null; //prefer right in ties.
                }
                if (resultLeft != null && resultRight == null)
                {
                    return resultLeft;
                }
                if (resultLeft == null && resultRight != null)
                {
                    return resultRight;
                }
            }

            return null;
        }

        public class IdmInputs
        {
            public double PredecessorSpeed;
            public double NetDistance;
            public float? OverrideAccel;
            public double SpeedLimit;
            public double? OverrideMaxLinearAccel;
            public double? OverrideComfDeceleration;
        }

        private enum Strategy
        {
            StopAtEndOfSeg,
            MaxAcceleration,
            StopNow,
            StartMerge,
            FollowPredecessor,
            ContinueMerge
        }
        #endregion

        #region lane change
        float da_threshold = 0.6f; // in meters / sec^2. This is where the lane changing really comes from...
        public double IdmAcceleration(Vehicle current, double speedLimit, double predecessorSpeed, double sa, IdmInputs idmInputs = null)
        {
            const double SegStart2fast = 50;
            if (sa < 0) return Double.MinValue;
            var v0 = (speedLimit) * current.MaxSpeedPctOfLimit; //desired velocity m/sec

            if (current.State.Speed > speedLimit && current.State.DistOnControllingLs < SegStart2fast)
            {
                var needToExceedBy = current.State.Speed - speedLimit;
                var extra = ((SegStart2fast-current.State.DistOnControllingLs) / SegStart2fast) * needToExceedBy;
                v0 += extra;
            }
            if (current.State.ControllingLs != null && current.State.ControllingLs.RadiusAbs < radiusLimit_CentripetalAccel)
            {
                v0 = Math.Min(v0, Math.Sqrt(current.State.ControllingLs.RadiusAbs * current.MaxCentripetalAccel));
            }
            if (current.State.MyNext!=null && current.State.MyNext.RadiusAbs<radiusLimit_CentripetalAccel)
            {
                var alpha = current.State.DistOnControllingLs / current.State.ControllingLs.CurveCompensatedLength;
                var answer = Math.Sqrt(current.State.MyNext.RadiusAbs * current.MaxCentripetalAccel);
                if (answer < v0)
                {
                    v0 = alpha * answer + (1 - alpha) * v0;
                }
            }
            #region core of the Intelligent Driver Model
            var v = current.State.Speed; //current velocity m/s
            var delta_v = current.State.Speed - predecessorSpeed;
            var s0 = v0;
            var s = current.SpaceGap;
            var T = current.TimeGap;
            var a = idmInputs?.OverrideMaxLinearAccel ?? current.MaxLinearAccel;
            var d = idmInputs?.OverrideComfDeceleration ?? current.ComfDeceleration;

            var interiorS = s + Math.Max(0, v * T + (v * delta_v) / (2 * Math.Sqrt((a * d))));
            var e = MyMath.Pow4(v / v0);
            var f = MyMath.Pow2(interiorS / sa);


            var result = a * (1 - e - f);

            if (Double.IsNaN(result)) return Double.MinValue;

            if (idmInputs?.OverrideAccel != null)
            {
                result = Math.Min(result, (double)idmInputs.OverrideAccel.Value);
            }
            return result;
            #endregion
        }

        public LaneChange TestLaneChange(Vehicle vehicle, Tuple<LaneSeg, float> otherLsAndPlanBias, double currentAccel, Tuple<LaneSeg, float> currentLsAndPLanBias, LinkedListNode<Vehicle> startingPoint = null)
        {
            if (startingPoint == null)
            {
                startingPoint = otherLsAndPlanBias.Item1.Queue.First;
            }
            var curr = currentLsAndPLanBias.Item1;
            if (curr.RoadSeg.Attributes != null && curr.Info.Direction != otherLsAndPlanBias.Item1.Info.Direction) return null;

            if (curr.FirstToStop != null && curr.FirstToStop.Contains(vehicle)) return null;

            if (otherLsAndPlanBias.Item1.FirstToStop != null && otherLsAndPlanBias.Item1.FirstToStop.Count(v =>
              v.State.DistOnControllingLs < otherLsAndPlanBias.Item1.CurveCompensatedLength - curr.CurveCompensatedLength + vehicle.State.DistOnControllingLs) != 0)
                return null;

            LinkedListNode<Vehicle> before = null, after = null;

            if (otherLsAndPlanBias.Item1.Queue.Count > 0)
            {
                vehicle.State.GetBeforeAndAfter(otherLsAndPlanBias.Item1, ref before, ref after, startingPoint);
                if (after != null && physicalSpaceDistance(vehicle, after.Value) < 1) return null;
                if (before != null && physicalSpaceDistance(before.Value, vehicle) < 1) return null;
            }
            IOnLsAtDist predecessor = before?.Value?.State ?? getActualOrSimulatedPredecessor(otherLsAndPlanBias.Item1);

            Vehicle followerOnOtherLs = null;
            if (after == null)
            {
                foreach (var prev in otherLsAndPlanBias.Item1.PrevList)
                {
                    if (prev.Queue.First != null)
                    {
                        if (followerOnOtherLs == null || prev.Queue.First.Value.State.DistOnControllingLs > followerOnOtherLs.State.DistOnControllingLs)
                            followerOnOtherLs = prev.Queue.First.Value;
                    }
                }
            }
            else
            {
                followerOnOtherLs = after.Value;
            }
            var speedLimit = otherLsAndPlanBias.Item1.RoadSeg.Attributes.SpeedLimit;
            var predIsSinglePt = predecessor.DistOnControllingLs == Double.MaxValue;
            var lengthPredecessor = predecessor is VehicleState ? (predecessor as VehicleState).Vehicle.Length : Vehicle.StaticLength;
            //#Do safety check
            var netDistPred = !predIsSinglePt ? VehicleState.DistanceForwardOnly(vehicle.State, predecessor)
                  - lengthPredecessor : Double.MaxValue;
            if (netDistPred == null) return null; //stop doing lane changes in intersections

            var predSpeed = (predecessor as VehicleState)?.Speed ?? 0;
            var n1 = IdmAcceleration(vehicle, speedLimit, predSpeed, netDistPred.Value);
            if (netDistPred < vehicle.SpaceGap + 1.7f && vehicle.State.StoppedMode == true) // fix wonky default values
            {
                return null;
            }

            var netDistFollower = VehicleState.DistanceForwardOnly(followerOnOtherLs, vehicle) - vehicle.Length;

            if (netDistFollower == null && followerOnOtherLs != null) return null;

            //strictly greater, because we can have people parked, which would give an acceleration of 0
            var result = (n1 + otherLsAndPlanBias.Item2 * 100 - (currentAccel + currentLsAndPLanBias.Item2 * 100)) > da_threshold && (followerOnOtherLs == null || IdmAcceleration(followerOnOtherLs, speedLimit, vehicle.State.Speed, netDistFollower.Value) > -followerOnOtherLs.ComfDeceleration);
            if (result)
            {
                LinkedListNode<Vehicle> wrtPivot = null;
                if (after != null) wrtPivot = after;
                else if (before != null) wrtPivot = before;
                return new LaneChange(vehicle, otherLsAndPlanBias.Item1, wrtPivot);
            }
            return null;
        }


        private IOnLsAtDist getActualOrSimulatedPredecessor(LaneSeg other)
        {
            if (other.NextList.FirstOrDefault() == null)
            {
                return new BasicOnLsAtDist(other, other.CurveCompensatedLength);
            }
            bool shouldSimulate = (other.NextList.All(n => n.Queue.Count == 0) &&
                other.NextList.All(n => n.RoadSeg.Phase == SignalPhase.Green));

            if (other.NextList.All(n => n.Queue.Count == 0))
            {
                return new BasicOnLsAtDist(other, shouldSimulate ? Double.MaxValue : other.CurveCompensatedLength);
            }
            Vehicle predecessor = null;
            foreach (var n in other.NextList)
            {
                if (n.Queue.Count > 0)
                {
                    if (predecessor == null || n.Queue.Last.Value.State.DistOnControllingLs < predecessor.State.DistOnControllingLs)
                    {
                        predecessor = n.Queue.Last.Value;
                    }
                }
            }
            if (predecessor == null)
            {
                return new BasicOnLsAtDist(other, Double.MaxValue);
            }
            return predecessor.State;
        }

        private double physicalSpaceDistance(Vehicle v1, Vehicle v2)
        {
            var v1Ls = v1.State.ControllingLs;
            var v2Ls = v2.State.ControllingLs;
            if (v1Ls.RoadSeg == v2Ls.RoadSeg)
            {
                var v1SegLength = v1Ls.CurveCompensatedLength;
                var v2SegLength = v2Ls.CurveCompensatedLength;
                var alpha2 = v1.State.DistOnControllingLs / v1SegLength;
                var beta2 = v2.State.DistOnControllingLs / v2SegLength;
                var v1MidDist = alpha2 * ((v1SegLength + v2SegLength) / 2);
                var v2MidDist = beta2 * ((v1SegLength + v2SegLength) / 2);
                return v1MidDist - v2MidDist;
            }
            else
            {
                var FrontToFront = Vector2.Distance(v1.State.FrontCenter, v2.State.FrontCenter);
                var FrontToBack = Vector2.Distance(v1.State.FrontCenter, v2.State.BackCenter);
                var BackToFront = Vector2.Distance(v1.State.BackCenter, v2.State.FrontCenter);
                var BackToBack = Vector2.Distance(v1.State.BackCenter, v2.State.BackCenter);
                var firstPair = MathHelper.Max(FrontToFront, FrontToBack);
                var secondPair = MathHelper.Max(BackToFront, BackToBack);
                var reallyBiggestDist = MathHelper.Max(firstPair, secondPair);
                return reallyBiggestDist;
            }
        }
        #endregion
    }
}
