/*
 * Builds a sample city whose single road holds seven separate arcs, one for each i from -3 to 3.
 * Each arc is a vertical chord from y = -100 to y = 100 at x = i*100, with its curvature point at
 * (i*200, 0).
 */
using Microsoft.Xna.Framework;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.TestData
{
    public class CurvatureSpectrum : Sample
    {
        public override string Name => "Curvature spectrum";

        protected override City getSampleHelper()
        {
            var c = new City();
            RoadAttributes attrs = new RoadAttributes();
            attrs.LaneWidth = 5;
            attrs.NumStraight = 3;
            attrs.NumLeft = 1;
            attrs.NumRight = 1;
            attrs.ShoulderWidthOuter = 0;
            attrs.ShoulderWidthInner = 0.1f;
            Road r = new Road(c);
            for(int i = -3; i <= 3; i++)
            {
                var ca = new CircularArc();
                ca.Coord1 = new Vector2(i*100, -100);
                ca.Coord2 = new Vector2(i*100, 100);
                // The point lies i*100 to the side of the chord. For i = 0 it sits on the chord's
                // midpoint, for i = 2 it is 200 to the right, and for i = -3 it is 300 to the
                // left.
                ca.CurvatureCtrlPt = new Vector2(i*200, 0);
                var r1 = new RoadSeg(c, ca, attrs);
                r.Segments.Add(r1);
            }
            c.Roads.Add(r);

            return c;
        }
    }
}
