using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// Debug view: for each lane of each selected road segment, marks the point of that lane
    /// closest to the mouse and joins it to the mouse.
    /// </summary>
    public class ClosestPtOnSpecLsTestMode : GameMode
    {
        Vector2 hoverLocation;

        public ClosestPtOnSpecLsTestMode() : base(null) { }
        public ClosestPtOnSpecLsTestMode(City c) : base(c) { }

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
            foreach (RoadSeg rs in City.GetAllDrawableRoadSegs().Where(rs => rs.IsSelected))
            {
                foreach (LaneSeg ls in rs.LaneSegments)
                {
                    // Null when the segment cannot place the projected point in a lane.
                    var wrt = ls.LocationWrtSpecifiedLs(hoverLocation);
                    if (wrt == null)
                        continue;

                    vertices.Add(ShapeHelper.Crosshair(wrt.ClosestLocationOnSpecifiedSeg, 3f, 0.5f, Color.Orange, 0.3f, 1f));
                    if (wrt.ClosestLocationOnSpecifiedSeg != hoverLocation)
                        vertices.Add(ShapeHelper.LineCentered(wrt.ClosestLocationOnSpecifiedSeg, hoverLocation, Color.Orange, 0.2f, 1f));
                }
            }
        }
    }
}
