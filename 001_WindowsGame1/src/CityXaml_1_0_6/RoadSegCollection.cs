using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// A HashSet, so adding the same segment twice has no effect and order is not kept.
    /// </summary>
    public class RoadSegCollection : HashSet<RoadSeg>
    {}
}
