using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// The default mode: clicking selects, nothing is changed, and dragging pans the world.
    /// </summary>
    public class InspectMode : GameMode
    {
        public InspectMode() : base(null) { }
        public InspectMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            selectHoveredObject(keys);
        }
    }
}
