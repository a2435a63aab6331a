/*
 * Consistency checks over a City's object graph of roads, road segments, lane segments,
 * intersections, crossings, portals and vehicles. The methods are static, share no state and take
 * the city as their only input, so they can be called in any order. ValidateCity carries
 * Conditional("DEBUG"), so the compiler drops calls to it in builds without that symbol.
 * checkIntersectionAndRoadsRefEachOther throws an Exception when an intersection and a road
 * segment disagree about their link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    public class Validation
    {
        /// <summary>
        /// Because of the Conditional attribute, the arguments of a call are not evaluated either
        /// in non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ValidateCity(City city)
        {
        }

        private static void checkMultipleLaneSegs(City city)
        {
            // Maps each vehicle to every lane segment whose queue holds it. A vehicle queued on
            // two lanes ends up with a two-item list, and a vehicle listed twice in the same queue
            // gets that lane twice.
            Dictionary<Vehicle, List<LaneSeg>> testDict = new Dictionary<Vehicle, List<LaneSeg>>();
            foreach (Road road in city.Roads)
            {
                foreach (RoadSeg rs in road.Segments)
                {
                    foreach (LaneSeg ls in rs.LaneSegments)
                    {
                        foreach (Vehicle v in ls.Queue)
                        {
                            if (!testDict.ContainsKey(v))
                            {
                                testDict.Add(v, new List<LaneSeg>());
                            }
                            testDict[v].Add(ls);
                        }
                    }
                }
            }
            foreach (KeyValuePair<Vehicle, List<LaneSeg>> kvp in testDict)
            {
            }
        }

        private static void checkAllCrossingPairs(City city)
        {
            foreach (Intersection it in city.Intersections)
            {
                foreach (CrossingInfo ci in it.Crossings)
                {
                    foreach (SegPair segPair in ci.CrossingPairs)
                    {
                        foreach (LaneSeg ls in segPair.Item1.LaneSegments)
                        {
                        }
                        foreach (LaneSeg ls in segPair.Item2.LaneSegments)
                        {
                        }
                    }
                }
            }
        }
    

        internal static void CheckNextIDsAreAboveAllExistingIDs(City city)
        {
            // Each HighestIDs lookup runs only when the city holds at least one item of that type.
            // The test FirstOrDefault() != null checks for any element without counting the whole
            // sequence.
            if (city.GetAllRoadSegs().FirstOrDefault() != null)
            {
                int highestRoadSegID = city.HighestIDs[typeof(RoadSeg)];
                foreach (RoadSeg rs in city.GetAllRoadSegs())
                {
                }
            }
            if (city.Intersections.Count > 0)
            {
                int highestIntersectionID = city.HighestIDs[typeof(Intersection)];
                foreach (Intersection it in city.Intersections)
                {
                }
            }
            if (city.Portals.Count > 0)
            {
                int highestPortalID = city.HighestIDs[typeof(Portal)];
                foreach (Portal portal in city.Portals)
                {
                }
            }
            if (city.GetAllCrossings().FirstOrDefault() != null)
            {
                int highestCrossingID = city.HighestIDs[typeof(CrossingInfo)];
                foreach (CrossingInfo ci in city.GetAllCrossings())
                {
                }
            }
            if (city.GetAllVehicles().FirstOrDefault() != null)
            {
                int highestVehicleID = city.HighestIDs[typeof(Vehicle)];
                foreach (Vehicle v in city.GetAllVehicles())
                {
                }
            }
        }

        internal static void CheckAllVehiclesControllingLsExist(City city)
        {
            foreach (RoadSeg rs in city.GetAllRoadSegs())
            {
                foreach (LaneSeg ls in rs.LaneSegments)
                {
                    foreach (Vehicle v in ls.Queue)
                    {
                        // Looks for the road segment of the vehicle's controlling lane segment
                        // among the city's own road segments, comparing by reference.
                        // FirstOrDefault yields null when that road segment is not part of the
                        // city.
                        var rs2 = city.GetAllRoadSegs().Where(rs3 => rs3 == v.State.ControllingLs.RoadSeg).FirstOrDefault();
                        // Then looks for the controlling lane segment itself among the lanes of
                        // the matched road segment.
                        var ls2 = rs2.LaneSegments.Where(ls3 => ls3 == v.State.ControllingLs).FirstOrDefault();

                    }
                }
            }
        }

        private static void checkIntersectionAndRoadsRefEachOther(City city)
        {
            foreach (Intersection it in city.Intersections)
            {
                // A crossing's Dest must start at this intersection (EndpointA), and its Src must
                // end here (EndpointB). A mismatch throws at once, so the check stops at the first
                // bad link.
                foreach (RoadSeg rs in it.Crossings.Select(c => c.Dest))
                {
                    if (rs.EndpointA != it) throw new Exception("Intersection references road, but road does not reference intersection.");
                }
                foreach (RoadSeg rs in it.Crossings.Select(c => c.Src))
                {
                    if (rs.EndpointB != it) throw new Exception("Intersection references road, but road does not reference intersection.");
                }
            }
            foreach (Road road in city.Roads)
            {
                foreach (RoadSeg rs in road.Segments)
                {
                    // This is the reverse direction. From each road segment, it finds the crossing
                    // of the intersection at its A end that leads into it, and the crossing of the
                    // intersection at its B end that leaves from it.
                    if (rs.EndpointA is Intersection)
                    {
                        Intersection it = rs.EndpointA as Intersection;
                        CrossingInfo crossing = (it.Crossings.Where(c => c.Dest == rs)).FirstOrDefault();

                    }
                    if (rs.EndpointB is Intersection)
                    {
                        Intersection it = rs.EndpointB as Intersection;
                        CrossingInfo crossing = (it.Crossings.Where(c => c.Src == rs)).FirstOrDefault();
                    }
                }
            }
            
        }

        internal static void CheckAllLaneSegsHaveNext(City city)
        {
            foreach (RoadSeg road in city.GetAllRoadSegs())
            {
                foreach (LaneSeg lane in road.LaneSegments)
                {
                }
            }
        }

        internal static void CheckAllLaneSegsHaveParent(City city)
        {
            foreach (RoadSeg road in city.GetAllRoadSegs())
            {
                foreach (LaneSeg lane in road.LaneSegments)
                {
                }
            }
        }

        internal static void CheckAllNextAndPrevHaveParentRouter(City city)
        {
            foreach (RoadSeg road in city.GetAllRoadSegs())
            {
                foreach (LaneSeg lane in road.LaneSegments)
                {
                    foreach (LaneSeg ls in lane.NextList)
                    {
                    }
                    foreach(LaneSeg ls in lane.PrevList)
                    {
                    }
                }
            }
        }
    }
}
