/*
 * Pairs a lane segment with a distance along it, as a plain settable implementation of
 * IOnLsAtDist.
 */
namespace WindowsGame1.CityXaml_1_0_7
{
    public class BasicOnLsAtDist : IOnLsAtDist
    {
        public BasicOnLsAtDist(LaneSeg ls, double dist)
        {
            ControllingLs = ls;
            DistOnControllingLs = dist;
        }

        public LaneSeg ControllingLs { get; set; }
        public double DistOnControllingLs { get; set; }
    }
}
