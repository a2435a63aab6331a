/*
 * Lane filters for saved city data, each turned into the CityXaml_1_0_7 filter of the same name by
 * Upgrade. Most subclasses hold no data and upgrade to a fresh instance. LsIndexFilter holds a
 * list of lane indexes, and LeftNFilter and RightNFilter hold a direction and a count, which are
 * passed on.
 */
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    public abstract class LaneFilter
    {
        /// <summary>
        /// Builds a new CityXaml_1_0_7 filter from this one; each call returns a fresh object.
        /// </summary>
        internal abstract CityXaml_1_0_7.LaneFilter Upgrade();
    }

    public class LsIndexFilter : LaneFilter
    {
        /// <summary>
        /// Starts with an empty list, so Upgrade on a freshly made filter yields an empty index
        /// array.
        /// </summary>
        public LsIndexFilter()
        {
            this.Indexes = new List<int>();
        }

        public List<int> Indexes { get; set; }

        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            // ToArray copies the list, so later changes to Indexes do not reach the upgraded
            // filter.
            return new CityXaml_1_0_7.LsIndexFilter(Indexes.ToArray());
        }
    }

    public class AllFilter : LaneFilter
    {
        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.AllFilter();
        }
    }

    public class AllStraightFilter : LaneFilter
    {
        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.AllStraightFilter();
        }
    }

    public class AllLeftFilter : LaneFilter
    {
        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.AllLeftFilter();
        }
    }

    public class AllRightFilter : LaneFilter
    {
        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.AllRightFilter();
        }
    }

    public class LeftMostFilter : LaneFilter
    {
        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.LeftMostFilter();
        }
    }

    public class RightMostFilter : LaneFilter
    {
        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.RightMostFilter();
        }
    }

    public class LeftNFilter : LaneFilter
    {
        public LaneDirection Direction { get; set; }
        public int Count { get; set; }

        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            // The cast maps by underlying value. Both LaneDirection enums list Right, Straight,
            // Left, WithinIntersection in that order, so Left (2) becomes Left (2).
            return new CityXaml_1_0_7.LeftNFilter((CityXaml_1_0_7.LaneDirection)Direction, Count);
        }
    }

    public class RightNFilter : LaneFilter
    {
        public LaneDirection Direction { get; set; }
        public int Count { get; set; }

        internal override CityXaml_1_0_7.LaneFilter Upgrade()
        {
            return new CityXaml_1_0_7.RightNFilter((CityXaml_1_0_7.LaneDirection)Direction, Count);
        }
    }
}
