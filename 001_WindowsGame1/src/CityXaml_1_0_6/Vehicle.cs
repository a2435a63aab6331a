/*
 * A vehicle with an optional ID, a maximum linear acceleration, a state object holding its
 * position and motion, and an editor selection flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class Vehicle
    {
        public float MaxLinearAccel { get; set; }
        public VehicleState State { get; set; }
        public int? ID { get; set; }

        /// <summary>
        /// UI Editor calls this.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
