/*
 * Holds a reachability score and remaining distance for a lane segment, and maps them to a colour.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    public class RankingInfo
    {
        public static int DirectPath = 3;
        public static int IndirectPath = 2;
        public static int CanChangeLanesToDesiredPath = -1;
        public static int NoPath = int.MinValue;

        public RankingInfo() { }
        public RankingInfo(int reachability, double distAfterThisLs)
        {
            Reachability = reachability;
            DistAfterThisLs = distAfterThisLs;
        }
        public int Reachability { get; set; }
        public double DistAfterThisLs { get; set; }

        internal static Color GetColorForRanking(RankingInfo rankingInfo)
        {
            // Direct paths shade from green toward blue as DistAfterThisLs grows (500 gives
            // halfway). Negative scores shade from yellow toward red as they fall (-5 gives
            // halfway), so CanChangeLanesToDesiredPath at -1 stays close to yellow. Any other
            // score, such as 0, 1 or above 3, is purple.
            if (rankingInfo.Reachability == DirectPath) return Color.Lerp(Color.Green, Color.Blue, (float)(rankingInfo.DistAfterThisLs/1000d));
            else if (rankingInfo.Reachability == IndirectPath) return Color.LightGreen;
            else if (rankingInfo.Reachability < 0) return Color.Lerp(Color.Yellow, Color.Red, (-(float)rankingInfo.Reachability)/10f);
            else return Color.Purple;
        }
    }
}
