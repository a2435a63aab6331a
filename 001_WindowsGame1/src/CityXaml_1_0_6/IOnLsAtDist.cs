/*
 * Places an object at a distance along its controlling lane segment.
 */
namespace WindowsGame1.CityXaml_1_0_6
{
    public interface IOnLsAtDist
    {
        LaneSeg ControllingLs { get; set; }
        double DistOnControllingLs { get; set; }
    }
}
