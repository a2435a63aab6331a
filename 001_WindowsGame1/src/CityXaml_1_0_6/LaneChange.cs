namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// A vehicle's in-progress move between lanes, kept as plain settable properties so a saved
    /// lane change can be read back.
    /// </summary>
    public class LaneChange : IAfterUpdateTrafficAction
    {
        public Vehicle Vehicle { get; set; }
        /// <summary>
        /// The lane segment this vehicle is coming from.
        /// </summary>
        public LaneSeg From { get; set; }
        /// <summary>
        /// The lane segment this vehicle is going to end up in.
        /// </summary>
        public LaneSeg To { get; set; }
        /// <summary>
        /// Distance on 'To' that 'Vehicle' has entered.
        /// </summary>
        public float EnterDist { get; set; }
        /// <summary>
        /// No range is enforced here; any int is accepted.
        /// </summary>
        public int Direction { get; set; }
        /// <summary>
        /// 0 = Not yet over starting lane.
        /// 1 = Over both lanes.
        /// 2 = Vehicle has entered the destination lane.
        /// 3 = The starting lane is free.
        /// </summary>
        public double CompletionRatio { get; set; }
    }
}
