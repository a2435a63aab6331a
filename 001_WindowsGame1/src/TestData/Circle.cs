/*
 * Builds a sample city with one road of four segments joined end to end around the origin. Each
 * segment runs between two axis points 300 from the origin, with its third point at the corner of
 * the 600 by 600 square between them. It then queues 40 vehicles in every lane of the first
 * segment.
 */
using Microsoft.Xna.Framework;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.TestData
{
    public class Circle : Sample
    {
        public override string Name => "Circle";

        protected override City getSampleHelper()
        {
            var c = new City();
            RoadAttributes attrs = new RoadAttributes();
            attrs.LaneWidth = 5;
            attrs.NumStraight = 3;
            attrs.ShoulderWidthOuter = 0;
            attrs.ShoulderWidthInner = 0.1f;
            Road r = new Road(c);
            c.Roads.Add(r);
            RoadSeg seg1 = new RoadSeg(c, new Vector2(300, 0), new Vector2(0, 300),
                new Vector2(300, 300), attrs);
            r.Segments.Add(seg1);
            r.Segments.Add(new RoadSeg(c, new Vector2(0, 300), new Vector2(-300, 0),
                new Vector2(-300, 300), attrs));
            r.Segments.Add(new RoadSeg(c, new Vector2(-300, 0), new Vector2(0, -300),
                new Vector2(-300, -300), attrs));
            RoadSeg seg4 = new RoadSeg(c, new Vector2(0, -300), new Vector2(300, 0),
                new Vector2(300, -300), attrs);
            r.Segments.Add(seg4);

            foreach (var ls in seg1.LaneSegments)
            {
                for (int i = 0; i < 40; ++i)
                {
                    var v = new Vehicle(c);
                    // Each step is one vehicle length plus its gap plus 0.2, so vehicle i starts
                    // at i steps and the 40th sits 39 steps along the lane.
                    v.State.DistOnControllingLs = i * (v.Length + v.SpaceGap + 0.2f);
                    ls.Queue.AddAtSpecificDistance(v);
                }
            }

            return c;
        }
    }
}
