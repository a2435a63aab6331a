/*
 * Builds a four-way junction sample with a central timed light, four approach roads and four exit
 * roads. Each approach starts at a portal on a one-lane long segment, and a small per-approach
 * intersection fans it into a three-lane short segment. The short segment then enters the central
 * intersection. Each portal generates traffic onto its approach and absorbs the exit road that
 * ends on its side. The central controller runs four stages: protected lefts and then all
 * movements for approaches 0 and 2, and the same again for approaches 1 and 3. Cross-road right
 * turns are later copied into each protected-left stage.
 */
using Microsoft.Xna.Framework;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.TestData
{
    public class FourWayLeftYields : Sample
    {
        public override string Name => "4-way intersection with left turn yield";

        protected override City getSampleHelper()
        {
            City city = new City();
            // The long segments use this one straight lane with no turn lanes.
            RoadAttributes attrs = new RoadAttributes
            {
                LaneWidth = 5,
                NumStraight = 1,
                ShoulderWidthOuter = 0,
                ShoulderWidthInner = 0.1f
            };
            RoadAttributes attrs2 = attrs.Clone();
            // attrs2 adds one left and one right lane to the single straight lane, so short
            // segments have three lanes. The Count == 3 lookups below rely on this to find them.
            attrs2.NumLeft = 1;
            attrs2.NumRight = 1;
            Intersection it = new Intersection(city) { Controller = new TimedTrafficLight() };
            city.Intersections.Add(it);
            // The array of nulls only supplies a count of four, and each element is replaced by
            // its own Road. ToArray runs the Select once, so each slot keeps a single instance.
            Road[] inwardsRoad = new Road[4].Select(r => new Road(city)).ToArray();
            foreach (var re in inwardsRoad) city.Roads.Add(re);
            Road[] outwardsRoad = new Road[4].Select(r => new Road(city)).ToArray();
            foreach (var re in outwardsRoad) city.Roads.Add(re);
            RoadSeg[] longLengths = new RoadSeg[4];
            RoadSeg[] shortLengths = new RoadSeg[4];

            // Index i is an approach direction: 0 from +x, 1 from +y, 2 from -x, 3 from -y. Each
            // inward road is a long segment then a short one, and the gap between them is bridged
            // by a per-approach intersection.
            longLengths[0] = RoadSeg.CreateStraight(
                city,
                new Vector2(300, 2.5f),
                new Vector2(200, 2.5f), attrs);
            inwardsRoad[0].Segments.Add(longLengths[0]);
            shortLengths[0] = RoadSeg.CreateStraight(
                city,
                new Vector2(100, -2.5f),
                new Vector2(25, -2.5f), attrs2);
            inwardsRoad[0].Segments.Add(shortLengths[0]);
            longLengths[1] = RoadSeg.CreateStraight(
                city,
                new Vector2(-2.5f, 300),
                new Vector2(-2.5f, 200), attrs);
            inwardsRoad[1].Segments.Add(longLengths[1]);
            shortLengths[1] = RoadSeg.CreateStraight(
                city,
                new Vector2(2.5f, 100),
                new Vector2(2.5f, 25), attrs2);
            inwardsRoad[1].Segments.Add(shortLengths[1]);
            longLengths[2] = RoadSeg.CreateStraight(
                city,
                new Vector2(-300, -2.5f),
                new Vector2(-200, -2.5f), attrs);
            inwardsRoad[2].Segments.Add(longLengths[2]);
            shortLengths[2] = RoadSeg.CreateStraight(
                city,
                new Vector2(-100, 2.5f),
                new Vector2(-25, 2.5f), attrs2);
            inwardsRoad[2].Segments.Add(shortLengths[2]);
            longLengths[3] = RoadSeg.CreateStraight(
                city,
                new Vector2(2.5f, -300),
                new Vector2(2.5f, -200), attrs);
            inwardsRoad[3].Segments.Add(longLengths[3]);
            shortLengths[3] = RoadSeg.CreateStraight(
                city,
                new Vector2(-2.5f, -100),
                new Vector2(-2.5f, -25), attrs2);
            inwardsRoad[3].Segments.Add(shortLengths[3]);
            // Outward road i leaves the junction toward the side opposite approach i, so it runs
            // the same way as traffic on approach i going straight.
            outwardsRoad[0].Segments.Add(RoadSeg.CreateStraight(
                city,
                new Vector2(-25, 2.5f),
                new Vector2(-300, 2.5f), attrs));
            outwardsRoad[1].Segments.Add(RoadSeg.CreateStraight(
                city,
                new Vector2(-2.5f, -25),
                new Vector2(-2.5f, -300), attrs));
            outwardsRoad[2].Segments.Add(RoadSeg.CreateStraight(
                city,
                new Vector2(25, -2.5f),
                new Vector2(300, -2.5f), attrs));
            outwardsRoad[3].Segments.Add(RoadSeg.CreateStraight(
                city,
                new Vector2(2.5f, 25),
                new Vector2(2.5f, 300), attrs));
            // Every exit road begins at the central intersection.
            outwardsRoad[0].Segments.First().EndpointA = it;
            outwardsRoad[1].Segments.First().EndpointA = it;
            outwardsRoad[2].Segments.First().EndpointA = it;
            outwardsRoad[3].Segments.First().EndpointA = it;
            for (int i = 0; i < longLengths.Length; i++)
            {
                // The portal sits just beyond the start of the approach. For approach 0, (300,
                // 2.5) * 1.1 gives (330, 2.75).
                Portal p = new Portal(city, longLengths[i].Coord1 * 1.1f);
                // This generates on average one vehicle every 5 seconds on each approach.
                p.Attributes.VehiclesPerSecond = 0.2;
                p.GeneratorOutput = longLengths[i];
                longLengths[i].EndpointA = p;
                // For i = 0, opposite is 2, and exit road 2 ends at (300, -2.5) on the +x side
                // where this portal sits. The portal therefore also receives the traffic leaving
                // on its own side.
                int opposite = (i + 2) % 4;
                p.FinalizerInput2 = outwardsRoad[opposite].Segments.Last();
                outwardsRoad[opposite].Segments.Last().EndpointB = p;
                city.Portals.Add(p);

                Intersection i2 = new Intersection(city);

                var cA = new CrossingInfo(city);
                cA.Src = longLengths[i];
                cA.SrcFilter = new AllFilter();
                // The Count == 3 test picks the short attrs2 segment rather than the one-lane long
                // segment.
                cA.Dest = inwardsRoad[i].Segments.First(rs => rs.LaneSegments.Count == 3);
                // These three crossings send every lane of the long segment (AllFilter) to the
                // left, straight and right lane groups of the short segment. Vehicles can then
                // reach any turn lane before the central junction.
                cA.DestFilter = new AllLeftFilter();
                cA.MappingMethod = new ClampLeftMethod();

                var cB = new CrossingInfo(city);
                cB.Src = longLengths[i];
                cB.SrcFilter = new AllFilter();
                cB.Dest = inwardsRoad[i].Segments.First(rs => rs.LaneSegments.Count == 3);
                cB.DestFilter = new AllStraightFilter();
                cB.MappingMethod = new ClampLeftMethod();

                var cC = new CrossingInfo(city);
                cC.Src = longLengths[i];
                cC.SrcFilter = new AllFilter();
                cC.Dest = inwardsRoad[i].Segments.First(rs => rs.LaneSegments.Count == 3);
                cC.DestFilter = new AllRightFilter();
                cC.MappingMethod = new ClampLeftMethod();

                i2.AssociateRoads(cA);
                i2.AssociateRoads(cB);
                i2.AssociateRoads(cC);

                city.Intersections.Add(i2);
            }

            // Every short segment ends at the central intersection, where its lanes split into the
            // movements defined below.
            foreach (var s in shortLengths)
            {
                s.EndpointB = it;
            }
            // Each pass handles an opposing pair of approaches, i and i + 2. j and k are the exits
            // to either side. For i = 0, j = 1 and k wraps from -1 to 3. For i = 1, j = 2 and k =
            // 0.
            for (int i = 0; i < 2; i++)
            {
                int j = i + 1;
                if (j > 3) j -= 4;
                int k = i - 1;
                if (k < 0) k += 4;
                // cA and cB go straight, cC and cD turn left, and cE and cF turn right. Only the
                // right turns map lanes with ClampRightMethod.
                var cA = new CrossingInfo(city) { Src = shortLengths[i], SrcFilter = new AllStraightFilter(), MappingMethod = new ClampLeftMethod() };
                var cB = new CrossingInfo(city) { Src = shortLengths[i + 2], SrcFilter = new AllStraightFilter(), MappingMethod = new ClampLeftMethod() };
                var cC = new CrossingInfo(city) { Src = shortLengths[i], SrcFilter = new AllLeftFilter(), MappingMethod = new ClampLeftMethod() };
                var cD = new CrossingInfo(city) { Src = shortLengths[i+2], SrcFilter = new AllLeftFilter(), MappingMethod = new ClampLeftMethod() };
                var cE = new CrossingInfo(city) { Src = shortLengths[i], SrcFilter = new AllRightFilter(), MappingMethod = new ClampRightMethod() };
                var cF = new CrossingInfo(city) { Src = shortLengths[i+2], SrcFilter = new AllRightFilter(), MappingMethod = new ClampRightMethod() };

                cA.Dest = outwardsRoad[i+0].Segments.First();
                cB.Dest = outwardsRoad[i+2].Segments.First();
                // Approach 0 travels toward -x, so its left exit is road 1 toward -y and its right
                // exit is road 3 toward +y. Approach 2 is the mirror image, so its left is k and
                // its right is j.
                cC.Dest = outwardsRoad[j].Segments.First();
                cD.Dest = outwardsRoad[k].Segments.First();
                cE.Dest = outwardsRoad[k].Segments.First();
                cF.Dest = outwardsRoad[j].Segments.First();

                it.AssociateRoads(cA);
                it.AssociateRoads(cC);
                it.AssociateRoads(cE);
                it.AssociateRoads(cB);
                it.AssociateRoads(cD);
                it.AssociateRoads(cF);

                // This stage gives only the two opposing left turns right of way.
                var stageA = new Stage();
                stageA.Add(cC, Priority.RightOfWay);
                stageA.Add(cD, Priority.RightOfWay);
                it.Controller.Stages.Add(stageA);

                // This stage runs every movement of the pair, but the left turns now yield to
                // oncoming straight traffic.
                var stageB = new Stage();
                stageB.Add(cA, Priority.RightOfWay);
                stageB.Add(cC, Priority.Yield);
                stageB.Add(cE, Priority.RightOfWay);
                stageB.Add(cB, Priority.RightOfWay);
                stageB.Add(cD, Priority.Yield);
                stageB.Add(cF, Priority.RightOfWay);
                // After both passes the stages are: 0, protected lefts for 0 and 2; 1, all moves
                // for 0 and 2; 2, protected lefts for 1 and 3; 3, all moves for 1 and 3.
                it.Controller.Stages.Add(stageB);
            }

            for (int i = 0; i < 4; i += 2)
            {
                // For i = 0, the right turns of stage 3 (approaches 1 and 3) are added to stage 0.
                // For i = 2, those of stage 1 go into stage 2. Each protected-left stage thus also
                // lets the cross road turn right. The match uses the exact AllRightFilter type.
                foreach (var entry in it.Controller.Stages[(i + 3) % 4].Where(pair =>
                     pair.Crossing.SrcFilter.GetType() == typeof(AllRightFilter)))
                    it.Controller.Stages[i].Add(entry.Crossing, Priority.RightOfWay);
            }

            return city;
        }
    }
}
