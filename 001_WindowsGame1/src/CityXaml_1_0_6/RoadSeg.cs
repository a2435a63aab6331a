using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Xna.Framework;
using WindowsGame1.CityXaml_1_0_6.TrafficControllers;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// One piece of road holding its lane segments and its link to the router and crossing that own
    /// it.
    /// </summary>
    public class RoadSeg
    {
        public City City { get; set; }
        public EditingGeometry EditingGeom { get; set; }

        /// <summary>
        /// Lane and shoulder definitions. Used to create a new LaneSegListInRoadSeg.
        /// </summary>
        public RoadAttributes Attributes { get; set; }

        public LaneSegListInRoadSeg LaneSegments { get; set; }

        public VehicleRouter ParentRouter { get; set; }

        /// <summary>
        /// Nullable, so a segment can exist without an ID.
        /// </summary>
        public int? ID { get; set; }

        /// <summary>
        /// Signal colour for this segment.
        /// </summary>
        public SignalPhase Phase { get; set; }

        /// <summary>
        /// UI Editor calls this.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Main road or cross road at intersection.
        /// </summary>
        public bool IsMain { get; set; }

        public CrossingInfo Crossing { get; set; }

        public MapPartition Partition { get; set; }
    }
}
