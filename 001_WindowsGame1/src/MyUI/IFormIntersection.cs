/*
 * A form for choosing an intersection's controller type, stage count and green time in seconds.
 */
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.MyUI
{
    public interface IFormIntersection : IMyForm
    {
        TrafficController ControllerType { get; set; }

        int? StageCount { get; set; }

        int? TimeGreenSec { get; set; }
    }
}
