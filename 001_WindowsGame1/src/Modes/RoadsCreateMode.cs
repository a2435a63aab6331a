/*
 * Provides the interactive mode for drawing roads one curved seg at a time. A first click creates
 * a road holding a zero-length seg. Hovers drag that seg's end and curvature point, and each later
 * click commits the end or the curvature. When a seg's start or end lands on an existing seg, that
 * seg is split around a new intersection and the new seg is joined to it. Each committed seg is
 * pushed to the city history with Redo/Undo lambdas that replay or reverse the splits. The shared
 * fields (state, the current road and seg, the latest split and the pending start join) tie Hover,
 * SingleClick and RightClick together, and End clears them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.MyUI;

namespace WindowsGame1.Modes
{
   public class RoadsCreateMode : GameMode
   {
      /// <summary>
      /// If we're currently creating a new road, this should specify what kind of adjustment was chosen (eg snap to 90 / 45 degrees).
      /// If none, this should be None.
      /// </summary>
      enum AdjustmentType
      {
         /// <summary>
         /// Chosen by getAdjustmentType from modifier keys: Shift gives RadiusOfPrevSeg, Control
         /// gives SnapTo90Or45Degrees, and Alt gives SnapCoord1ToExistingCoord2.
         /// </summary>
         RadiusOfPrevSeg, SnapTo90Or45Degrees, None, SnapCoord1ToExistingCoord2
      }

      /// <summary>
      /// A first click moves NotCreating to Coord1Done_AwaitingCoord2. The next click goes back to
      /// NotCreating when the end lands on an existing seg, and otherwise to
      /// Coord2Done_AwaitingCcp. The curvature click then leads to CcpDone_AwaitingCoord2, which
      /// Hover and SingleClick treat exactly like Coord1Done_AwaitingCoord2 for the road's next
      /// seg.
      /// </summary>
      enum RoadsAddState
      {
         NotCreating,
         Coord1Done_AwaitingCoord2,
         Coord2Done_AwaitingCcp,
         CcpDone_AwaitingCoord2
      }


      RoadsAddState state;
      /// <summary>
      /// Angle step for snapTo90Or45Degrees: multiples 0..7 of PI/4 give the eight directions 0,
      /// 45, ..., 315 degrees.
      /// </summary>
      double snapAmount = Math.PI / 4;
      /// <summary>
      /// Extra clearance added to half a pavement width wherever a seg is cut or pulled back around
      /// a crossing. For example, a pavement width of 8 gives a cut 14 on each side of the crossing
      /// point.
      /// </summary>
      double margin = 10;
      /// <summary>
      /// Largest LocationError from GetLaneAndDist that still counts as landing on an existing seg.
      /// </summary>
      float intersectWithExisting_locationErrorLimit = 15;
      /// <summary>
      /// Hits closer than this to either end of an existing lane seg are ignored, so no split is
      /// made right at a seg's end.
      /// </summary>
      float intersectWithExisting_discardEndsLength = 15;

      /// <summary>
      /// Both fields are non-null only while a road is being drawn. The seg is added to the road's
      /// Segments as soon as it is created, so it is part of the road while the user edits it.
      /// </summary>
      Road roadCurrentlyCreating;
      RoadSeg segCurrentlyCreating;
      /// <summary>
      /// Copied into every new seg this mode creates, including each follow-on seg.
      /// </summary>
      public RoadAttributes AttrDefault;

      /// <summary>
      /// Position on a seg we're currently trying to line up with. Does not include the location we're hovering over
      /// </summary>
      Vector2? drawSnapLocationExistingEndpoint;

      /// <summary>
      /// Raw cursor position recorded together with drawSnapLocationExistingEndpoint;
      /// ModeSpecificDraw uses it as the tail of the snap arrow.
      /// </summary>
      Vector2 drawSnapLocationHover;

      /// <summary>
      /// Set by getCcp. When true in Coord2Done_AwaitingCcp, Hover commits the computed curvature
      /// point at once instead of waiting for a curvature click.
      /// </summary>
      bool ccpAlreadySet;

      /// <summary>
      /// Set when the first click splits an existing seg: the piece before the cut and the
      /// intersection at its EndpointB. Hover uses them to join the new seg once it is long enough,
      /// then clears them.
      /// </summary>
      Intersection pendingSrcIntersection;
      RoadSeg pendingSrcSegment;

      /// <summary>
      /// Most recent split made by splitIntersectingRoadAndUpdateLocation. It is kept so that
      /// cancelling can reverse it and the next history action can redo or undo it together with
      /// the seg's own split.
      /// </summary>
      RoadSplit.StartOrEnd_YesSplitResult startOrEndSplit;




      /// <summary>
      /// Both constructors give the mode the same default road attributes; this one passes a null
      /// City to the base.
      /// </summary>
      public RoadsCreateMode() : base(null)
      {
         createAttrDefault();
      }


      public RoadsCreateMode(City c) : base(c)
      {
         createAttrDefault();
      }

      void createAttrDefault()
      {
         AttrDefault = new RoadAttributes();

         AttrDefault.LaneWidth = 3;
         AttrDefault.NumStraight = 2;
         AttrDefault.ShoulderWidthOuter = 1.2f;
         AttrDefault.ShoulderWidthInner = 0;
      }

      public override void End()
      {
         // Any uncommitted seg is dropped, and a road left with no segs is removed from the city
         // along with the split of the road it started on, as RightClick does.
         if (segCurrentlyCreating != null) roadCurrentlyCreating.Segments.Remove(segCurrentlyCreating);

         if (roadCurrentlyCreating != null && roadCurrentlyCreating.Segments.Count == 0)
         {
            City.Roads.Remove(roadCurrentlyCreating);
            startOrEndSplit?.ReverseChanges();
         }


         // Every creation field is reset so that Start can begin from NotCreating. The history
         // Undo lambdas call End then Start to drop whatever seg is half built when they run.
         segCurrentlyCreating = null;
         roadCurrentlyCreating = null;
         startOrEndSplit = null;
         pendingSrcIntersection = null;
         pendingSrcSegment = null;
         drawSnapLocationExistingEndpoint = null;
      }

      /// <summary>
      /// Only the state and snap arrow are reset here. The current road and seg are left as they
      /// are, which is why the Undo lambdas call End first.
      /// </summary>
      protected override void Start()
      {
         state = RoadsAddState.NotCreating;
         drawSnapLocationExistingEndpoint = null;
      }

      public override void Hover(Vector2 location, Keys[] keys)
      {

         // Cleared on every hover so the snap arrow shows only while an Alt snap actually finds an
         // endpoint.
         drawSnapLocationExistingEndpoint = null;
         AdjustmentType type = getAdjustmentType(keys);
         switch (state)
         {
            case RoadsAddState.NotCreating:
               // The snapped location is not used further here. The call is made only for its side
               // effect of setting the arrow fields that ModeSpecificDraw reads.
               if (type == AdjustmentType.SnapCoord1ToExistingCoord2)
                  location = adjustCoord1LocationToExistingEndpoints(location);
               return;

            case RoadsAddState.Coord1Done_AwaitingCoord2:
            case RoadsAddState.CcpDone_AwaitingCoord2:

               // A seg started on an existing seg first has coord1 on that seg's centre. Once the
               // new seg is longer than half the source pavement width plus margin plus 5, coord1
               // is moved along its first lane to that distance, clear of the cut, and the seg is
               // joined to the intersection. For example, with a pavement width of 8:
               // halfPavementWidth is 14, so the join happens when Length passes 19.
               if (pendingSrcSegment != null && pendingSrcIntersection != null)
               {
                  double halfPavementWidth = pendingSrcSegment.Attributes.PavementWidth / 2 + margin;
                  if (halfPavementWidth + 5 < segCurrentlyCreating.Length)
                  {
                     Vector2 newCoord1 = segCurrentlyCreating.LaneSegments[0].GetLocation(halfPavementWidth);

                     // Every edit of the seg in this class is bracketed by MoveStarted and
                     // MoveEnded in this same order.
                     segCurrentlyCreating.MoveStarted();
                     segCurrentlyCreating.UpdateCoord1(null, new EditPointEventArgs(newCoord1));
                     segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                     startCurrRoadSegAtPendingIntersection();

                     // Cleared so the join is done only once per started seg.
                     pendingSrcSegment = null;
                     pendingSrcIntersection = null;
                  }
               }


               LaneSeg foundLs;
               // foundLs is the previous seg's lane in the same road, if any; it drives both the
               // coord2 snap and the tangent used for the curvature point.
               location = adjustCoord2LocationIfAppropriate(type, location, keys, out foundLs);


               // Coord2 is updated before the curvature point because getCcp works from Coord1 and
               // the adjusted location.
               segCurrentlyCreating.MoveStarted();
               segCurrentlyCreating.UpdateCoord2(null, new EditPointEventArgs(location));
               segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));

               Vector2 adjustedCcp = getCcp(type, location, foundLs);
               segCurrentlyCreating.MoveStarted();
               segCurrentlyCreating.UpdateCurvature(null, new EditPointEventArgs(adjustedCcp));
               segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));

               break;

            case RoadsAddState.Coord2Done_AwaitingCcp:
               // With the curvature already fixed by a snap or tangent continuation, the curvature
               // step is completed by simulating a click at the current curvature point with no
               // keys. The road then moves on to its next seg without a third user click.
               if (ccpAlreadySet)
                  SingleClick(segCurrentlyCreating.CurvatureCtrlPt, new Keys[] { });
               else
               {
                  segCurrentlyCreating.MoveStarted();
                  segCurrentlyCreating.UpdateCurvature(null, new EditPointEventArgs(location));
                  segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));
               }

               break;
         }
      }



      /// <summary>
      /// Scans the Coord2 of every seg in every road except the one being drawn and keeps the
      /// nearest. The nearest one is used only if it is within 100 units (exactly 100 still snaps);
      /// otherwise the location is returned unchanged and no arrow is recorded.
      /// </summary>
      private Vector2 adjustCoord1LocationToExistingEndpoints(Vector2 location)
      {
         RoadSeg foundSeg = null;

         float shortestDist = float.MaxValue;
         foreach (RoadSeg rs in City.GetAllSegsInRoads())
         {
            if (rs == segCurrentlyCreating) continue;
            float dist = Vector2.Distance(rs.Coord2, location);
            if (dist < shortestDist)
            {
               shortestDist = dist;
               foundSeg = rs;
            }
         }

         if (foundSeg == null || shortestDist > 100) return location;
         else
         {
            drawSnapLocationExistingEndpoint = foundSeg.Coord2;
            drawSnapLocationHover = location;

            return foundSeg.Coord2;
         }
      }


      /// <summary>
      /// Checks run in order, so Shift takes precedence over Control, and Control over Alt. For
      /// example, Shift+Control yields RadiusOfPrevSeg.
      /// </summary>
      private AdjustmentType getAdjustmentType(Keys[] keys)
      {
         if (keys.Contains(Keys.RightShift) || keys.Contains(Keys.LeftShift))
            return AdjustmentType.RadiusOfPrevSeg;
         if (keys.Contains(Keys.LeftControl) || keys.Contains(Keys.RightControl))
            return AdjustmentType.SnapTo90Or45Degrees;
         if (keys.Contains(Keys.LeftAlt) || keys.Contains(Keys.RightAlt))
            return AdjustmentType.SnapCoord1ToExistingCoord2;

         return AdjustmentType.None;
      }

      /// <summary>
      /// Control with no previous seg gives the midpoint of coord1 and the location, a straight
      /// seg, for example (5,0) for (0,0) and (10,0), and marks it as set. With a previous seg, the
      /// point is rebuilt from coord1, that seg's end tangent and the location, so the road
      /// continues smoothly. If that point cannot be built, the midpoint is used and the user still
      /// has to click a curvature point.
      /// </summary>
      private Vector2 getCcp(AdjustmentType type, Vector2 location, LaneSeg foundLs)
      {
         if (type == AdjustmentType.SnapTo90Or45Degrees && foundLs == null)
         {
            ccpAlreadySet = true;
            return (segCurrentlyCreating.Coord1 + location) / 2;
         }

         Vector2 adjustedCcp = (segCurrentlyCreating.Coord1 + location) / 2;
         if (foundLs != null)
         {
            Vector2 tanEnd = foundLs.RoadSeg.TanEnd;
            Vector2? ccp = RoadSeg.GetCcpFromCoordsAndTanStart(segCurrentlyCreating.Coord1, tanEnd, location);

            if (ccp != null) { adjustedCcp = ccp.Value; ccpAlreadySet = true; }
            else
               ccpAlreadySet = false;
         }
         else
         {
            ccpAlreadySet = false;
         }

         return adjustedCcp;
      }



      /// <summary>
      /// Finds the first lane of the current seg with a predecessor lane whose seg is not owned by
      /// an Intersection, meaning the road's previous seg. The inner break exits only the PrevList
      /// loop, so the outer check stops the scan. With no current seg, the empty list leaves
      /// foundLs null.
      /// </summary>
      private Vector2 adjustCoord2LocationIfAppropriate(AdjustmentType type, Vector2 location, Keys[] keys, out LaneSeg foundLs)
      {
         Vector2 adjustedLocation = location;
         foundLs = null;
         
         foreach (LaneSeg ls in segCurrentlyCreating?.LaneSegments ?? new List<LaneSeg>())
         {
            foreach (LaneSeg prevLs in ls.PrevList)
            {
               if (!(prevLs.RoadSeg.ParentRouter is Intersection))
               {
                  foundLs = prevLs;
                  break;
               }
            }
            if (foundLs != null) break;
         }


         switch (type)
         {
            case AdjustmentType.RadiusOfPrevSeg:
               if (foundLs != null)
                  adjustedLocation = closestLocationOnSameRadiusSeg(location, foundLs.RoadSeg);
               break;

            // With a previous seg, the end is snapped relative to that seg's end; otherwise it is
            // snapped to 45-degree directions around coord1.
            case AdjustmentType.SnapTo90Or45Degrees:
               if (foundLs != null)
                  adjustedLocation = getEndAtRightAngle(location, foundLs.RoadSeg);
               else
                  adjustedLocation = snapTo90Or45Degrees(location, segCurrentlyCreating);
               break;
            // Alt only affects where coord1 is placed; coord2 is left as hovered.
            case AdjustmentType.SnapCoord1ToExistingCoord2:
               break;
            case AdjustmentType.None:
               break;

            // Reached only by a value outside the four declared ones.
            default:
               throw new ArgumentException("type");
         }

         return adjustedLocation;
      }

      /// <summary>
      /// For each of the four directions and their opposites, two candidates are tried. The first
      /// keeps the cursor's distance from the previous seg's end and lays it along the direction
      /// from that end. The second takes where the end normal meets the cursor's line along the
      /// direction, then offsets by that point's distance from the end. The candidate nearest the
      /// cursor wins. For example, end (0,0) and cursor (3,4): the diagonal gives about
      /// (3.54,3.54), 0.71 away, beating (0,5) at 3.16.
      /// </summary>
      private Vector2 getEndAtRightAngle(Vector2 location, RoadSeg prevSeg)
      {
         Vector2 pt1 = prevSeg.Coord2;
         Vector2 vec1 = prevSeg.Normal(prevSeg.Length);

         Vector2 pt2 = location;

         List<Vector2> dirs = get90And45DegreesDirections();

         Vector2 bestNewLocation = new Vector2();
         double shortestDist = double.MaxValue;

         //test snapping on perpendicular for each snap-able direction
         foreach (Vector2 dir in dirs)
         {
            // pt is null-checked below; only the distance-based candidates are tried when it is
            // null.
            Vector2? pt = MyMath.GetIntersectionOfLines(pt1, vec1, pt2, dir);

            float distBefore = Vector2.Distance(location, pt1);

            Vector2 newLocationA = pt1 + distBefore * dir;
            Vector2 newLocationB = pt1 - distBefore * dir;    //other direction

            float distToPtA = Vector2.Distance(newLocationA, location);
            float distToPtB = Vector2.Distance(newLocationB, location);

            if (distToPtA < shortestDist)
            {
               shortestDist = distToPtA;
               bestNewLocation = newLocationA;
            }
            if (distToPtB < shortestDist)
            {
               shortestDist = distToPtB;
               bestNewLocation = newLocationB;
            }


            if (pt != null)
            {
               float distAfter = Vector2.Distance(pt.Value, pt1);
               Vector2 newLocationFront = pt.Value + distAfter * dir;
               Vector2 newLocationBack = pt.Value - distAfter * dir;    //other direction is still allowed

               float distToPtFront = Vector2.Distance(location, newLocationFront);
               float distToPtBack = Vector2.Distance(location, newLocationBack);

               if (distToPtFront < shortestDist)
               {
                  shortestDist = distToPtFront;
                  bestNewLocation = newLocationFront;
               }
               if (distToPtBack < shortestDist)
               {
                  shortestDist = distToPtBack;
                  bestNewLocation = newLocationBack;
               }
            }

         }

         // The first pair of candidates sets shortestDist for any finite distance, so the cursor
         // location is returned only when every distance fails to compare, such as NaN.
         if (shortestDist < double.MaxValue)
            return bestNewLocation;
         else
            return location;
      }

      /// <summary>
      /// Only four unit vectors are built; callers also test each one negated to cover all eight
      /// 45-degree directions.
      /// </summary>
      private List<Vector2> get90And45DegreesDirections()
      {
         List<Vector2> dirs = new List<Vector2>();

         Vector2 a = new Vector2(1, 1);
         Vector2 b = new Vector2(1, -1);
         a.Normalize();
         b.Normalize();

         dirs.Add(new Vector2(0, 1));  //straight up
         dirs.Add(new Vector2(1, 0));  //straight right
         dirs.Add(a);                  //diag up
         dirs.Add(b);    //diag down

         return dirs;
      }

      /// <summary>
      /// Projects the cursor radially onto the previous seg's circle by intersecting it with the
      /// line through the centre and the cursor, then taking the hit nearest the cursor. For
      /// example, centre (0,0), radius 10 and cursor (3,4) give (6,8). With no hit, the cursor is
      /// returned.
      /// </summary>
      private Vector2 closestLocationOnSameRadiusSeg(Vector2 location, RoadSeg prevSeg)
      {
         IEnumerable<Vector2> intersections = MyMath.FindLineCircleIntersections(prevSeg.Center, (float)prevSeg.Radius, prevSeg.Center, location);
         var ordered = intersections.OrderBy(i => Vector2.Distance(i, location));
         if (ordered.Count() > 0)
            return ordered.First();
         else
            return location;
      }

      /// <summary>
      /// Keeps the cursor's distance from coord1 and tries the eight 45-degree directions,
      /// returning the one closest to the cursor. For example, coord1 (0,0) and cursor (10,1): dist
      /// is about 10.05, and direction 0 gives (10.05,0) with an error of about 1, which wins. The
      /// parameter hides the field of the same name.
      /// </summary>
      private Vector2 snapTo90Or45Degrees(Vector2 location, RoadSeg segCurrentlyCreating)
      {
         double dist = Vector2.Distance(segCurrentlyCreating.Coord1, location);

         Vector2 bestCoord2 = new Vector2();
         double bestError = double.MaxValue;
         //8 options: +-90, +-180, +-45, +-135
         for (int i = 0; i < 8; ++i)
         {
            float dx = (float)(dist * Math.Cos(i * snapAmount));
            float dy = (float)(dist * Math.Sin(i * snapAmount));

            Vector2 testCoord2 = segCurrentlyCreating.Coord1 + new Vector2(dx, dy);
            double errorBetweenIdealAndActual = Vector2.Distance(testCoord2, location);

            if (errorBetweenIdealAndActual < bestError)
            {
               bestError = errorBetweenIdealAndActual;
               bestCoord2 = testCoord2;
            }
         }
         return bestCoord2;
      }



      public override void SingleClick(Vector2 location, Keys[] keys)
      {
         drawSnapLocationExistingEndpoint = null;
         LaneSeg foundLs = null;
         AdjustmentType type = getAdjustmentType(keys);

         switch (state)
         {
            case RoadsAddState.NotCreating:

               if (type == AdjustmentType.SnapCoord1ToExistingCoord2)
                  location = adjustCoord1LocationToExistingEndpoints(location);

               // The road and a degenerate seg (coord1 = coord2 = curvature point) are added
               // before the split check, because the split code reads segCurrentlyCreating.
               roadCurrentlyCreating = new Road(City);
               City.Roads.Add(roadCurrentlyCreating);

               segCurrentlyCreating = new RoadSeg(City, location, location, location, AttrDefault);
               roadCurrentlyCreating.Segments.Add(segCurrentlyCreating);

               // At zero length pullBackEndFromOtherRs returns 0, so location stays at coord1 on
               // the existing seg's centre. The split is applied now, but the join to its
               // intersection waits for Hover.
               var startResult = splitIntersectingRoadAndUpdateLocation(ref location);
               if (startResult != null)
               {
                  pendingSrcSegment = startResult.otherRs_split1;
                  // If EndpointB is not an Intersection, the cast gives null and Hover never makes
                  // the join.
                  pendingSrcIntersection = pendingSrcSegment.EndpointB as Intersection;
               }


               state = RoadsAddState.Coord1Done_AwaitingCoord2;
               drawSnapLocationExistingEndpoint = null; //don't need it now we're officially snapping

               break;

            case RoadsAddState.Coord1Done_AwaitingCoord2:
            case RoadsAddState.CcpDone_AwaitingCoord2:


               location = adjustCoord2LocationIfAppropriate(type, location, keys, out foundLs);


               //commit coord2 and see if it intersects an existing road
               //but preserve the ccp in case it can't do the intersection
               segCurrentlyCreating.MoveStarted();
               segCurrentlyCreating.UpdateCoord2(null, new EditPointEventArgs(location));
               segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));

               // Holds the split from the road's first click, because the call below overwrites
               // startOrEndSplit with the split at this seg's end.
               var tempPrevSplit = startOrEndSplit;
               var startOrEndResult = splitIntersectingRoadAndUpdateLocation(ref location);

               if (startOrEndResult != null)
               {
                  //try to get back CCP (it might not be possible because we've shrunk the road too much)
                  Vector2 tanStart = segCurrentlyCreating.TanStart;
                  segCurrentlyCreating.MoveStarted();
                  segCurrentlyCreating.UpdateCoord2(null, new EditPointEventArgs(location));
                  segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                  Vector2? ccp = RoadSeg.GetCcpFromCoordsAndTanStart(segCurrentlyCreating.Coord1, tanStart, location);
                  if (ccp != null)
                  {
                     segCurrentlyCreating.MoveStarted();
                     segCurrentlyCreating.UpdateCurvature(null, new EditPointEventArgs(ccp.Value));
                     segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));
                  }


                  // The new seg ends at the new intersection with a yielding crossing into the far
                  // piece. Its lane mapping depends on which side of that piece the end is nearer.
                  segCurrentlyCreating.EndpointB = startOrEndResult.NewI;

                  CrossingInfo newCi = new CrossingInfo(City);
                  newCi.Src = segCurrentlyCreating;
                  newCi.Dest = startOrEndResult.otherRs_split2;
                  newCi.MappingMethod = getMappingMethodForNewRoadEnd(location, startOrEndResult.otherRs_split2);
                  startOrEndResult.NewI.AssociateRoads(newCi, Priority.Yield);

                  // The pieces of both splits and any segs fanning out from this seg's start are
                  // passed on, so the road split can account for them.
                  List<RoadSeg> splittingImpactedSegs = new List<RoadSeg>();
                  splittingImpactedSegs.Add(startOrEndResult.otherRs_split1);
                  splittingImpactedSegs.Add(startOrEndResult.otherRs_split2);
                  if (tempPrevSplit != null)
                  {
                     splittingImpactedSegs.Add(tempPrevSplit.otherRs_split1);
                     splittingImpactedSegs.Add(tempPrevSplit.otherRs_split2);
                  }
                  if (segCurrentlyCreating.EndpointA is SegFan)
                  {
                     foreach (RoadSeg rs in segCurrentlyCreating.EndpointA as SegFan)
                     {
                        splittingImpactedSegs.Add(rs);
                     }
                  }

                  var addAction = new HistoryAction();
                  addAction.Description = String.Format("Creating road seg, length {0}, starting at intersection", (int)segCurrentlyCreating.Length);

                  Road road = roadCurrentlyCreating;
                  var thisSplit = RoadSplit.SplitNewRoadInMiddleAtExistingRoads(road, segCurrentlyCreating, splittingImpactedSegs);
                  // At this point startOrEndSplit is the end split just made, so Redo reapplies
                  // start, seg and end splits in that order, and Undo reverses them in the
                  // opposite order.
                  var tempStartOrEndSplit = startOrEndSplit;

                  addAction.Redo = () =>
                  {
                     if (tempPrevSplit != null) tempPrevSplit.EffectuateChanges();
                     thisSplit.EffectuateChanges();
                     if (tempStartOrEndSplit != null) tempStartOrEndSplit.EffectuateChanges();  //undo and redo this too, otherwise you're left with lame elongated thin segments
                  };

                  addAction.Undo = () =>
                  {
                     thisSplit.ReverseChanges();
                     if (tempStartOrEndSplit != null) tempStartOrEndSplit.ReverseChanges();
                     if (tempPrevSplit != null) tempPrevSplit.ReverseChanges();

                     End();
                     Start();
                  };

                  City.History.UserTookAction(addAction);


                  // The fields are cleared without End so the committed road and splits stay in
                  // the city; landing on an existing seg finishes the road.
                  roadCurrentlyCreating = null;
                  segCurrentlyCreating = null;
                  startOrEndSplit = null;
                  state = RoadsAddState.NotCreating;
               }
               else
               {
                  // No existing seg was hit, so the next click sets the curvature point.
                  state = RoadsAddState.Coord2Done_AwaitingCcp;
               }
               break;

            case RoadsAddState.Coord2Done_AwaitingCcp:

               segCurrentlyCreating.MoveStarted();
               segCurrentlyCreating.UpdateCurvature(null, new EditPointEventArgs(location));
               segCurrentlyCreating.MoveEnded(null, new EditPointEndMoveEventArgs(false));

               // The next seg starts at this seg's coord2, with its end and curvature points taken
               // from its end tangent, so the road continues smoothly.
               Vector2 nextCoord2 = (segCurrentlyCreating.Coord2 + segCurrentlyCreating.TanEnd * .5f);
               // With Coord2 (10,0) and TanEnd (4,0), the next seg runs to (12,0) with its
               // curvature point at (11,0), halfway between its ends as getCcp also uses for a
               // straight seg.
               Vector2 ccp2 = segCurrentlyCreating.Coord2 + segCurrentlyCreating.TanEnd * .25f;


               // startOrEndSplit is non-null only for a road's first seg, because it is cleared
               // below once that seg is committed.
               List<RoadSeg> splittingImpactedSegs2 = new List<RoadSeg>();
               if (this.startOrEndSplit != null)
               {
                  splittingImpactedSegs2.Add(this.startOrEndSplit.otherRs_split1);
                  splittingImpactedSegs2.Add(this.startOrEndSplit.otherRs_split2);
               }
               if (segCurrentlyCreating.EndpointA is SegFan)
               {
                  foreach (RoadSeg rs in segCurrentlyCreating.EndpointA as SegFan)
                  {
                     splittingImpactedSegs2.Add(rs);
                  }
               }
               var addAction2 = new HistoryAction();
               addAction2.Description =
                  this.startOrEndSplit == null
                     ? String.Format("Creating RoadSeg, lengh {0}", (int)segCurrentlyCreating.Length)
                     : String.Format("Creating road seg, length {0}, starting at intersection", (int)segCurrentlyCreating.Length);

               Road road2 = roadCurrentlyCreating;
               var splitResult = RoadSplit.SplitNewRoadInMiddleAtExistingRoads(road2, segCurrentlyCreating, splittingImpactedSegs2);

               // Captured in a local because the field is cleared below while the lambdas run
               // later.
               var tempStartOrEndSplit2 = this.startOrEndSplit;
               addAction2.Redo = () =>
               {
                  splitResult.EffectuateChanges();
                  if (tempStartOrEndSplit2 != null) tempStartOrEndSplit2.EffectuateChanges();  //undo and redo this too, otherwise you're left with lame elongated thin segments
               };

               addAction2.Undo = () =>
               {
                  splitResult.ReverseChanges();
                  if (tempStartOrEndSplit2 != null) tempStartOrEndSplit2.ReverseChanges();

                  End();
                  Start();
               };


               City.History.UserTookAction(addAction2);

               // The committed seg stays in the road; the new seg starts at its Coord2 and becomes
               // the one Hover edits.
               segCurrentlyCreating = new RoadSeg(City, segCurrentlyCreating.Coord2, nextCoord2, ccp2, AttrDefault);
               roadCurrentlyCreating.Segments.Add(segCurrentlyCreating);

               // Cleared so later segs of the same road do not redo or undo the start split again.
               this.startOrEndSplit = null;
               state = RoadsAddState.CcpDone_AwaitingCoord2;
               break;
         }
      }


      /// <summary>
      /// Returns the first intersection in the city's list whose centre lies within 20 units of the
      /// location, or null if there is none; intersections with no centre are skipped.
      /// </summary>
      private Intersection nearbyExistingIntersection(Vector2 location)
      {
         foreach (Intersection i in City.Intersections)
         {
            Vector2? center = i.GetCenter();
            if (center != null)
            {
               if (Vector2.Distance(center.Value, location) < 20f)
               {
                  return i;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Requires both pending fields to be set, as Hover checks. It gives the existing road's cut
      /// piece right of way into the new seg at the intersection.
      /// </summary>
      private void startCurrRoadSegAtPendingIntersection()
      {
         segCurrentlyCreating.EndpointA = pendingSrcIntersection;

         CrossingInfo crossing = new CrossingInfo(City);
         crossing.Src = pendingSrcSegment;
         crossing.Dest = segCurrentlyCreating;
         setMappingMethodAndSrcFilterForNewRoadStart(crossing);

         Priority priority = Priority.RightOfWay;
         pendingSrcIntersection.AssociateRoads(crossing, priority);
      }


      /// <summary>
      /// Takes the first hit in City.Roads order, not the nearest. DistOnSeg is measured along a
      /// lane and rescaled to the seg's length. For example, 30 on a lane of curve-compensated
      /// length 60 on a seg of length 50 gives 25. A new pavement width of 8 with margin 10 then
      /// cuts at 11 and 39.
      /// </summary>
      private RoadSplit.StartOrEnd_YesSplitResult splitIntersectingRoadAndUpdateLocation(ref Vector2 location)
      {
         List<RoadSeg.LaneAndDistResult> otherRsIntersections = allEndCoordIntersectWithExistingSeg(location, intersectWithExisting_locationErrorLimit, intersectWithExisting_discardEndsLength);

         if (otherRsIntersections.Count == 0) return null;

         RoadSeg.LaneAndDistResult bestIntersection = otherRsIntersections.First();
         RoadSeg otherRs = bestIntersection.LaneSegment.RoadSeg;
         Road otherRoad = otherRs.ParentRouter as Road;

         float pavementWidthOfNewRs = segCurrentlyCreating.Attributes.PavementWidth;

         double distOnOtherRs = bestIntersection.DistOnSeg * (otherRs.Length / bestIntersection.LaneSegment.CurveCompensatedLength);
         double distOnOtherRs_firstSplit = distOnOtherRs - (pavementWidthOfNewRs / 2 + margin);
         double distOnOtherRs_secondSplit = distOnOtherRs + (pavementWidthOfNewRs / 2 + margin);
         Vector2 locationOfSegBeforeSplit = otherRs.BasicLocation(distOnOtherRs_firstSplit);
         Vector2 locationOfSegAfterSplit = otherRs.BasicLocation(distOnOtherRs_secondSplit);


         // Moves the new seg's end back along itself until its outer lanes clear the crossed seg's
         // outer lanes; the caller's location is updated through ref.
         double distOnNewRs = pullBackEndFromOtherRs(segCurrentlyCreating, otherRs);
         location = segCurrentlyCreating.BasicLocation(distOnNewRs);


         // The two pieces keep the original seg's outer endpoints and end tangents and take the
         // original tangent at each cut, so their shape follows the old seg.
         RoadSeg otherRs_split1 = new RoadSeg(City, otherRs.Coord1, locationOfSegBeforeSplit, otherRs.TanStart,
            otherRs.Tan(distOnOtherRs_firstSplit), otherRs.Attributes);
         RoadSeg otherRs_split2 = new RoadSeg(City, locationOfSegAfterSplit, otherRs.Coord2,
            otherRs.Tan(distOnOtherRs_secondSplit), otherRs.TanEnd, otherRs.Attributes);

         // The crossed road continues through the new intersection from the first piece to the
         // second, with right of way.
         Intersection newI = new Intersection(City);


         CrossingInfo newCi = new CrossingInfo(City);
         newCi.Src = otherRs_split1;
         newCi.Dest = otherRs_split2;
         newCi.MappingMethod = new ClampLeftMethod();
         newI.AssociateRoads(newCi, Priority.RightOfWay);

         RoadSplit.StartOrEnd_YesSplitResult result = new RoadSplit.StartOrEnd_YesSplitResult();
         result.otherRoad = otherRoad;
         result.otherRs = otherRs;
         result.otherRs_split1 = otherRs_split1;
         result.otherRs_split2 = otherRs_split2;
         result.NewI = newI;

         // The split is applied immediately and remembered so it can be reversed on cancel or
         // replayed by the history action.
         result.EffectuateChanges();
         startOrEndSplit = result;
         return result;
      }

      /// <summary>
      /// Steps back one unit at a time from the full length until isFarEnough holds, so the cost
      /// grows with length. For example, length 0.5 fails once, drops to -0.5, stops and is clamped
      /// to 0. A zero-length seg returns 0 at once. NaN also yields 0.
      /// </summary>
      private double pullBackEndFromOtherRs(RoadSeg segCurrentlyCreating, RoadSeg otherRs)
      {
         double distOnNew = segCurrentlyCreating.Length;
         while (!isFarEnough(distOnNew, segCurrentlyCreating, otherRs) && distOnNew > 0 && !double.IsNaN(distOnNew))
         {
            --distOnNew;
         }

         if (distOnNew < 0 || double.IsNaN(distOnNew)) distOnNew = 0;

         return distOnNew;
      }

      /// <summary>
      /// Takes the first and last lanes of the new seg by list position, each evaluated at
      /// distOnNew rescaled to that lane's own length. Each of those points is measured to its
      /// closest point on the first and last lanes of the other seg. All four distances must be at
      /// least 5.
      /// </summary>
      private bool isFarEnough(double distOnNew, RoadSeg newRs, RoadSeg otherRs)
      {
         int newLsIndexMin = 0;
         int newLsIndexMax = newRs.LaneSegments.Count - 1;
         int otherLsIndexMin = 0;
         int otherLsIndexMax = otherRs.LaneSegments.Count - 1;

         Vector2 newLsMinLocation = newRs.LaneSegments[newLsIndexMin].GetLocation(distOnNew * (newRs.LaneSegments[newLsIndexMin].CurveCompensatedLength / newRs.Length));
         Vector2 newLsMaxLocation = newRs.LaneSegments[newLsIndexMax].GetLocation(distOnNew * (newRs.LaneSegments[newLsIndexMax].CurveCompensatedLength / newRs.Length));

         float safetyMargin = 5;
         Vector2 closestMinMinLocation = otherRs.LaneSegments[otherLsIndexMin].LocationWrtSpecifiedLs(newLsMinLocation).ClosestLocationOnSpecifiedSeg;
         Vector2 closestMinMaxLocation = otherRs.LaneSegments[otherLsIndexMin].LocationWrtSpecifiedLs(newLsMaxLocation).ClosestLocationOnSpecifiedSeg;
         Vector2 closestMaxMinLocation = otherRs.LaneSegments[otherLsIndexMax].LocationWrtSpecifiedLs(newLsMinLocation).ClosestLocationOnSpecifiedSeg;
         Vector2 closestMaxMaxLocation = otherRs.LaneSegments[otherLsIndexMax].LocationWrtSpecifiedLs(newLsMaxLocation).ClosestLocationOnSpecifiedSeg;

         float minMinDist = Vector2.Distance(newLsMinLocation, closestMinMinLocation);
         float minMaxDist = Vector2.Distance(newLsMinLocation, closestMaxMinLocation);
         float maxMinDist = Vector2.Distance(newLsMaxLocation, closestMinMaxLocation);
         float maxMaxDist = Vector2.Distance(newLsMaxLocation, closestMaxMaxLocation);


         bool farEnough = minMinDist >= safetyMargin &&
                          minMaxDist >= safetyMargin &&
                          maxMinDist >= safetyMargin &&
                          maxMaxDist >= safetyMargin;

         return farEnough;
      }







      /// <summary>
      /// A single-lane destination always clamps left. Otherwise, the end location is compared with
      /// the start corners of the lowest- and highest-Index lanes. Left is chosen only when the
      /// lowest-Index lane is strictly nearer, so a tie clamps right.
      /// </summary>
      private LaneMappingMethod getMappingMethodForNewRoadEnd(Vector2 location, RoadSeg destSeg)
      {
         if (destSeg.LaneSegments.Count == 1)
            return new ClampLeftMethod();

         int indexMin = destSeg.LaneSegments.Min(ls => ls.Index);
         int indexMax = destSeg.LaneSegments.Max(ls => ls.Index);

         LaneSeg minLs = destSeg.LaneSegments.First(ls => ls.Index == indexMin);
         LaneSeg maxLs = destSeg.LaneSegments.First(ls => ls.Index == indexMax);

         Vector2 minCorner = minLs.StartCorner();
         Vector2 maxCorner = maxLs.StartCorner();

         float distToMin = Vector2.Distance(location, minCorner);
         float distToMax = Vector2.Distance(location, maxCorner);

         if (distToMin < distToMax) return new ClampLeftMethod();
         return new ClampRightMethod();
      }


      /// <summary>
      /// Finds the through crossing whose Src is pendingSrcSegment to get the seg it leads to;
      /// First throws if there is none. For each of the two segs, the gap between the distances
      /// from the new seg's Coord2 to its outer lanes' start corners stands in for width. The seg
      /// with the larger gap decides whether the new road leaves from the lowest-Index side (left)
      /// or the other side (right). The filter passes all lanes of that side if any exist,
      /// otherwise only the outermost lane.
      /// </summary>
      private void setMappingMethodAndSrcFilterForNewRoadStart(CrossingInfo crossing)
      {
         RoadSeg destOfExisting = (pendingSrcSegment.EndpointB as Intersection).Crossings.First(cr => cr.Src == pendingSrcSegment).Dest;

         int indexMinSrc = pendingSrcSegment.LaneSegments.Min(ls => ls.Index);
         int indexMaxSrc = pendingSrcSegment.LaneSegments.Max(ls => ls.Index);
         int indexMinDest = destOfExisting.LaneSegments.Min(ls => ls.Index);
         int indexMaxDest = destOfExisting.LaneSegments.Max(ls => ls.Index);

         LaneSeg lsMinSrc = pendingSrcSegment.LaneSegments.First(ls => ls.Index == indexMinSrc);
         LaneSeg lsMaxSrc = pendingSrcSegment.LaneSegments.First(ls => ls.Index == indexMaxSrc);
         float dist1MinToCoord2 = Vector2.Distance(segCurrentlyCreating.Coord2, lsMinSrc.StartCorner());
         float dist1MaxToCoord2 = Vector2.Distance(segCurrentlyCreating.Coord2, lsMaxSrc.StartCorner());
         LaneSeg lsMinDest = destOfExisting.LaneSegments.First(ls => ls.Index == indexMinDest);
         LaneSeg lsMaxDest = destOfExisting.LaneSegments.First(ls => ls.Index == indexMaxDest);
         float dist2MinToCoord2 = Vector2.Distance(segCurrentlyCreating.Coord2, lsMinDest.StartCorner());
         float dist2MaxToCoord2 = Vector2.Distance(segCurrentlyCreating.Coord2, lsMaxDest.StartCorner());




         double widthOfSrcSeg = Math.Abs(dist1MaxToCoord2 - dist1MinToCoord2);
         double widthOfDestSeg = Math.Abs(dist2MaxToCoord2 - dist2MinToCoord2);

         bool widthOfSrcSegLarger = widthOfSrcSeg > widthOfDestSeg;
         if ((widthOfSrcSegLarger && dist1MinToCoord2 < dist1MaxToCoord2) ||
            (!widthOfSrcSegLarger && dist2MinToCoord2 < dist2MaxToCoord2))
         {
            crossing.MappingMethod = new ClampLeftMethod();

            if (pendingSrcSegment.Attributes.NumLeft > 0)
               crossing.SrcFilter = new AllLeftFilter();
            else
               crossing.SrcFilter = new LeftMostFilter();
         }
         else
         {
            crossing.MappingMethod = new ClampRightMethod();
            if (pendingSrcSegment.Attributes.NumRight > 0)
               crossing.SrcFilter = new AllRightFilter();
            else
               crossing.SrcFilter = new RightMostFilter();
         }
      }


      /// <summary>
      /// Drops only the seg being drawn; segs already committed in history stay.
      /// </summary>
      public override void RightClick(Vector2 location, Keys[] keys)
      {
         if (roadCurrentlyCreating == null) return;

         roadCurrentlyCreating.Segments.Remove(segCurrentlyCreating);


         // When the dropped seg was the road's only one, its start crossings, the road itself and
         // the start split are all undone.
         if (roadCurrentlyCreating.Segments.Count == 0)
         {
            if (segCurrentlyCreating.EndpointA != null)
            {
               if (segCurrentlyCreating.EndpointA is Intersection)
               {
                  Intersection startI = segCurrentlyCreating.EndpointA as Intersection;
                  foreach (CrossingInfo c in startI.Crossings.Where(cr => cr.Dest == segCurrentlyCreating).ToList())
                  {
                     startI.Crossings.Remove(c);
                  }
               }
            }

            City.Roads.Remove(roadCurrentlyCreating);

            if (startOrEndSplit != null)
            {
               startOrEndSplit.ReverseChanges();
               startOrEndSplit = null;
            }
         }
         else
         {
            // Otherwise, any earlier seg of the road with a lane leading into the dropped seg has
            // it removed from a SegFan at its end.
            foreach (RoadSeg rs in roadCurrentlyCreating.Segments.Where(rs => rs.LaneSegments.Where(ls => ls.NextList.Where(ls2 => ls2.RoadSeg == segCurrentlyCreating).Count() > 0).Count() > 0))
            {
               if (rs.EndpointB is SegFan)
                  (rs.EndpointB as SegFan).Remove(segCurrentlyCreating);
            }
         }
         roadCurrentlyCreating = null;

         // The dropped seg is reported to the city's change list, redraw and UI tree so it
         // disappears from each.
         City.RoadChanges.RemovedRoadSegs.Add(segCurrentlyCreating);
         City.ReportRequiresUndraw(segCurrentlyCreating);
         MyUIManager.Instance?.TreeRemove(segCurrentlyCreating);
         segCurrentlyCreating = null;
         pendingSrcIntersection = null;
         pendingSrcSegment = null;
         state = RoadsAddState.NotCreating;
      }



      /// <summary>
      /// Draws the Alt snap arrow. While D is held and the current seg is at least 10 long, it also
      /// draws each period returned by GetCombinedClearPeriods over the existing segs, green if
      /// clear and red if not.
      /// </summary>
      public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
      {
         if (drawSnapLocationExistingEndpoint != null)
         {
            Vector2 drawSnapLocation = drawSnapLocationExistingEndpoint.Value;
            Vector2 location = drawSnapLocationHover;

            vertices.Add(ShapeHelper.Arrow(drawSnapLocation, location, null, Color.HotPink, 1f, 2f));
         }

         if (segCurrentlyCreating != null)
         {
            HashSet<RoadSeg> preventRecursion = new HashSet<RoadSeg>();

            if (keys.Contains(Keys.D) && segCurrentlyCreating.Length >= 10)
            {
               var splittingDistances = RoadSplit.GetCombinedClearPeriods(segCurrentlyCreating, null, preventRecursion);

               foreach (var seg in splittingDistances.Existing)
               {
                  RoadSeg rs = seg.Key;
                  List<RoadSplit.Period> series = seg.Value;

                  foreach (RoadSplit.Period p in series)
                  {
                     CircularArc fakeBigArc = new CircularArc();
                     fakeBigArc.Coord1 = rs.BasicLocation(p.Start);
                     fakeBigArc.Coord2 = rs.BasicLocation(p.End);
                     Vector2? intersection =
                         MyMath.GetIntersectionOfLines(fakeBigArc.Coord1, rs.Tan(p.Start), fakeBigArc.Coord2, rs.Tan(p.End));
                     // The arc's curvature point is where the seg's tangents at the period ends
                     // meet, or the midpoint of the ends when they do not meet.
                     fakeBigArc.CurvatureCtrlPt = intersection != null ? intersection.Value : (fakeBigArc.Coord1 + fakeBigArc.Coord2) / 2;
                     RenderingGeometry geom = fakeBigArc.GetRenderingGeom();

                     // This seg is built with a null City from the arc's rendering geometry and is
                     // only drawn.
                     RoadSeg fakeBigSeg = new RoadSeg((City)null, geom.Center, geom.Radius, geom.StartAngle, geom.EndAngle, rs.Attributes);
                     Color color = p.IsClear ? Color.Green : Color.Red;
                     fakeBigSeg.DrawHoveredOrSelected(vertices, color);
                  }
               }
            }

         }
      }




      /// <summary>
      /// Collects points where the new seg's first lane centre line crosses the first lane of any
      /// seg an intersection draws, filtered like the other searches below.
      /// </summary>
      private List<RoadSeg.LaneAndDistResult> allIntersectWithExistingIntersection(Vector2 location1, float errorLimit, float discardEndsLength)
      {
         List<RoadSeg.LaneAndDistResult> ret = new List<RoadSeg.LaneAndDistResult>();

         foreach (Intersection i in City.Intersections)
         {
            foreach (RoadSeg rs in i.SegmentsToDraw)
            {
               List<Vector2> intersections = LaneSeg.GetLsLsCenterlineIntersections(segCurrentlyCreating.LaneSegments[0], rs.LaneSegments[0]);
               foreach (Vector2 v in intersections)
               {
                  RoadSeg.LaneAndDistResult res = rs.GetLaneAndDist(v);

                  //not if too near either end of the segment
                  if (res == null) continue;
                  // For example, with a lane of curve-compensated length 100 and discardEndsLength
                  // 15, only hits between 15 and 85 are kept.
                  if (res.DistOnSeg < discardEndsLength) continue;
                  if (res.DistOnSeg > res.LaneSegment.CurveCompensatedLength - discardEndsLength) continue;
                  if (res != null && res.LocationError < errorLimit) ret.Add(res);
               }
            }
         }

         return ret;
      }


      /// <summary>
      /// Same crossing search as above, but over every seg of every road except the one being
      /// drawn.
      /// </summary>
      private List<RoadSeg.LaneAndDistResult> allIntersectWithExistingSeg_NewImpl(Vector2 location1, float errorLimit, float discardEndsLength)
      {
         List<RoadSeg.LaneAndDistResult> ret = new List<RoadSeg.LaneAndDistResult>();

         foreach (Road road in City.Roads)
         {
            foreach (RoadSeg rs in road.Segments)
            {
               if (rs == segCurrentlyCreating) continue;

               List<Vector2> intersections = LaneSeg.GetLsLsCenterlineIntersections(segCurrentlyCreating.LaneSegments[0], rs.LaneSegments[0]);
               foreach (Vector2 v in intersections)
               {
                  RoadSeg.LaneAndDistResult res = rs.GetLaneAndDist(v);

                  //not if too near either end of the segment
                  if (res == null) continue;
                  if (res.DistOnSeg < discardEndsLength) continue;
                  if (res.DistOnSeg > res.LaneSegment.CurveCompensatedLength - discardEndsLength) continue;
                  if (res != null && res.LocationError < errorLimit) ret.Add(res);
               }
            }
         }

         return ret;
      }



      /// <summary>
      /// Unlike the two searches above, this one tests only the given point against each seg, not
      /// centre-line crossings. Results follow City.Roads then Segments order.
      /// </summary>
      private List<RoadSeg.LaneAndDistResult> allEndCoordIntersectWithExistingSeg(Vector2 location, float errorLimit, float discardEndsLength)
      {
         List<RoadSeg.LaneAndDistResult> ret = new List<RoadSeg.LaneAndDistResult>();

         foreach (Road road in City.Roads)
         {
            foreach (RoadSeg rs in road.Segments)
            {
               if (rs == segCurrentlyCreating) continue;


               RoadSeg.LaneAndDistResult res = rs.GetLaneAndDist(location);

               //not if too near either end of the segment
               if (res == null) continue;
               if (res.DistOnSeg < discardEndsLength) continue;
               if (res.DistOnSeg > res.LaneSegment.CurveCompensatedLength - discardEndsLength) continue;
               if (res != null && res.LocationError < errorLimit) ret.Add(res);

            }
         }

         return ret;
      }



      /// <summary>
      /// This mode offers no context items; yield break returns an empty sequence.
      /// </summary>
      public override IEnumerable<IContextItem> ContextItems
      {
         get
         {
            yield break;
         }
      }
   }
}
