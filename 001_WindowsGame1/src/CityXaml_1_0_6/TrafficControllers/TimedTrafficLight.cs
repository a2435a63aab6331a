/*
 * A timed light controller with an empty stage list and a TimeGreen span, which defaults to zero.
 */
using System;
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6.TrafficControllers
{
    public class TimedTrafficLight : TrafficController
    {
        public TimedTrafficLight()
            : base()
        {
            this.Stages = new List<Stage>();
        }

        public TimeSpan TimeGreen { get; set; }
    }
}
