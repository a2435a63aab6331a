/*
 * A lane segment ties together its road segment, lane info, vehicle queue and a list of vehicles.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class LaneSeg
    {
        public RoadSeg RoadSeg { get; set; }

        public LaneInfo Info { get; set; }

        public VehicleQueue Queue { get; set; }

        public List<Vehicle> FirstToStop { get; set; }

        #region constructors

        public LaneSeg()
            : base()
        {
            // Only FirstToStop is created here; Queue and RoadSeg stay null until they are set.
            FirstToStop = new List<Vehicle>();
        }

        #endregion
    }
}
