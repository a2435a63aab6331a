/*
 * Builds a hard-coded test city for the traffic simulation: several roads made of straight and
 * circular segments, three intersections linked by lane-mapping crossings, controller stages,
 * vehicles queued on the first southern segment, and one vehicle-generating portal.
 * getSampleHelper places geometry first, so that most segment ends meet exactly, and then wires
 * segment endpoints to intersections. Each CrossingInfo is registered on an intersection with
 * AssociateRoads and, on the adaptive light, added to a Stage. Name returns the sample's display
 * label.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using System.Collections.Generic;

using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1.TestData
{
    /// <summary>
    /// Sample that returns a fixed road layout used to exercise intersections, traffic-light stages
    /// and vehicle queues.
    /// </summary>
    public class TestRoads1 : Sample
    {
        #region Properties

        public override string Name
        {
            get { return "Test roads 1"; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new City on every call, adds roads in order, then intersections, vehicles and
        /// the portal, and returns it.
        /// </summary>
        protected override CityXaml_1_0_7.City getSampleHelper()
        {
        	City city = new City();
        	
        	// define road attributes
        	var roadAtts = new RoadAttributes();
        	// These base attributes are shared by most segments; the variants below start from
        	// Clone before a field is changed.
        	roadAtts.LaneWidth = 3.0f;
        	roadAtts.NumStraight = 3;
        	roadAtts.ShoulderWidthOuter = 3.0f;
			roadAtts.ShoulderWidthInner = 6.5f;
        	
			// southern road
			var road = new Road(city);
			city.Roads.Add(road);

			var roadAttsLimit = roadAtts.Clone();
			roadAttsLimit.SpeedLimit = 10.0f;

			// Hub point of the main intersection: roads meet it offset by 50 units, west (-50,0),
			// north (0,-50), south (0,50) and east (50,0).
			Vector2 intA = new Vector2(1100.0f,  600.0f);

			// segA runs from the origin to (1500,0); the queued vehicles and the timed
			// intersection later attach to it.
			var segA = RoadSeg.CreateStraight(city,
				new Vector2(   0.0f,  0.0f),
				new Vector2(1500.0f, 0.0f), roadAtts);
			road.Segments.Add(segA);
			
			// The arc angles continue segA: at 1.5π the point is (1500+500·0, 500−500) = (1500,0),
			// segA's end; at 2π it reaches (2000,500).
			road.Segments.Add(new RoadSeg(city,
				new Vector2(1500.0f, 500.0f), // center
				500.0f,                       // radius
				Math.PI * 1.5,
				Math.PI * 2.0,
				roadAtts
			));

			// The arc starts at angle π, (2500−500, 500) = (2000,500), where the previous arc
			// ends, and finishes at π/2, (2500,1000).
			road.Segments.Add(new RoadSeg(city,
				new Vector2(2500.0f, 500.0f), // center
				500.0f,                       // radius
				Math.PI,
				Math.PI / 2.0,
				roadAtts
			));
		
			// The next two arcs share a centre and form a half circle: (2500,1000) → (2700,800) →
			// (2500,600).
			road.Segments.Add(new RoadSeg(city,
				new Vector2(2500.0f, 800.0f), // center
				200.0f,                       // radius
				Math.PI / 2.0,
				0.0,
				roadAtts
			));
		
			road.Segments.Add(new RoadSeg(city,
				new Vector2(2500.0f, 800.0f), // center
				200.0f,                       // radius
				0.0,
				-Math.PI / 2.0,
				roadAtts
			));
		
			road.Segments.Add(RoadSeg.CreateStraight(city,
				new Vector2(2500.0f, 600.0f),
				new Vector2(1850.0f, 600.0f), roadAtts));
				
			// The end drifts by 5 units in y, moving the road from y=600 towards y=610.
			var segStraight = RoadSeg.CreateStraight(city,
				new Vector2(1850.0f, 600.0f),
				new Vector2(1750.0f, 605.0f), roadAtts); // neccessary to transition into an inner shoulder
			road.Segments.Add(segStraight);
			
			var roadAttsClone = roadAtts.Clone();
			roadAttsClone.ShoulderWidthInner = 1.0f;
			// Uses a narrower inner shoulder (1.0 instead of 6.5).
			var segStraight2 = RoadSeg.CreateStraight(city,
				new Vector2(1750.0f, 610.0f),
				new Vector2(1425.0f, 610.0f), roadAttsClone); // neccessary to transition into an inner shoulder
			road.Segments.Add(segStraight2);
			
			// The connector to the hub adds two left lanes and one right lane to the three
			// straight lanes it inherits.
			var roadAttsClone2 = roadAttsClone.Clone();
			roadAttsClone2.NumLeft = 2;
			roadAttsClone2.NumRight = 1;
			// right is (1375,604) and left is intA+(50,4) = (1150,604); the third point is the
			// midpoint (1262.5,604) moved by only 0.5 in y.
			Vector2 right = new Vector2(1375.0f, 604);
			Vector2 left = intA+new Vector2(50.0f,4.0f);
			
			var arrow = new RoadSeg(city,
				right, left, 
				(right+left)/2.0f + new Vector2(0.0f, 0.5f),
				roadAttsClone2
			);

			// northen road
			var road2 = new Road(city);
			city.Roads.Add(road2);
			
			// The northern road leaves the hub westward at (1050,600) and loops back down to
			// (1100,550), north of the hub.
			var road2first = RoadSeg.CreateStraight(city,
				intA+new Vector2(-50.0f,  0.0f),
				new Vector2(1000.0f, 600.0f), roadAtts);
			road2.Segments.Add(road2first);
			
			// Centre (1000,500), radius 100: angle π/2 gives (1000,600), road2first's end, and π
			// gives (900,500).
			road2.Segments.Add(new RoadSeg(city,
				new Vector2(1000.0f, 500.0f), // center
				100.0f,                       // radius
				Math.PI / 2.0,
				Math.PI,
				roadAttsLimit
			));
		
			road2.Segments.Add(RoadSeg.CreateStraight(city,
				new Vector2(900.0f, 500.0f),
				new Vector2(900.0f, -100.0f), roadAtts));
				
			// These arcs turn from (900,-100) through (1000,-200) to (1100,-100), where road2last
			// begins.
			road2.Segments.Add(new RoadSeg(city,
				new Vector2(1000.0f, -100.0f), // center
				100.0f,                       // radius
				Math.PI,
				Math.PI * 1.5,
				roadAttsLimit
			));
		
			road2.Segments.Add(new RoadSeg(city,
				new Vector2(1000.0f, -100.0f), // center
				100.0f,                       // radius
				Math.PI * 1.5,
				Math.PI * 2.0,
				roadAttsLimit
			));
			
			var road2last = RoadSeg.CreateStraight(city,
				new Vector2(1100.0f, -100.0f),
				intA+new Vector2(0.0f, -50.0f),
				roadAtts);
			road2.Segments.Add(road2last);

			// elbow road
			var elbowRoad = new Road(city);
			city.Roads.Add(elbowRoad);
			
			// The elbow road leaves the hub southward at (1100,650).
			var seg = RoadSeg.CreateStraight(city,
				intA+new Vector2(0.0f, 50.0f),
				new Vector2(1100.0f, 1000.0f), roadAtts);
			elbowRoad.Segments.Add(seg);
			
			// An arc given by two end points and a control point: (1100,1000) to (1050,1050), with
			// the control point (1100,1050) at the corner of the turn.
			var circular = new CircularArc();
			circular.Coord1 = seg.Coord2;
			circular.Coord2 = circular.Coord1 + new Vector2(-50.0f, 50.0f);
			circular.CurvatureCtrlPt = circular.Coord1 + new Vector2(0.0f, 50.0f);

			var segCircular = new RoadSeg(city, circular, roadAtts);
			elbowRoad.Segments.Add(segCircular);
			
			var seg2 = RoadSeg.CreateStraight(city,
				circular.Coord2,
				circular.Coord2 + new Vector2(-1200.0f, 0.0f), roadAtts);
			elbowRoad.Segments.Add(seg2);
			
			// The second elbow turns from (-150,1050) to (-200,1000) and then runs north to
			// (-200,400).
			var circular2 = new CircularArc();
			circular2.Coord1 = seg2.Coord2;
			circular2.Coord2 = circular2.Coord1 + new Vector2(-50.0f, -50.0f);
			circular2.CurvatureCtrlPt = circular2.Coord1 + new Vector2(-50.0f, 0.0f);

			var seg2Circular = new RoadSeg(city, circular2, roadAtts);
			elbowRoad.Segments.Add(seg2Circular);
			
			var seg3 = RoadSeg.CreateStraight(city,
				circular2.Coord2,
				circular2.Coord2 + new Vector2(0.0f, -600.0f), roadAtts);
			elbowRoad.Segments.Add(seg3);

			// intersection for northern and southern road
			var intersection = new Intersection(city);
			// Only this intersection receives an adaptive light, whose stages are filled below;
			// intersection2 gets only lane mappings.
			intersection.Controller = new AdaptiveTrafficLight();
			var intersection2 = new Intersection(city);
			
			city.Intersections.Add(intersection);
			city.Intersections.Add(intersection2);

			var road4 = new Road(city);
			city.Roads.Add(road4);
			
			arrow.EndpointA = intersection2;
			arrow.EndpointB = intersection;
			road4.Segments.Add(arrow);
			
			segStraight2.EndpointB = intersection2;
			
			// lane mapping rules for intersection 2
			intersection2.AssociateRoads(new CrossingInfo(city)
						{
							Src = segStraight2, SrcFilter = new AllStraightFilter(),
							Dest = arrow, DestFilter = new AllStraightFilter(), MappingMethod = new ClampLeftMethod(),
						});
			intersection2.AssociateRoads(new CrossingInfo(city)
						{
							Src = segStraight2, SrcFilter = new LeftMostFilter(),
							Dest = arrow, DestFilter = new AllLeftFilter(), MappingMethod = new ClampLeftMethod(),
						});
			intersection2.AssociateRoads(new CrossingInfo(city)
						{
							Src = segStraight2, SrcFilter = new LeftMostFilter(),
							Dest = arrow, DestFilter = new LsIndexFilter(1), MappingMethod = new ClampLeftMethod(),
						});
			intersection2.AssociateRoads(new CrossingInfo(city)
						{
							Src = segStraight2, SrcFilter = new RightMostFilter(),
							Dest = arrow, DestFilter = new AllRightFilter(), MappingMethod = new ClampLeftMethod(),
						});
			
			segStraight2.EndpointB = intersection2;
				
			// attach this road to intersection1
			road2first.EndpointA = intersection; // end points
			
			// Each stage groups crossings that get right of way together on the adaptive light.
			var arrowToNorth = new CrossingInfo(city)
						{
							Src = arrow, SrcFilter = new AllStraightFilter(),
							Dest = road2first,
							MappingMethod = new ClampLeftMethod(),
						};
			intersection.AssociateRoads(arrowToNorth);
			var stage = new Stage();
			stage.Add(arrowToNorth, Priority.RightOfWay);
			intersection.Controller.Stages.Add(stage);
			
			// attach it also to intersection1
			road2last.EndpointB = intersection; // end points

			seg.EndpointA = intersection;
			var northToElbow = new CrossingInfo(city)
						{
							Src = road2last, SrcFilter = new AllStraightFilter(),
							Dest = seg,
							MappingMethod = new ClampLeftMethod(),
						};
			var arrowToElbow = new CrossingInfo(city)
						{
							Src = arrow, SrcFilter = new AllRightFilter(),
							Dest = seg,
							MappingMethod = new ClampRightMethod(),
						};
			intersection.AssociateRoads(northToElbow);
			intersection.AssociateRoads(arrowToElbow);
			var stage2 = new Stage();
			stage2.Add(northToElbow, Priority.RightOfWay);
			stage.Add(arrowToElbow, Priority.RightOfWay);
			intersection.Controller.Stages.Add(stage2);

			// reversed copy of the northern road
			var road3 = road2.CloneReverse();
			city.Roads.Add(road3);
			
			// Matches within 3 units instead of by exact equality, so small float differences
			// after reversing still match; First throws if nothing lies that close.
			var road3first = road3.Segments.First(rs => Vector2.Distance(rs.Coord1, road2last.Coord2) < 3f);
			var road3last = road3.Segments.First(rs => Vector2.Distance(rs.Coord2, road2first.Coord1) < 3f);
			road3first.EndpointA = intersection;
			var arrowToReverse = new CrossingInfo(city)
						{
							Src = arrow, SrcFilter = new AllLeftFilter(),
							Dest = road3first,
							MappingMethod = new ClampLeftMethod(),
						};
			intersection.AssociateRoads(arrowToReverse);
			var stage3 = new Stage();
			stage3.Add(arrowToReverse, Priority.RightOfWay);
			intersection.Controller.Stages.Add(stage3);

			// road for east-west traffic
			{
				var roadEastWest = new Road(city);
				city.Roads.Add(roadEastWest);
				
				var segEastWest = RoadSeg.CreateStraight(city,
					intA+new Vector2(50.0f,  0.0f),
					intA+new Vector2(300.0f, 0.0f), roadAtts);
				segEastWest.EndpointA = intersection;
				roadEastWest.Segments.Add(segEastWest);
				
				// centerPoint1 is (1400,500), so angle 90° gives (1400,600), segEastWest's end,
				// and the next arc ends at (1400,400).
				Vector2 centerPoint1 = intA+new Vector2(300.0f, 0.0f)-new Vector2(0.0f, 100.0f);
				
				roadEastWest.Segments.Add(new RoadSeg(city,
					centerPoint1, // center
					100.0f,                       // radius
					MathHelper.ToRadians(  90.0f ),
					0,
					roadAtts
				));
			
				roadEastWest.Segments.Add(new RoadSeg(city,
					centerPoint1, // center
					100.0f,                       // radius
					0,
					MathHelper.ToRadians( -90.0f ),
					roadAtts
				));
			
				roadEastWest.Segments.Add(RoadSeg.CreateStraight(city,
					centerPoint1-new Vector2(0, 100),
					centerPoint1-new Vector2(0, 100)-new Vector2(150, 0), roadAtts));

				// The fillet centre is (1250,475); from −90° to −150° it goes from (1250,400) to
				// about (1185,437.5).
				var center2 = centerPoint1-new Vector2(0, 100)-new Vector2(150, 0)+new Vector2(0, 75);
				var fillet = new RoadSeg(city, center2, 75,
						MathHelper.ToRadians(-90.0f),
						MathHelper.ToRadians(-150.0f), roadAtts);
				roadEastWest.Segments.Add(fillet);

				// The outro runs back to the hub and ends there as a source for the elbow road.
				var outro = RoadSeg.CreateStraight(city, fillet.Coord2, fillet.Coord2+new Vector2(-50, 100), roadAtts);
				outro.EndpointB = intersection;
				roadEastWest.Segments.Add(outro);
				
				road3last.EndpointB = intersection;
				var reverseToEastWest = new CrossingInfo(city)
							{
								Src = road3last, SrcFilter = new AllStraightFilter(),
								Dest = segEastWest, MappingMethod = new ClampLeftMethod(),
							};
				intersection.AssociateRoads(reverseToEastWest);
				stage.Add(reverseToEastWest, Priority.RightOfWay);
				var outroToElbow = new CrossingInfo(city)
							{
								Src = outro, SrcFilter = new AllStraightFilter(),
								Dest = seg, MappingMethod = new ClampLeftMethod(),
							};
				intersection.AssociateRoads(outroToElbow);
				var stage4 = new Stage();
				stage4.Add(outroToElbow, Priority.RightOfWay);
				intersection.Controller.Stages.Add(stage4);
			}
			
			// test control change
			{
				// A timed light joins seg3's end at (-200,400) to segA's start at the origin, so
				// elbow traffic flows back into the southern road.
				var intersection3 = new Intersection(city);
				intersection3.Controller = new TimedTrafficLight();
				city.Intersections.Add(intersection3);

				seg3.EndpointB = intersection3;
				var paths = new CrossingInfo(city)
							{
								Src=seg3, SrcFilter = new AllStraightFilter(),
								Dest=segA, MappingMethod = new ClampLeftMethod()
							};
				segA.EndpointA = intersection3;
				intersection3.AssociateRoads(paths);
				segA.EndpointA = intersection3;
			}
        		
			// add vehicles t0
			for (int idx = 0; idx < 200; idx++)
			{
				Vehicle vehicle = new Vehicle(city);
				vehicle.State.DistOnControllingLs = segA.Length-1.0f-idx*(vehicle.Length+vehicle.SpaceGap+0.2f);
				// A vehicle is appended to each lane segment whose LaneInfo equals straight lane
				// 0; queue order follows idx, the front vehicle first.
				foreach (var ls in segA.LaneSegments)
					if (ls.Info == new LaneInfo(LaneDirection.Straight, 0))
						ls.Queue.AddLast(vehicle);
			}
			
			// Lanes 1 and 2 get shorter queues, 50 and 25 vehicles, with the same spacing.
			for (int idx = 0; idx < 50; idx++)
			{
				Vehicle vehicle = new Vehicle(city);
				vehicle.State.DistOnControllingLs = segA.Length-1.0f-idx*(vehicle.Length+vehicle.SpaceGap+0.2f);
				foreach (var ls in segA.LaneSegments)
					if (ls.Info == new LaneInfo(LaneDirection.Straight, 1))
						ls.Queue.AddLast(vehicle);
			}

			for (int idx = 0; idx < 25; idx++)
			{
				Vehicle vehicle = new Vehicle(city);
				vehicle.State.DistOnControllingLs = segA.Length-1.0f-idx*(vehicle.Length+vehicle.SpaceGap+0.2f);
				foreach (var ls in segA.LaneSegments)
					if (ls.Info == new LaneInfo(LaneDirection.Straight, 2))
						ls.Queue.AddLast(vehicle);
			}
			
			// entry road
			{
				// The portal at (1000,145) releases vehicles at 0.2 per second, one every 5
				// seconds on average.
				var portal = new Portal(city, new Vector2(1000, 145.0f));
				portal.Attributes.VehiclesPerSecond = 0.2;
				city.Portals.Add(portal);
				
				var entryRoad = new Road(city);
				city.Roads.Add(entryRoad);

				var r7p1 = new Vector2(1000, 170);
				var r7p2 = new Vector2(1046, 512);
				var entry = RoadSeg.CreateStraight(city, r7p1, r7p2, roadAtts);
				entryRoad.Segments.Add(entry);

				// Generated vehicles enter on this segment, which runs from the portal to the hub
				// and crosses into the elbow road.
				portal.GeneratorOutput = entry;

				var entryToElbow = new CrossingInfo(city)
							{
								Src = entry, SrcFilter = new AllStraightFilter(),
								Dest = seg, MappingMethod = new ClampLeftMethod(),
							};
				entry.EndpointA = portal;
				entry.EndpointB = intersection;
				intersection.AssociateRoads(entryToElbow);
				var stage5 = new Stage();
				stage5.Add(entryToElbow, Priority.RightOfWay);
				intersection.Controller.Stages.Add(stage5);
			}
			
        	// The city is returned with every road, intersection, queued vehicle and the portal
        	// attached.
        	return city;
        }

        #endregion
    }
}
