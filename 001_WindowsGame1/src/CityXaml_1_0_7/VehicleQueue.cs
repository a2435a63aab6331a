using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// The vehicles on one lane segment, ordered by distance along it: First is the front-most
    /// vehicle and Last the rear-most, so Next walks toward the rear. A vehicle added here is
    /// controlled by this lane from then on.
    /// </summary>
    public class VehicleQueue : LinkedList<Vehicle>
    {
        public VehicleQueue()
        {
        }

        public VehicleQueue(LaneSeg parent)
        {
            ParentLaneSeg = parent;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LaneSeg ParentLaneSeg { get; set; }

        /// <summary>
        /// Adds at the rear; the caller must make sure the vehicle is behind every other one.
        /// </summary>
        new public LinkedListNode<Vehicle> AddLast(Vehicle v)
        {
            // Setting the lane also picks the vehicle's next lane segment.
            v.State.ControllingLs = ParentLaneSeg;
            return base.AddLast(v);
        }

        /// <summary>
        /// Inserts so the order by distance stays descending. The walk starts at hint when it is
        /// still a node of this queue, otherwise at First. Among equal distances the new vehicle
        /// goes last.
        /// </summary>
        public LinkedListNode<Vehicle> AddAtSpecificDistance(Vehicle v, LinkedListNode<Vehicle> hint = null)
        {
            v.State.ControllingLs = ParentLaneSeg;
            double dist = v.State.DistOnControllingLs;

            var node = hint != null && hint.List == this ? hint : First;
            // step toward the front while the node is behind the new vehicle
            while (node != null && node.Value.State.DistOnControllingLs < dist)
            {
                node = node.Previous;
            }
            if (node == null)
            {
                return base.AddFirst(v);
            }
            // then toward the rear while the next one is still ahead of (or level with) it
            while (node.Next != null && node.Next.Value.State.DistOnControllingLs >= dist)
            {
                node = node.Next;
            }
            return base.AddAfter(node, v);
        }

        /// <summary>
        /// Mono's System.Xaml fills a non-IList collection only through a public Add(object).
        /// Loaded vehicles keep their saved lane, and they come in saved order.
        /// </summary>
        public void Add(object item)
        {
            base.AddLast((Vehicle)item);
        }
    }
}
