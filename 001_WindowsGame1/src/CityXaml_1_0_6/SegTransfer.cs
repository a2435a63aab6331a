namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// A vehicle crossing from one lane segment to the next.
    /// </summary>
    public class SegTransfer : IAfterUpdateTrafficAction
    {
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
    }
}
