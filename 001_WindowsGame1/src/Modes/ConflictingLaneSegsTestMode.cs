/*
 * Debug mode that shows what conflicts with the hovered crossing inside its intersection. Hover
 * takes the first lane segment at each end of the crossing's first pair and asks
 * Intersection.GetConflictingLaneSegs for the conflicts. It then fills toDraw, which
 * ModeSpecificDraw paints. Holding either Control key picks the view. With Control, it shows the
 * conflicting lane segments in orange and their priors in purple. Without it, it shows the
 * conflicting crossings derived from them in pale violet red.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    public class ConflictingLaneSegsTestMode : GameMode
    {
        List<Tuple<RoadSeg, Color>> toDraw = new List<Tuple<RoadSeg, Color>>();

        public ConflictingLaneSegsTestMode() : base(null) { }
        public ConflictingLaneSegsTestMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            toDraw = new List<Tuple<RoadSeg, Color>>();
            if (!(City.ClosestHoveredObject is CrossingInfo c))
                return;
            var intsx = c.CrossingPairs[0].Item1.ParentRouter as Intersection;
            // Only LaneSegments[0] at each end is tested, so conflicts that involve other lanes of
            // the same crossing are not shown.
            var conflicts = Intersection.GetConflictingLaneSegs(intsx.Crossings, c.CrossingPairs[0].Item1.LaneSegments[0], c.CrossingPairs[0].Item2.LaneSegments[0]);
            foreach (var conflict in conflicts)
            {
                if (keys.Contains(Keys.LeftControl) || keys.Contains(Keys.RightControl))
                {
                    if (conflict.ConflictingLs != null)
                        toDraw.Add(new Tuple<RoadSeg, Color>(conflict.ConflictingLs.RoadSeg, Color.Orange));
                    foreach (var cls in conflict.ConflictingLsPriors)
                    {
                        if (cls != null)
                            toDraw.Add(new Tuple<RoadSeg, Color>(cls.RoadSeg, Color.Purple));
                    }
                }
                else
                {
                    // Derived from the whole conflict list, so the same set of segments is
                    // appended once for every conflict in the loop.
                    var conflictingCrossings = Intersection.GetConflictingCrossings(conflicts);
                    foreach (var crossing in conflictingCrossings)
                        foreach (var pair in crossing.CrossingPairs)
                            foreach (var seg in pair.Segments)
                                toDraw.Add(new Tuple<RoadSeg, Color>(seg, Color.PaleVioletRed));
                }

            }

        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            foreach(var entry in toDraw)
                entry.Item1.DrawHoveredOrSelected(vertices, entry.Item2);
        }
    }
}
