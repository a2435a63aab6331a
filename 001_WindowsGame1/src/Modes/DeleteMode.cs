/*
 * Editing mode that deletes whatever the pointer is over when the user clicks. SingleClick tries
 * the hovered object as a vehicle, portal, crossing, intersection and road segment in that order,
 * and stops at the first helper that returns true. Each helper tests the type of
 * City.ClosestHoveredObject and passes the object to the matching takeAction_ method. The
 * exception is vehicles, which are removed directly here. Hovering does nothing in this mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    public class DeleteMode : GameMode
    {
        public DeleteMode() : base(null) { }
        public DeleteMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            if (deleteClosestHoveredVehicle())
                return;
            if (deleteClosestHoveredPortal())
                return;
            if (deleteClosestHoveredCrossing())
                return;
            if (deleteClosestHoveredIntersection())
                return;
            deleteClosestHoveredRoadSeg();
        }

        private bool deleteClosestHoveredPortal()
        {
            Portal p = null;

            if (City.ClosestHoveredObject is Portal)
                p = City.ClosestHoveredObject as Portal;
            else
                return false;
            takeAction_DeletePortal(p);
            return true;
        }

        private bool deleteClosestHoveredCrossing()
        {
            var crossing = City.ClosestHoveredObject as CrossingInfo;
            if (crossing == null)
                return false;
            takeAction_DeleteCrossing(crossing);
            return true;
        }
        private bool deleteClosestHoveredIntersection()
        {
            var intsx = City.ClosestHoveredObject as Intersection;
            if (intsx == null)
                return false;
            takeAction_DeleteIntersection(intsx);
            return true;
        }
        /// <summary>
        /// Only a segment whose ParentRouter is a Road is deleted, and any other hovered segment
        /// returns false. The single pair is wrapped in a list because takeAction_DeleteRoadSegs
        /// takes road and segment pairs.
        /// </summary>
        private bool deleteClosestHoveredRoadSeg()
        {
            List<Tuple<Road, RoadSeg>> roads_segs = new List<Tuple<Road, RoadSeg>>();
            if (City.ClosestHoveredObject is RoadSeg)
            {
                RoadSeg seg = City.ClosestHoveredObject as RoadSeg;
                Road rd = seg.ParentRouter as Road;
                if (rd != null)
                    roads_segs.Add(new Tuple<Road, RoadSeg>(rd, seg));
            }
            if (roads_segs.Count == 0)
                return false;
            takeAction_DeleteRoadSegs(roads_segs);
            return roads_segs.Count > 0;
        }
        private bool deleteClosestHoveredVehicle()
        {
            bool deletedVeh = false;
            if (City.ClosestHoveredObject is Vehicle)
            {
                // Remove vehicle from the respective queue.
                Vehicle veh = City.ClosestHoveredObject as Vehicle;
                // Takes the vehicle out of the queue of the lane segment that currently controls
                // it, which needs State.ControllingLs to be set.
                veh.State.ControllingLs.Queue.Remove(veh);
                deletedVeh = true;
            }
            if (deletedVeh)
            {
                // Remove the deleted vehicle as any successor's predecessor, 
                // because otherwise there will be a null reference
                foreach (Road rd in City.Roads)
                    foreach (RoadSeg seg in rd.Segments)
                        foreach (LaneSeg ls in seg.LaneSegments)
                            foreach (Vehicle veh in ls.Queue)
                                if (object.ReferenceEquals(veh.State.DebugPredecessor, City.ClosestHoveredObject))
                                    veh.State.DebugPredecessor = null;
            }
            return deletedVeh;
        }
    }
}
