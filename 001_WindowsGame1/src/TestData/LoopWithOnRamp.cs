/*
 * Builds a sample city with one closed loop road and an on-ramp, both joined at a single
 * intersection run by a timed light. The loop starts and ends at the intersection and traces a 600
 * by 400 rectangle whose corners are cut by curved segments, all with three straight lanes. A
 * portal feeds vehicles into a one-lane ramp that ends at the same intersection. Two crossings
 * send the loop's straight lanes and the ramp's right lane into the loop's first segment, and one
 * stage holds both, with the ramp yielding to the loop.
 */
using Microsoft.Xna.Framework;
using System;
using CityData = WindowsGame1.CityXaml_1_0_7.City;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.TestData
{
    public class LoopWithOnRamp : Sample
    {
        public override string Name
        {
            get { return "Loop with on-ramp"; }
        }

        protected override CityData getSampleHelper()
        {
            CityData c = new CityData();

            RoadAttributes att = new RoadAttributes();
            att.LaneWidth = 5.0f;
            att.NumStraight = 3;
            att.ShoulderWidthOuter = 0.0f;
            att.ShoulderWidthInner = 0.1f;

            // The ramp has no straight lanes and a single right lane, which matches the
            // AllRightFilter used for its crossing below.
            RoadAttributes attRampIn = att.Clone();
            attRampIn.NumStraight = 0;
            attRampIn.NumRight = 1;

            Intersection inter = new Intersection(c);

            TimedTrafficLight ttl = new TimedTrafficLight();
            inter.Controller = ttl;

            c.Intersections.Add(inter);

            Road road = new Road(c);
            c.Roads.Add(road);

            // The third vector is the corner point for bends, e.g. (300,200) between (300,100) and
            // (200,200), and the midpoint for straight pieces, e.g. (0,200).
            RoadSeg seg1 = new RoadSeg(c, new Vector2(300.0f, 100.0f), new Vector2(200.0f, 200.0f), new Vector2(300.0f, 200.0f), att);
            seg1.EndpointA = inter;
            road.Segments.Add(seg1);

            road.Segments.Add(new RoadSeg(c, new Vector2(200.0f, 200.0f), new Vector2(-200.0f, 200.0f), new Vector2(0.0f, 200.0f), att));
            road.Segments.Add(new RoadSeg(c, new Vector2(-200.0f, 200.0f), new Vector2(-300.0f, 100.0f), new Vector2(-300.0f, 200.0f), att));
            road.Segments.Add(new RoadSeg(c, new Vector2(-300.0f, 100.0f), new Vector2(-300.0f, -100.0f), new Vector2(-300.0f, 0.0f), att));
            road.Segments.Add(new RoadSeg(c, new Vector2(-300.0f, -100.0f), new Vector2(-200.0f, -200.0f), new Vector2(-300.0f, -200.0f), att));
            road.Segments.Add(new RoadSeg(c, new Vector2(-200.0f, -200.0f), new Vector2(200.0f, -200.0f), new Vector2(0.0f, -200.0f), att));

            RoadSeg seg2 = new RoadSeg(c, new Vector2(200.0f, -200.0f), new Vector2(300.0f, -100.0f), new Vector2(300.0f, -200.0f), att);
            road.Segments.Add(seg2);

            // The loop's last segment ends at (300,0) and its first starts at (300,100); the
            // intersection joins these two ends.
            RoadSeg seg3 = new RoadSeg(c, new Vector2(300.0f, -100.0f), new Vector2(300.0f, 0.0f), new Vector2(300.0f, -50.0f), att);
            seg3.EndpointB = inter;
            road.Segments.Add(seg3);

            Portal portal = new Portal(c, new Vector2(350.0f, -200.0f));
            // One vehicle every five seconds. This is the city's only portal, so vehicles enter
            // only by the ramp.
            portal.Attributes.VehiclesPerSecond = 1.0 / 5.0;
            c.Portals.Add(portal);

            Road portalRoad = new Road(c);
            c.Roads.Add(portalRoad);

            RoadSeg portalSeg = new RoadSeg(c, new Vector2(350.0f, -150.0f), new Vector2(320.0f, 0.0f), new Vector2(335.0f, -75.0f), attRampIn);
            portalSeg.EndpointA = portal;
            portalSeg.EndpointB = inter;
            portalRoad.Segments.Add(portalSeg);
            // The portal outputs onto this segment, which starts at (350,-150), 50 units from the
            // portal's position, and ends at the intersection.
            portal.GeneratorOutput = portalSeg;

            CrossingInfo src_cross_go = new CrossingInfo(c);
            src_cross_go.Src = seg3;
            src_cross_go.SrcFilter = new AllStraightFilter();
            src_cross_go.Dest = seg1;
            src_cross_go.MappingMethod = new ClampLeftMethod();

            inter.AssociateRoads(src_cross_go);

            CrossingInfo src_cross_go_ramp = new CrossingInfo(c);
            src_cross_go_ramp.Src = portalSeg;
            src_cross_go_ramp.SrcFilter = new AllRightFilter();
            src_cross_go_ramp.Dest = seg1;
            src_cross_go_ramp.MappingMethod = new ClampRightMethod();

            inter.AssociateRoads(src_cross_go_ramp);
            
            Stage s = new Stage();
            // The largest TimeSpan as the green time of the controller's only stage.
            s.TimeGreen = TimeSpan.MaxValue;
            s.Add(src_cross_go, Priority.RightOfWay);
            s.Add(src_cross_go_ramp, Priority.Yield);
            inter.Controller.Stages.Add(s);

            return c;
        }
    }
}
