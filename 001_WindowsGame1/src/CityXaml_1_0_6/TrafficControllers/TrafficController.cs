/*
 * Signal terms for intersections: light states, priorities and phases. Stage maps each crossing to
 * its priority, and the base controller holds an intersection and its list of stages.
 */
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6.TrafficControllers
{
    public enum LightState
    {
        Active,
        Change,
        Clear
    }

    public enum Priority
    {
        RightOfWay,
        Yield,
        Blocked
    }

    public class Stage : Dictionary<CrossingInfo, Priority>
    {
    }

    public enum SignalPhase
    {
        Red,
        Yellow,
        Green,
        Blue,
    }

    public abstract class TrafficController
    {
        public Intersection Intersection { get; set; }
        public List<Stage> Stages { get; set; }
    }
}
