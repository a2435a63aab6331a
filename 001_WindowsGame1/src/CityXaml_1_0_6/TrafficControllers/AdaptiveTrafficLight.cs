/*
 * An adaptive light controller whose constructor starts it with an empty stage list.
 */
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6.TrafficControllers
{
    public class AdaptiveTrafficLight : TrafficController
    {
        public AdaptiveTrafficLight()
            : base()
        {
            this.Stages = new List<Stage>();
        }
    }
}
