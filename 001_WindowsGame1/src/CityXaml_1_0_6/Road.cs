/*
 * A router made of a set of road segments held in a RoadSegCollection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class Road : VehicleRouter
    {
        private RoadSegCollection _segments;
        public RoadSegCollection Segments
        {
            get
            {
                return _segments;
            }
            set
            {
                _segments = value;
            }
        }

        /// <summary>
        /// A new road starts with an empty segment set, so Segments is not null until it is
        /// replaced through the setter.
        /// </summary>
        public Road()
            : base()
        {
            _segments = new RoadSegCollection();
        }
    }
}
