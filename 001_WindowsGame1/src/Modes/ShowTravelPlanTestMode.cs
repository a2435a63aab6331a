/*
 * Draws the plan rankings of one chosen object as coloured arcs over the lane segments they name.
 * Selected vehicles come first, then the vehicle under the cursor, then the portal under the
 * cursor. A click only ever sets IsSelected on a vehicle and never clears it, so selections add
 * up.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;
using Keys = Microsoft.Xna.Framework.Input.Keys;


namespace WindowsGame1.Modes
{
    public class ShowTravelPlanTestMode : GameMode
    {
        #region constructors
        Vector2 hoverLocation;
        public ShowTravelPlanTestMode() : base(null) { }
        public ShowTravelPlanTestMode(City c) : base(c) { }
        #endregion

        public override void Hover(Vector2 location, Keys[] keys)
        {
            hoverLocation = location;
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            if (City.ClosestHoveredObject is Vehicle)
            {
                City.ClosestHoveredObject.IsSelected = true;
            }
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            bool foundRankings = false;
            Vehicle hoveredVehicle = null;

            // Gives the hovered portal, or null when the hovered object is not a portal.
            var portal = City.Portals.FirstOrDefault(p => p == City.ClosestHoveredObject);

            var segs = City.GetAllDrawableRoadSegs();

            foreach (var rs in segs)
            {
                foreach(var ls in rs.LaneSegments)
                {
                    foreach(var veh in ls.Queue)
                    {
                        if (veh.IsSelected)
                        {
                            // Every selected vehicle is drawn, not just the first. A null plan
                            // passes null, which draws nothing but still sets foundRankings, so
                            // hover fallbacks stay hidden.
                            showPlanRankings(veh.State.Plan?.Rankings, vertices);
                            foundRankings = true;
                        }
                        else if (!foundRankings && veh == City.ClosestHoveredObject)
                        {
                            // Only kept while no selected vehicle has been met. A selection found
                            // later still wins through the check below.
                            hoveredVehicle = veh;
                        }
                    }
                }
            }

            if (!foundRankings)
            {
                if (hoveredVehicle != null)
                {
                    showPlanRankings(hoveredVehicle.State.Plan?.Rankings, vertices);
                }
                else if (portal != null)
                {
                    showPlanRankings(portal.Rankings, vertices);
                }
            }
        }

        /// <summary>Display the plan rankings as colored arcs.</summary>
        void showPlanRankings(PlanRankings rankings, VertexManager vertices)
        {
            if (rankings == null)
                return;

            foreach (var entry in rankings)
            {
                LaneSeg ls = entry.Key;
                RankingInfo rankingInfo = entry.Value;
                drawPlanLine(vertices, rankingInfo, ls);
            }
        }

        protected void drawPlanLine(VertexManager vertices, RankingInfo rankingInfo, LaneSeg ls)
        {
            Color color = RankingInfo.GetColorForRanking(rankingInfo);
            float p = ls.Center;

            RoadSeg rs = ls.RoadSeg;
            // Half a unit narrower than the lane, which leaves a gap between neighbouring arcs.
            float width = rs.Attributes.LaneWidth - 0.5f;
            // Moves the arc to the lane's centre line. For example, Radius 100, Direction 1,
            // Center 3 and LaneWidth 4 give width 3.5 and r = 100 − 3 + 1.75 = 98.75.
            double r = rs.Radius - rs.Direction * p + width / 2;

            vertices.Add(ShapeHelper.Arc(rs.Center, r, rs.StartAngle, rs.EndAngle,
                color, width, 0.4f));
        }
    }
}
