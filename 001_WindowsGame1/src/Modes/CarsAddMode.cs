using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// A click on a road adds a car on the lane under the cursor; holding C adds cars on every
    /// frame there is room, so cars keep coming while the simulation moves them on.
    /// </summary>
    public class CarsAddMode : GameMode
    {
        public CarsAddMode() : base(null) { }
        public CarsAddMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            if (keys.Contains(Keys.C))
                addCar(location);
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            addCar(location);
        }

        /// <summary>
        /// The car is centred on the cursor; no car is added where it would overlap one already on
        /// that lane, counting its length and gap.
        /// </summary>
        private void addCar(Vector2 location)
        {
            var lad = (City.ClosestHoveredObject as RoadSeg)?.GetLaneAndDist(location);
            if (lad == null)
                return;

            var ls = lad.LaneSegment;
            // AddCarCenteredAt puts the front half a car length ahead of the given distance.
            if (ls.Queue.Any(v => Math.Abs(v.State.DistOnControllingLs - (lad.DistOnSeg + v.Length / 2)) < v.Length + v.SpaceGap))
                return;

            ls.AddCarCenteredAt(lad.DistOnSeg);
        }
    }
}
