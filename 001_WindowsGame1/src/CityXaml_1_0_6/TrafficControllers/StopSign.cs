/*
 * A stop-sign controller; its constructor only starts an empty stage list.
 */
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6.TrafficControllers
{
    public class StopSign : TrafficController
    {
        public StopSign()
            : base()
        {
            this.Stages = new List<Stage>();
        }
    }
}
