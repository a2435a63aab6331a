/*
 * A list of lane segments that also records the road segment owning them.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class LaneSegListInRoadSeg : List<LaneSeg>
    {
        public RoadSeg MyRoadSeg { get; set; }
    }
}
