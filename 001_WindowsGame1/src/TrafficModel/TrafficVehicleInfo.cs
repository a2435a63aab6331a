/*
 * Pairs a vehicle with its location relative to a lane segment. The vehicle is given either
 * directly or as a linked-list node.
 */
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.TrafficModel
{
    public class TrafficVehicleInfo
    {
        public LinkedListNode<Vehicle> Node { get; }
        public VehicleState.VehicleLocationWrtLaneSeg Wrt { get; }
        private Vehicle v;
        public TrafficVehicleInfo(Vehicle v, VehicleState.VehicleLocationWrtLaneSeg wrt)
        {
            this.v = v;
            Wrt = wrt;
        }
        public TrafficVehicleInfo(LinkedListNode<Vehicle> node, VehicleState.VehicleLocationWrtLaneSeg wrt)
        {
            Node = node;
            Wrt = wrt;
        }
        /// <summary>
        /// When a node was given, the node's current Value is returned. Otherwise the vehicle
        /// passed to the first constructor is returned.
        /// </summary>
        public Vehicle Vehicle
        {
            get
            {
                if (Node == null) return v;
                return Node.Value;
            }
        }
    }
}
