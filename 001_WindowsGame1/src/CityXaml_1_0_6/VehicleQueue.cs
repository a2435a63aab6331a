using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// Vehicles in a lane held in order in a linked list.
    /// </summary>
    public class VehicleQueue : LinkedList<Vehicle>
    {
        public LaneSeg ParentLaneSeg { get; set; }

        /// <summary>
        /// Mono's System.Xaml fills a collection that is not an IList only through a public
        /// Add(object); vehicles come in saved order.
        /// </summary>
        public void Add(object item)
        {
            AddLast((Vehicle)item);
        }
    }
}
