using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// A merge in progress: where two lanes meet and the vehicles just before and after this one.
    /// </summary>
    public class MergeInfo
    {
        public LaneSeg DestLs { get; set; }

        public Vector2 MergeCoord { get; set; }
        public LaneSeg MergeCoord_MyLs { get; set; }
        public LaneSeg MergeCoord_OtherLs { get; set; }

        public bool Passed { get; set; }

        public Vehicle BeforeMe { get; set; }
        public Vehicle AfterMe { get; set; }
        public double? BeforeMe_DistToMergeLocation { get; set; }
        public double? AfterMe_DistToMergeLocation { get; set; }
    }
}
