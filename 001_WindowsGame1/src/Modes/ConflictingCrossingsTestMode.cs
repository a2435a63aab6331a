/*
 * Debug mode that highlights every crossing of the hovered crossing's intersection that
 * Intersection.GetConflictingCrossings reports as conflicting. Hover stores the result in toDraw,
 * and ModeSpecificDraw paints each stored road segment in its colour, so drawing always shows the
 * latest Hover.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    public class ConflictingCrossingsTestMode : GameMode
    {
        List<Tuple<RoadSeg, Color>> toDraw = new List<Tuple<RoadSeg, Color>>();

        public ConflictingCrossingsTestMode() : base(null) { }
        public ConflictingCrossingsTestMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            // Rebuilt on every hover, so the previous highlight goes away once the hovered object
            // is no longer a crossing.
            toDraw = new List<Tuple<RoadSeg, Color>>();
            if (!(City.ClosestHoveredObject is CrossingInfo c))
                return;
            // The intersection comes from the first crossing pair, so the hovered crossing needs
            // at least one pair whose first element's ParentRouter is an Intersection.
            var intsx = c.CrossingPairs[0].Item1.ParentRouter as Intersection;
            var conflicts = Intersection.GetConflictingCrossings(intsx.Crossings, c);
            foreach (var crossing in conflicts)
                foreach (var pair in crossing.CrossingPairs)
                    foreach (var seg in pair.Segments)
                        toDraw.Add(new Tuple<RoadSeg, Color>(seg, Color.PaleVioletRed));
        }
        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            foreach (var entry in toDraw)
                entry.Item1.DrawHoveredOrSelected(vertices, entry.Item2);
        }
    }
}
