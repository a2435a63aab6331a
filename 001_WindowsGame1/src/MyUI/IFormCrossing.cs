/*
 * A form for editing one crossing, which reports new source and destination lane filters and a new
 * mapping method through callbacks.
 */
using System;

namespace WindowsGame1.MyUI
{
    public interface IFormCrossing : IMyForm
    {
        WindowsGame1.CityXaml_1_0_7.CrossingInfo Crossing { get; set; }
        Action<CityXaml_1_0_7.LaneFilter> SrcFilterChanged { get; set; }
        Action<CityXaml_1_0_7.LaneFilter> DestFilterChanged { get; set; }
        Action<CityXaml_1_0_7.LaneMappingMethod> MappingMethodChanged { get; set; }
    }
}
