using System.ComponentModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// The portals where a vehicle enters and leaves. The rankings toward the exit are read from
    /// the exit portal, so they stay current after the roads are edited.
    /// </summary>
    public class TravelPlan
    {
        public TravelPlan()
        {
        }

        public TravelPlan(Vehicle v)
        {
            Vehicle = v;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Vehicle Vehicle { get; set; }
        public Portal Entry { get; set; }
        public Portal Exit { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlanRankings Rankings
        {
            get { return Exit?.Rankings; }
        }

        /// <summary>
        /// RankingInfo.NoPath when there are no rankings or the lane is not in them, so a lane
        /// the exit cannot be reached from ranks below every other.
        /// </summary>
        public int GetRankingReachabilityNonNull(LaneSeg ls)
        {
            var rankings = Rankings;
            RankingInfo info;
            if (rankings == null || ls == null || !rankings.TryGetValue(ls, out info))
            {
                return RankingInfo.NoPath;
            }
            return info.Reachability;
        }
    }
}
