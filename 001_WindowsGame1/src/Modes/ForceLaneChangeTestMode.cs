using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// Debug mode: click a vehicle to select it, then click another lane of the same road segment
    /// to make the vehicle change into that lane at once.
    /// </summary>
    public class ForceLaneChangeTestMode : GameMode
    {
        public ForceLaneChangeTestMode() : base(null) { }
        public ForceLaneChangeTestMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            if (City.ClosestHoveredObject is Vehicle)
            {
                foreach (Vehicle v in City.GetAllVehicles())
                    v.IsSelected = v == City.ClosestHoveredObject;
                return;
            }

            Vehicle selected = City.SelectedVehicle;
            var seg = City.ClosestHoveredObject as RoadSeg;
            if (selected == null || seg == null || selected.State.ControllingLs.RoadSeg != seg)
                return;

            var lad = seg.GetLaneAndDist(location);
            if (lad == null || lad.LaneSegment == selected.State.ControllingLs)
                return;

            new LaneChange(selected, lad.LaneSegment, null).Process();
        }
    }
}
