/*
 * A set of road segments that can serve as a road endpoint.
 */
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    class SegFan : HashSet<RoadSeg>, IRoadEndpoint
    {
    }
}
