using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// The two arcs of one turn through an intersection: Item1 leaves the source road and Item2
    /// reaches the destination road.
    /// </summary>
    public class SegPair
    {
        public SegPair()
        {
        }

        public SegPair(RoadSeg item1, RoadSeg item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public RoadSeg Item1 { get; set; }
        public RoadSeg Item2 { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<RoadSeg> Segments
        {
            get
            {
                yield return Item1;
                yield return Item2;
            }
        }
    }
}
