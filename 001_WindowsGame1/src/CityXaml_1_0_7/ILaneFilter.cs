/*
 * Lane filters pick a subset of lane segments from a list by explicit index, by turn direction, or
 * by position at the low or high index edge. A caller gets a filter, either directly or through
 * GetAll for a direction, and calls ApplyFilter on it. Every result except AllFilter's is a
 * deferred LINQ query over the passed list, so it is evaluated against the list's contents at
 * enumeration time. Equality is by value: two filters of the same type are equal when their
 * parameters match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsGame1.CityXaml_1_0_7
{
    public abstract class LaneFilter
    {
        public abstract IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs);

        /// <summary>
        /// Maps a direction to its matching All*Filter. Any value other than Left, Straight or
        /// Right throws an ArgumentException naming the dir parameter.
        /// </summary>
        public static LaneFilter GetAll(LaneDirection dir)
        {
            if (dir == LaneDirection.Left)
            {
                return new AllLeftFilter();
            }
            else if (dir == LaneDirection.Straight)
            {
                return new AllStraightFilter();
            }
            else if (dir == LaneDirection.Right)
            {
                return new AllRightFilter();
            }
            else
            {
                throw new ArgumentException(null, nameof(dir));
            }
        }
    }

    public class LsIndexFilter : LaneFilter
    {
        public LsIndexFilter()
        {
            Indexes = new List<int>();
        }

        /// <summary>
        /// Copies the given indexes into a new list, so later changes to the caller's array do not
        /// affect the filter.
        /// </summary>
        public LsIndexFilter(params int[] indexes)
        {
            Indexes = new List<int>();
            foreach (int i in indexes)
                Indexes.Add(i);
        }

        public List<int> Indexes { get; set; }

        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            // Keeps segments whose Index appears in Indexes. The query is deferred, so edits to
            // Indexes made before enumeration change the result.
            return laneSegs.Where(ls => Indexes.Contains(ls.Index));
        }

        public override bool Equals(object obj)
        {
            if (obj is LsIndexFilter)
            {
                LsIndexFilter f = obj as LsIndexFilter;
                // Compares the index lists in order and with duplicates, so filters built from
                // (1,2) and (2,1) are not equal.
                return Indexes.SequenceEqual(f.Indexes);
            }
            else
                return base.Equals(obj);
        }
        public override string ToString()
        {
            return "LsIndexFilter " + String.Join(",", Indexes);
        }
    }

    public class AllFilter : LaneFilter
    {
        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            // Returns the list itself rather than a new sequence, so the caller sees any later
            // changes to it.
            return laneSegs;
        }

        public override bool Equals(object obj)
        {
            // Instances carry no parameters, so any two AllFilters are equal. Objects of other
            // types fall back to reference equality and compare unequal.
            if (obj is AllFilter)
                return true;
            else
                return base.Equals(obj);
        }
    }

    public class AllStraightFilter : LaneFilter
    {
        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            return laneSegs.Where(ls => ls.Info.Direction == LaneDirection.Straight);
        }

        public override bool Equals(object obj)
        {
            if (obj is AllStraightFilter)
                return true;
            else
                return base.Equals(obj);
        }
    }

    public class AllLeftFilter : LaneFilter
    {
        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            return laneSegs.Where(ls => ls.Info.Direction == LaneDirection.Left);
        }

        public override bool Equals(object obj)
        {
            if (obj is AllLeftFilter)
                return true;
            else
                return base.Equals(obj);
        }
    }

    public class AllRightFilter : LaneFilter
    {
        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            return laneSegs.Where(ls => ls.Info.Direction == LaneDirection.Right);
        }

        public override bool Equals(object obj)
        {
            if (obj is AllRightFilter)
                return true;
            else
                return base.Equals(obj);
        }
    }

    public class LeftMostFilter : LaneFilter
    {
        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            if (laneSegs.Count == 0)
            {
                return new LaneSeg[] { };
            }
            // Keeps the lane at Index 0 whatever its direction. If no lane has index 0, the result
            // is empty.
            return laneSegs.Where(ls => ls.Index == 0);
        }

        public override bool Equals(object obj)
        {
            if (obj is LeftMostFilter)
                return true;
            else
                return base.Equals(obj);
        }
    }

    public class RightMostFilter : LaneFilter
    {
        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            // Checked first because Max throws on an empty sequence.
            if (laneSegs.Count == 0)
            {
                return new LaneSeg[] { };
            }

            // Keeps every lane that shares the highest Index, regardless of direction; for
            // example, indexes 0, 1 and 2 yield only lane 2.
            int maxIndex = laneSegs.Max(ls => ls.Index);
            return laneSegs.Where(ls => ls.Index == maxIndex);
        }

        public override bool Equals(object obj)
        {
            if (obj is RightMostFilter)
                return true;
            else
                return base.Equals(obj);
        }
    }

    public class LeftNFilter : LaneFilter
    {
        public LeftNFilter()
        {

        }

        public LeftNFilter(LaneDirection direction, int count)
        {
            Direction = direction;
            Count = count;
        }

        public LaneDirection Direction { get; set; }
        public int Count { get; set; }

        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            // Index is compared with Count across all lanes, not only within the direction. With
            // left lanes at indexes 0 and 1 and Count 3, both pass, but a left lane at index 3
            // would not. An instance built with the parameterless constructor has Count 0 and
            // returns nothing.
            return laneSegs.Where(ls => ls.Info.Direction == Direction && ls.Index < Count);
        }

        public override bool Equals(object obj)
        {
            if (obj is LeftNFilter)
            {
                LeftNFilter f = obj as LeftNFilter;
                return Direction == f.Direction && Count == f.Count;
            }
            else
                return base.Equals(obj);
        }

        public override string ToString()
        {
            return String.Format("{0} {1} {2}", nameof(LeftNFilter), Direction, Count);
        }
    }

    public class RightNFilter : LaneFilter
    {
        public RightNFilter()
        {

        }

        public RightNFilter(LaneDirection direction, int count)
        {
            Direction = direction;
            Count = count;
        }

        public LaneDirection Direction { get; set; }
        public int Count { get; set; }

        public override IEnumerable<LaneSeg> ApplyFilter(List<LaneSeg> laneSegs)
        {
            if (laneSegs.Count == 0)
            {
                return new LaneSeg[] { };
            }

            // Narrows to the direction first, so the count is measured down from the highest index
            // of that direction.
            var oftype = laneSegs.Where(ls => ls.Info.Direction == Direction);
            // Guards the Max call below, which throws on an empty sequence.
            if (!oftype.Any())
            {
                return new LaneSeg[] { };
            }
            int maxIndex = oftype.Max(ls => ls.Index);
            // Keeps the top Count indexes of that direction. Right lanes at 3, 4 and 5 with Count
            // 2 give maxIndex 5 and keep indexes above 3, which are 4 and 5. A Count of 0 or less
            // keeps none.
            return oftype.Where(ls => ls.Index > maxIndex - Count);
        }

        public override bool Equals(object obj)
        {
            if (obj is RightNFilter)
            {
                RightNFilter f = obj as RightNFilter;
                return Direction == f.Direction && Count == f.Count;
            }
            else
                return base.Equals(obj);
        }

        public override string ToString()
        {
            return String.Format("{0} {1} {2}", nameof(RightNFilter), Direction, Count);
        }
    }
}
