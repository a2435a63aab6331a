/*
 * Removes the queued vehicles from a city by emptying the queue of each lane segment on each road
 * segment, while leaving the road and lane segments themselves in place.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;
using System.Xml.Serialization;
using WindowsGame1;
using System.Diagnostics;
using WindowsGame1.Modes;
using System.Xaml;

namespace WindowsGame1
{
    public class DeleteAllVehiclesCmd : UserCmdWithCityProcessor
    {

        public DeleteAllVehiclesCmd()
        { }

        public override void Process(City city)
        {
            foreach (RoadSeg rs in city.GetAllRoadSegs())
            {
                foreach (LaneSeg ls in rs.LaneSegments)
                {
                    ls.Queue.Clear();
                }
            }
        }
    }
}
