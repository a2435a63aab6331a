using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_6.TrafficControllers;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// A junction: its crossings and the controller that gives them right of way. It is the
    /// parent router of the crossings' segments.
    /// </summary>
    public class Intersection : VehicleRouter, IRoadEndpoint
    {
        public Intersection()
            : base()
        {
            Crossings = new List<CrossingInfo>();
        }

        /// <summary>
        /// Nullable, so an ID can be absent.
        /// </summary>
        public int? ID { get; set; }

        public bool IsSelected { get; set; }

        public IList<CrossingInfo> Crossings { get; set; }

        public TrafficController Controller { get; set; }
    }
}
