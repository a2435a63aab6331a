using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// Debug view: over a road segment, marks the lane point under the mouse in blue and the
    /// segment's basic (reference curve) location at the matching distance in red.
    /// </summary>
    public class GetBasicLocationTestMode : GameMode
    {
        Vector2? laneLocation;
        Vector2? basicLocation;

        public GetBasicLocationTestMode() : base(null) { }
        public GetBasicLocationTestMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            laneLocation = null;
            basicLocation = null;

            var seg = City.ClosestHoveredObject as RoadSeg;
            var lad = seg?.GetLaneAndDist(location);
            if (lad == null)
                return;

            laneLocation = lad.LaneSegment.GetLocation(lad.DistOnSeg);
            basicLocation = seg.BasicLocation(lad.BasicDist);
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            if (laneLocation != null)
                vertices.Add(ShapeHelper.Circle(laneLocation.Value, 1f, Color.Blue, 0.5f, 1f));
            if (basicLocation != null)
                vertices.Add(ShapeHelper.Circle(basicLocation.Value, 1f, Color.Red, 0.5f, 1f));
        }
    }
}
