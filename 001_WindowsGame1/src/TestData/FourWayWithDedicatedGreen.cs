/*
 * Builds a sample city with one four-way intersection at the origin, run by an adaptive light, fed
 * by four approach roads along the axes and emptied by four exit roads. Each approach runs in one
 * straight lane from 300 to 100 units out, then widens to straight, left and right lanes for its
 * last stretch, which ends 25 units from the center. Exits start 25 units out on the opposite
 * side. Endpoints tie each approach's last segment and each exit's first segment to the
 * intersection. For each approach, the final loop builds three crossings and puts all three into
 * their own stage, so the controller gets four stages, one per approach.
 */
using Microsoft.Xna.Framework;
using System.Linq;
using CityData = WindowsGame1.CityXaml_1_0_7.City;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.TestData
{
    public class FourWayWithDedicatedGreen : Sample
    {
        public override string Name
        {
            get { return "4-way intersection with dedicated green"; }
        }

        protected override CityData getSampleHelper()
        {
            CityData c = new CityData();

            RoadAttributes att = new RoadAttributes();
            att.LaneWidth = 5.0f;
            att.NumStraight = 1;
            att.ShoulderWidthOuter = 0.0f;
            att.ShoulderWidthInner = 0.1f;

            // A copy of the base attributes for the last stretch of each approach; adding one left
            // and one right lane here leaves att, used by every other segment, with only its
            // single straight lane.
            RoadAttributes altAttL = att.Clone();
            altAttL.NumLeft = 1;
            altAttL.NumRight = 1;

            // The only intersection in the city; its controller's stages are filled in at the end
            // of the final loop below.
            Intersection inter = new Intersection(c);
            inter.Controller = new AdaptiveTrafficLight();
            c.Intersections.Add(inter);

            // Index i means the same axis in both arrays: approach i ends on one side of the
            // origin and exit i starts on the opposite side, continuing in the same direction.
            Road[] roadToInter = new Road[4];
            Road[] roadFromInter = new Road[4];

            for (int i = 0; i < roadToInter.Length; i++)
            {
                roadToInter[i] = new Road(c);
                c.Roads.Add(roadToInter[i]);
            }
            for (int i = 0; i < roadFromInter.Length; i++)
            {
                roadFromInter[i] = new Road(c);
                c.Roads.Add(roadFromInter[i]);
            }

            // Segments for incoming roads.

            RoadSeg[] segIn = new RoadSeg[4];
            RoadSeg[] segInter = new RoadSeg[4];

            segIn[0] = RoadSeg.CreateStraight(c, new Vector2(300.0f, 0.0f), new Vector2(200.0f, 0.0f), att);
            roadToInter[0].Segments.Add(segIn[0]);
            roadToInter[0].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(200.0f, 0.0f), new Vector2(100.0f, 0.0f), att));
            // Stops at 25 rather than 0, leaving the space around the origin to the intersection;
            // the exits likewise start at plus or minus 25 units.
            segInter[0] = RoadSeg.CreateStraight(c, new Vector2(100.0f, 0.0f), new Vector2(25.0f, 0.0f), altAttL);
            roadToInter[0].Segments.Add(segInter[0]);

            segIn[1] = RoadSeg.CreateStraight(c, new Vector2(0.0f, 300.0f), new Vector2(0.0f, 200.0f), att);
            roadToInter[1].Segments.Add(segIn[1]);
            roadToInter[1].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(0.0f, 200.0f), new Vector2(0.0f, 100.0f), att));
            segInter[1] = RoadSeg.CreateStraight(c, new Vector2(0.0f, 100.0f), new Vector2(0.0f, 25.0f), altAttL);
            roadToInter[1].Segments.Add(segInter[1]);

            segIn[2] = RoadSeg.CreateStraight(c, new Vector2(-300.0f, 0.0f), new Vector2(-200.0f, 0.0f), att);
            roadToInter[2].Segments.Add(segIn[2]);
            roadToInter[2].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(-200.0f, 0.0f), new Vector2(-100.0f, 0.0f), att));
            segInter[2] = RoadSeg.CreateStraight(c, new Vector2(-100.0f, 0.0f), new Vector2(-25.0f, 0.0f), altAttL);
            roadToInter[2].Segments.Add(segInter[2]);

            segIn[3] = RoadSeg.CreateStraight(c, new Vector2(0.0f, -300.0f), new Vector2(0.0f, -200.0f), att);
            roadToInter[3].Segments.Add(segIn[3]);
            roadToInter[3].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(0.0f, -200.0f), new Vector2(0.0f, -100.0f), att));
            segInter[3] = RoadSeg.CreateStraight(c, new Vector2(0.0f, -100.0f), new Vector2(0.0f, -25.0f), altAttL);
            roadToInter[3].Segments.Add(segInter[3]);

            // Segments for outgoing roads.

            roadFromInter[0].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(-25.0f, 0.0f), new Vector2(-300.0f, 0.0f), att));
            roadFromInter[1].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(0.0f, -25.0f), new Vector2(0.0f, -300.0f), att));
            roadFromInter[2].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(25.0f, 0.0f), new Vector2(300.0f, 0.0f), att));
            roadFromInter[3].Segments.Add(RoadSeg.CreateStraight(c, new Vector2(0.0f, 25.0f), new Vector2(0.0f, 300.0f), att));

            // Finish up

            roadFromInter[0].Segments.First().EndpointA = inter;
            roadFromInter[1].Segments.First().EndpointA = inter;
            roadFromInter[2].Segments.First().EndpointA = inter;
            roadFromInter[3].Segments.First().EndpointA = inter;

            for (int i = 0; i < 4; i++)
            {
                segInter[i].EndpointB = inter;
            }

            for (int i = 0; i < 4; i++)
            {
                // Sources

                CrossingInfo src_cross_go = new CrossingInfo(c);
                src_cross_go.Src = segInter[i];
                src_cross_go.SrcFilter = new AllStraightFilter();
                src_cross_go.MappingMethod = new ClampLeftMethod();

                CrossingInfo src_cross_left = new CrossingInfo(c);
                src_cross_left.Src = segInter[i];
                src_cross_left.SrcFilter = new AllLeftFilter();
                src_cross_left.MappingMethod = new ClampLeftMethod();

                CrossingInfo src_cross_right = new CrossingInfo(c);
                src_cross_right.Src = segInter[i];
                src_cross_right.SrcFilter = new AllRightFilter();
                src_cross_right.MappingMethod = new ClampLeftMethod();

                // Dests

                int j1 = i + 1;
                if (j1 > 3) j1 -= 4;

                int j2 = i - 1;
                if (j2 < 0) j2 += 4;

                // The straight movement goes to the exit with the same index, which carries on
                // along the approach's axis.
                src_cross_go.Dest = roadFromInter[i].Segments.First();
                src_cross_left.Dest = roadFromInter[j1].Segments.First();
                src_cross_right.Dest = roadFromInter[j2].Segments.First();

                // Add stuff

                inter.AssociateRoads(src_cross_go);
                inter.AssociateRoads(src_cross_left);
                inter.AssociateRoads(src_cross_right);

                // Each stage holds only the three movements of approach i, all marked RightOfWay,
                // and stages are appended in approach order from 0 to 3.
                Stage s = new Stage();
                s.Add(src_cross_go, Priority.RightOfWay);
                s.Add(src_cross_left, Priority.RightOfWay);
                s.Add(src_cross_right, Priority.RightOfWay);
                inter.Controller.Stages.Add(s);
            }

            return c;
        }
    }
}
