/*
 * Holds the state of one vehicle's merge: its destination lane, the coordinate where its lane
 * meets another, and the vehicles just before and after it there.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class MergeInfo
    {
        public LaneSeg DestLs { get; set; }

        public Vector2 MergeCoord { get; set; }
        public LaneSeg MergeCoord_MyLs { get; set; }
        public LaneSeg MergeCoord_OtherLs { get; set; }

        /// <summary>
        /// Recomputed on every read by locating MergeCoord on the lane's road segment, so
        /// MergeCoord and the lane must be set first.
        /// </summary>
        public double MergeCoord_DistOnMyLs { get { return MergeCoord_MyLs.RoadSeg.GetLaneAndDist(MergeCoord).DistOnSeg; } }
        public double MergeCoord_DistOnOtherLs { get { return MergeCoord_OtherLs.RoadSeg.GetLaneAndDist(MergeCoord).DistOnSeg; } }
        public List<Vehicle> ClosestVehiclesApproachingLsi = new List<Vehicle>();
        public bool Passed { get; set; }

        public Vehicle BeforeMe { get; set; }
        public Vehicle AfterMe { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public double? BeforeMe_DistToMergeLocation { get; set; }
        public double? AfterMe_DistToMergeLocation { get; set; }
    }
}
