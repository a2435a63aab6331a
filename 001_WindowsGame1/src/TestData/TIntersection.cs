/*
 * Builds a sample city with one T intersection controlled by a timed traffic light, with legs to
 * the west, north and south. Each leg has an inbound road of three segments from a portal toward
 * the intersection, whose last segment has its own lane layout, and a one-segment outbound road
 * from the intersection back to the same portal. CrossingInfo objects link an inbound near segment
 * to an outbound segment for each allowed movement. Three stages of the TimedTrafficLight then
 * give each movement right of way or make it yield.
 */
using Microsoft.Xna.Framework;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.TestData
{
	public class TIntersection : Sample
	{
		public override string Name { get { return "T intersection"; } }

		protected override City getSampleHelper()
		{
			City city = new City();

			// Base layout is three straight 5-unit lanes, no outer shoulder and a 0.1 inner
			// shoulder. The variants below are clones, so changing them leaves the base unchanged.
			RoadAttributes attribs = new RoadAttributes()
			{
				LaneWidth = 5,
				NumStraight = 3,
				ShoulderWidthOuter = 0,
				ShoulderWidthInner = .1f
			};

			// The west approach ends with two left lanes, one right lane and no straight lanes,
			// since there is no east leg to go straight to.
			RoadAttributes leftAttribs = attribs.Clone();
			leftAttribs.NumLeft = 2;
			leftAttribs.NumRight = 1;
			leftAttribs.NumStraight = 0;

			// The south approach near the junction has one left and two straight lanes. The north
			// approach keeps the base three straight lanes.
			RoadAttributes bottomAttribs = attribs.Clone();
			bottomAttribs.NumLeft = 1;
			bottomAttribs.NumStraight = 2;

			// Intersection

			var intersection = new Intersection(city);
			intersection.Controller = new TimedTrafficLight();
			city.Intersections.Add(intersection);

			// Roads

			var blueRoads = new Road[3];
			var magentaRoads = new Road[3];

			// In both arrays, index 0 is west, 1 is north and 2 is south, matching the coordinates
			// used below.
			for (int approach = 0; approach < blueRoads.Length; approach++)
			{
				blueRoads[approach] = new Road(city);
				city.Roads.Add(blueRoads[approach]);
			}

			for (int approach = 0; approach < magentaRoads.Length; approach++)
			{
				magentaRoads[approach] = new Road(city);
				city.Roads.Add(magentaRoads[approach]);
			}

			// Each inbound road runs in three segments from 500 or 300 units out to 25 units from
			// the origin; west, for example, is -500 to -200, -200 to -100 and -100 to -25. Only
			// the last segment of the west and south roads uses a turning lane layout.
			RoadSeg leftBlueSegFarHalf = RoadSeg.CreateStraight(city, new Vector2(-500, 0), new Vector2(-200, 0), attribs);
			blueRoads[0].Segments.Add(leftBlueSegFarHalf);
			blueRoads[0].Segments.Add(RoadSeg.CreateStraight(city, new Vector2(-200, 0), new Vector2(-100, 0), attribs));

			RoadSeg leftBlueSegNearHalf = RoadSeg.CreateStraight(city, new Vector2(-100, 0), new Vector2(-25, 0), leftAttribs);
			blueRoads[0].Segments.Add(leftBlueSegNearHalf);

			RoadSeg topBlueSegFarHalf = RoadSeg.CreateStraight(city, new Vector2(0, 300), new Vector2(0, 200), attribs);
			blueRoads[1].Segments.Add(topBlueSegFarHalf);
			blueRoads[1].Segments.Add(RoadSeg.CreateStraight(city, new Vector2(0, 200), new Vector2(0, 100), attribs));

			RoadSeg topBlueSegNearHalf = RoadSeg.CreateStraight(city, new Vector2(0, 100), new Vector2(0, 25), attribs);
			blueRoads[1].Segments.Add(topBlueSegNearHalf);

			RoadSeg bottomBlueSegFarHalf = RoadSeg.CreateStraight(city, new Vector2(0, -300), new Vector2(0, -200), attribs);
			blueRoads[2].Segments.Add(bottomBlueSegFarHalf);
			blueRoads[2].Segments.Add(RoadSeg.CreateStraight(city, new Vector2(0, -200), new Vector2(0, -100), attribs));

			RoadSeg bottomBlueSegNearHalf = RoadSeg.CreateStraight(city, new Vector2(0, -100), new Vector2(0, -25), bottomAttribs);
			blueRoads[2].Segments.Add(bottomBlueSegNearHalf);

			// Each outbound road is a single segment running from 25 units out to the far end, the
			// reverse direction of its inbound road.
			magentaRoads[0].Segments.Add(RoadSeg.CreateStraight(city, new Vector2(-25, 0), new Vector2(-500, 0), attribs));
			magentaRoads[1].Segments.Add(RoadSeg.CreateStraight(city, new Vector2(0, 25), new Vector2(0, 300), attribs));
			magentaRoads[2].Segments.Add(RoadSeg.CreateStraight(city, new Vector2(0, -25), new Vector2(0, -300), attribs));

			// Outbound segments start (EndpointA) at the intersection and inbound near segments
			// end (EndpointB) there, matching the direction of their coordinates.
			magentaRoads[0].Segments.First().EndpointA = intersection;
			magentaRoads[1].Segments.First().EndpointA = intersection;
			magentaRoads[2].Segments.First().EndpointA = intersection;

			leftBlueSegNearHalf.EndpointB = intersection;
			topBlueSegNearHalf.EndpointB = intersection;
			bottomBlueSegNearHalf.EndpointB = intersection;

			// Each crossing pairs an approach's near segment, a filter choosing its lanes, a
			// destination segment and a lane mapping method. Here the north approach goes straight
			// into the southbound outbound road.
			var northStraightCrossing = new CrossingInfo(city);
			northStraightCrossing.Src = topBlueSegNearHalf;
			northStraightCrossing.SrcFilter = new AllStraightFilter();
			northStraightCrossing.Dest = magentaRoads[2].Segments.First();
			northStraightCrossing.MappingMethod = new ClampLeftMethod();
			intersection.AssociateRoads(northStraightCrossing);

			var northRightCrossing = new CrossingInfo(city);
			northRightCrossing.Src = topBlueSegNearHalf;
			// The north approach has only straight lanes, so its right turn to the west picks
			// source lanes with RightMostFilter instead of a right-lane filter.
			northRightCrossing.SrcFilter = new RightMostFilter();
			northRightCrossing.Dest = magentaRoads[0].Segments.First();
			northRightCrossing.MappingMethod = new ClampRightMethod();
			intersection.AssociateRoads(northRightCrossing);

			var southStraightCrossing = new CrossingInfo(city);
			southStraightCrossing.Src = bottomBlueSegNearHalf;
			southStraightCrossing.SrcFilter = new AllStraightFilter();
			southStraightCrossing.Dest = magentaRoads[1].Segments.First();
			southStraightCrossing.MappingMethod = new ClampRightMethod();
			intersection.AssociateRoads(southStraightCrossing);

			var southLeftCrossing = new CrossingInfo(city);
			southLeftCrossing.Src = bottomBlueSegNearHalf;
			southLeftCrossing.SrcFilter = new AllLeftFilter();
			southLeftCrossing.Dest = magentaRoads[0].Segments.First();
			southLeftCrossing.MappingMethod = new ClampLeftMethod();
			intersection.AssociateRoads(southLeftCrossing);

			var westLeftCrossing = new CrossingInfo(city);
			westLeftCrossing.Src = leftBlueSegNearHalf;
			westLeftCrossing.SrcFilter = new AllLeftFilter();
			westLeftCrossing.Dest = magentaRoads[1].Segments.First();
			westLeftCrossing.MappingMethod = new ClampLeftMethod();
			intersection.AssociateRoads(westLeftCrossing);

			var westRightCrossing = new CrossingInfo(city);
			westRightCrossing.Src = leftBlueSegNearHalf;
			westRightCrossing.SrcFilter = new AllRightFilter();
			westRightCrossing.Dest = magentaRoads[2].Segments.First();
			westRightCrossing.MappingMethod = new ClampRightMethod();
			intersection.AssociateRoads(westRightCrossing);

			// End intersection

			// Portals

			var westPortal = new Portal(city, new Vector2(-500 - 25, 0));
			westPortal.Attributes.VehiclesPerSecond = .7;
			city.Portals.Add(westPortal);
			westPortal.GeneratorOutput = leftBlueSegFarHalf;
			westPortal.FinalizerInput2 = magentaRoads[0].Segments.First();
			leftBlueSegFarHalf.EndpointA = westPortal;
			magentaRoads[0].Segments.Last().EndpointB = westPortal;

			var northPortal = new Portal(city, new Vector2(0, 300 +  25));
			northPortal.Attributes.VehiclesPerSecond = .7;
			city.Portals.Add(northPortal);
			northPortal.GeneratorOutput = topBlueSegFarHalf;
			northPortal.FinalizerInput2 = magentaRoads[1].Segments.First();
			topBlueSegFarHalf.EndpointA = northPortal;
			magentaRoads[1].Segments.Last().EndpointB = northPortal;

			var southPortal = new Portal(city, new Vector2(0, -300 - 25));
			southPortal.Attributes.VehiclesPerSecond = .7;
			city.Portals.Add(southPortal);
			southPortal.GeneratorOutput = bottomBlueSegFarHalf;
			southPortal.FinalizerInput2 = magentaRoads[2].Segments.First();
			bottomBlueSegFarHalf.EndpointA = southPortal;
			magentaRoads[2].Segments.Last().EndpointB = southPortal;

			// Stage definitions
			var stage1 = new Stage();
			stage1.Add(southStraightCrossing, Priority.RightOfWay);
			stage1.Add(southLeftCrossing, Priority.RightOfWay);
			stage1.Add(westRightCrossing, Priority.RightOfWay);
			stage1.Add(northRightCrossing, Priority.Yield);

			var stage2 = new Stage();
			stage2.Add(southStraightCrossing, Priority.RightOfWay);
			stage2.Add(southLeftCrossing, Priority.Yield);
			stage2.Add(northStraightCrossing, Priority.RightOfWay);
			stage2.Add(northRightCrossing, Priority.RightOfWay);
			stage2.Add(westRightCrossing, Priority.Yield);

			var stage3 = new Stage();
			stage3.Add(westRightCrossing, Priority.RightOfWay);
			stage3.Add(westLeftCrossing, Priority.RightOfWay);
			stage3.Add(northRightCrossing, Priority.RightOfWay);

			// The three stages are appended to the controller's stage list in the order 1, 2, 3.
			intersection.Controller.Stages.Add(stage1);
			intersection.Controller.Stages.Add(stage2);
			intersection.Controller.Stages.Add(stage3);

			return city;
		}
	}
}
