/*
 * Test mode that remembers the cursor position from Hover and, on each draw, puts a small circle
 * there for every selected road segment. The circle is green when that segment's IsValidPoint
 * accepts the point and red otherwise. A click hands selection to selectHoveredObject.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace WindowsGame1.Modes
{
    public class RoadSegIsValidPointTestMode : GameMode
    {
        #region constructors
        Vector2 hoverLocation;
        public RoadSegIsValidPointTestMode() : base(null) { }
        public RoadSegIsValidPointTestMode(City c) : base(c) { }
        #endregion

        public override void Hover(Vector2 location, Keys[] keys)
        {
            hoverLocation = location;
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            selectHoveredObject(keys);
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            foreach (Road r in City.Roads)
                foreach (RoadSeg rs in r.Segments)
                {
                    if (rs.IsSelected)
                    {
                        // Only the last hover position is tested, so the colour lags until the
                        // mouse moves. With several segments selected, circles stack on one spot
                        // and the last drawn shows.
                        Color color = rs.IsValidPoint(hoverLocation) ? Color.Green : Color.Red;
                        vertices.Add(ShapeHelper.Circle(hoverLocation, 5f, color, 2f, 1f));
                    }
                }
        }
    }
}
