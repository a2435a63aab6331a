using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// One movement through an intersection: from the Src segment's filtered lanes to the Dest
    /// segment's, driven along the segment pairs in CrossingPairs. Stages use it as a dictionary
    /// key, so it keeps reference equality.
    /// </summary>
    public class CrossingInfo
    {
        public CrossingInfo()
        {
            CrossingPairs = new List<SegPair>();
        }

        public City City { get; set; }

        /// <summary>
        /// Nullable, so an ID can be absent.
        /// </summary>
        public int? ID { get; set; }

        public bool IsSelected { get; set; }

        public RoadSeg Src { get; set; }
        public LaneFilter SrcFilter { get; set; }

        public IList<SegPair> CrossingPairs { get; set; }

        public RoadSeg Dest { get; set; }
        public LaneFilter DestFilter { get; set; }

        public LaneMappingMethod MappingMethod { get; set; }
    }
}
