/*
 * A router exposes the road segments that should be drawn.
 */
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_7
{
    public interface IVehicleRouter
    {
        IEnumerable<RoadSeg> SegmentsToDraw { get; }
    }
}
