/*
 * Records, for a vehicle, the portal where it enters the map and the portal where it leaves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class TravelPlan
    {
        public Vehicle Vehicle { get; set; }
        public Portal Entry { get; set; }
        public Portal Exit { get; set; }
    }
}
