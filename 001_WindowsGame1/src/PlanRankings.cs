/*
 * Maps each lane segment to its ranking info, with no members of its own.
 */
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    public class PlanRankings : Dictionary<LaneSeg, RankingInfo>
    {
    }
}
