using System;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// A vehicle crossing from the end of one lane segment onto the next. It is made during the
    /// traffic update, after the vehicle's distance has already been advanced past the end of
    /// From, and processed once every segment is done.
    /// </summary>
    public class SegTransfer : IAfterUpdateTrafficAction
    {
        public SegTransfer()
        {
        }

        public SegTransfer(Vehicle v, LaneSeg to)
        {
            Vehicle = v;
            From = v.State.ControllingLs;
            To = to;
        }

        public Vehicle Vehicle { get; set; }
        /// <summary>
        /// The most recent invalidated lane segment.
        /// </summary>
        public LaneSeg From { get; set; }
        /// <summary>
        /// The lane segment the vehicle wants to transition to.
        /// </summary>
        public LaneSeg To { get; set; }
        /// <summary>
        /// Entry distance on To, like the matching LaneChange field.
        /// </summary>
        public float EnterDist { get; set; }

        public void Process()
        {
            var state = Vehicle.State;
            // What was driven past the end of From carries over onto To.
            double overshoot = state.DistOnControllingLs - From.CurveCompensatedLength;

            From.Queue.Remove(Vehicle);
            From.FirstToStop.Remove(Vehicle);
            // A lane change blends between lanes of From's segment, which no longer apply.
            state.LaneChange = null;

            state.DistOnControllingLs = Math.Max(0, overshoot) + EnterDist;
            // This makes To the controlling lane and picks the next one.
            To.Queue.AddAtSpecificDistance(Vehicle, To.Queue.Last);

            // A merge ends once the vehicle reaches the lane it merged into, or leaves the
            // intersection onto a road.
            if (state.MergeInfo != null && (state.MergeInfo.DestLs == To || To.RoadSeg.ParentRouter is Road))
            {
                state.MergeInfo = null;
            }

            state.Transfer = null;
        }
    }
}
