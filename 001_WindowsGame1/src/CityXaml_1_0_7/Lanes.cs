/*
 * Describes lanes and maps them across a change in road layout. LaneInfo and LaneList describe a
 * road's lanes by direction and number. The LaneMappingMethod subclasses decide which lane
 * segments in one list connect to which in another, and return MapPartitions whose From and To
 * lists are filled pairwise. ClampLeft and ClampRight line the two sets up at one edge and drop
 * the surplus. WidthChangeMethod uses RoadSeg.GetClosestLaneSegs to keep one main run of parallel
 * lanes, gives each leftover lane its own partition, and marks competing partitions as yielding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// A structure that contains a lane's information.
    /// </summary>
    public struct LaneInfo
    {
        public LaneDirection Direction { get; set; }
        public int Number { get; set; }

        public LaneInfo(LaneDirection dir, int num)
        {
            Direction = dir;
            Number = num;
        }

        public override string ToString()
        {
            return "Lane (" + Direction.ToString() + ", #" + Number.ToString() + ", ";
        }

        public static bool operator ==(LaneInfo left, LaneInfo right)
        {
            return privateEquals(left, right);
        }

        public static bool operator !=(LaneInfo left, LaneInfo right)
        {
            return !privateEquals(left, right);
        }

        static bool privateEquals(LaneInfo left, LaneInfo right)
        {
            // Two lanes are equal when both direction and number match.
            return left.Direction == right.Direction && left.Number == right.Number;
        }

        public override bool Equals(object obj)
        {
            if (obj is LaneInfo)
                return privateEquals(this, (LaneInfo)obj);
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The direction value is added to Number scaled by 8; for example, direction value 2
            // with number 3 hashes to 26.
            return (int)Direction + (Number * 8);
        }
    }

    public class LaneList : List<LaneInfo>
    {
        /// <summary>
        /// Compares position by position, so the same lanes in a different order count as
        /// different. Lists of different length fail at once.
        /// </summary>
        public static bool AreSameQtyAndType(LaneList list1, LaneList list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                if (list1[i] != list2[i])
                {
                    return false;
                }
            }

            return true;
        }
    }


    public abstract class LaneMappingMethod
    {
        /// <summary>
        /// In each returned partition, From[k] in before connects to To[k] in after.
        /// </summary>
        public abstract IEnumerable<MapPartition> Map(List<LaneSeg> before, List<LaneSeg> after);
    }

    public class ClampLeftMethod : LaneMappingMethod
    {
        public override IEnumerable<MapPartition> Map(List<LaneSeg> before, List<LaneSeg> after)
        {
            List<MapPartition> partitions = new List<MapPartition>();

            // Sorting by Index lets position i stand for the i-th lane counted from the lowest
            // index.
            List<LaneSeg> beforeSorted = before.OrderBy(l => l.Index).ToList();
            List<LaneSeg> afterSorted = after.OrderBy(l => l.Index).ToList();

            MapPartition p = new MapPartition();

            // Pairs lanes from the lowest index upward and stops once after runs out. With 3 lanes
            // before and 2 after, before 0 maps to after 0 and before 1 maps to after 1, leaving
            // before lane 2 unmapped.
            for (int i = 0; i < beforeSorted.Count; i++)
            {
                if (i < afterSorted.Count)
                {
                    p.From.Add(beforeSorted[i]);
                    p.To.Add(afterSorted[i]);
                }
            }

            // A single partition is returned even when it holds no pairs, as when either list is
            // empty.
            partitions.Add(p);

            return partitions;
        }
    }


    public class ClampRightMethod : LaneMappingMethod
    {
        public override IEnumerable<MapPartition> Map(List<LaneSeg> before, List<LaneSeg> after)
        {
            List<MapPartition> partitions = new List<MapPartition>();

            List<LaneSeg> beforeSorted = before.OrderBy(l => l.Index).ToList();
            List<LaneSeg> afterSorted = after.OrderBy(l => l.Index).ToList();

            MapPartition p = new MapPartition();

            for (int i = 0; i < beforeSorted.Count; i++)
            {
                // Offsets the index so the highest lanes line up. With 3 before and 2 after, i =
                // 0, 1, 2 gives index -1, 0, 1, so the lowest before lane is dropped. With 2
                // before and 3 after, it gives 1 and 2, so after lane 0 is skipped.
                int index = afterSorted.Count - beforeSorted.Count + i;
                if (index >= 0 && index < afterSorted.Count)
                {
                    p.From.Add(beforeSorted[i]);
                    p.To.Add(afterSorted[index]);
                }
            }

            partitions.Add(p);

            return partitions;
        }
    }

    public class WidthChangeMethod : LaneMappingMethod
    {
        public override IEnumerable<MapPartition> Map(List<LaneSeg> before, List<LaneSeg> after)
        {
            List<MapPartition> partitions = new List<MapPartition>();

            //get all lane segs on before that have an (approximately) equal distance to lane segs on after.
            //there can be:
            //-beforeSegs without a parallel afterSeg (if the beforeSegs are fewer)
            //-afterSegs without a parallel beforeSeg (if the afterSegs are fewer)
            //approach:
            //1. find the longest continuous sequence. Partition it and add it to partitions
            //2. for the rest of beforeSegs, add a partition of them and theirs parallels
            //3. for the rest of the afterSegs, add a partition of them and their parallels
            List<Tuple<LaneSeg, LaneSeg, float>> closest =
                RoadSeg.GetClosestLaneSegs(before, after, float.MaxValue);

            // The main partition is a run of closest pairs whose indexes increase on both sides.
            // It stays empty unless at least two pairs qualify, hence the check.
            MapPartition mainPart = getMainPartitionForMergeSplit(closest);
            if (mainPart.From.Count > 0 && mainPart.To.Count > 0)
                partitions.Add(mainPart);

            List<LaneSeg> addedTos = new List<LaneSeg>();
            // Each before lane outside the main run gets its own partition to its closest after
            // lane. If the lane appears more than once in closest, the first match is used.
            foreach (LaneSeg beforeLs in before)
            {
                if (!mainPart.From.Contains(beforeLs))
                {
                    LaneSeg to = closest.FirstOrDefault(l => l.Item1 == beforeLs)?.Item2;
                    if (to != null)
                    {
                        MapPartition p = new MapPartition();
                        p.From.Add(beforeLs);
                        p.To.Add(to);
                        partitions.Add(p);
                        addedTos.Add(to);
                    }
                }
            }

            // After lanes not yet reached get a partition from their closest before lane, so one
            // before lane can feed several targets.
            foreach (LaneSeg afterLs in after)
            {
                if (!mainPart.To.Contains(afterLs) && !addedTos.Contains(afterLs))
                {
                    LaneSeg from = closest.FirstOrDefault(l => l.Item2 == afterLs)?.Item1;
                    if (from != null)
                    {
                        MapPartition p = new MapPartition();
                        p.From.Add(from);
                        p.To.Add(afterLs);
                        partitions.Add(p);
                    }
                }
            }


            foreach (MapPartition part in partitions)
            {
                //not the main part, and sharing its target lane with another partition
                if (part != mainPart && partitions.Where(p => p.To.Contains(part.To[0])).Count() > 1)
                    part.Priority = TrafficControllers.Priority.Yield;
            }

            return partitions;
        }

        private MapPartition getMainPartitionForMergeSplit(List<Tuple<LaneSeg, LaneSeg, float>> closest)
        {
            // Starting at Int32.MinValue lets the first pair pass the increasing-index test.
            int minIndInFrom = Int32.MinValue, minIndInTo = Int32.MinValue;

            MapPartition candidatePart = new MapPartition();
            candidatePart.IsMain = true;

            for (int i = 0; i < closest.Count; i++)
            {
                // A pair is accepted only if both of its indexes exceed those of the last accepted
                // pair. Rejected pairs are skipped without resetting the run. For example, index
                // pairs (0,0), (1,1), (1,2), (2,3) accept (0,0), (1,1) and (2,3).
                if (closest[i].Item1.Index > minIndInFrom && closest[i].Item2.Index > minIndInTo)
                {
                    if (minIndInFrom != Int32.MinValue && minIndInTo != Int32.MinValue)
                    {
                        if (candidatePart.From.Count == 0)
                        {
                            // The first pair is always accepted and only sets the baseline, so it
                            // is added once a second pair proves a run exists.
                            candidatePart.From.Add(closest[0].Item1);
                            candidatePart.To.Add(closest[0].Item2);
                        }

                        candidatePart.From.Add(closest[i].Item1);
                        candidatePart.To.Add(closest[i].Item2);
                    }

                    minIndInFrom = closest[i].Item1.Index;
                    minIndInTo = closest[i].Item2.Index;
                }
            }

            return candidatePart;
        }
    }

    /// <summary>
    /// Groups lane connections in which From[k] connects to To[k]. Priority keeps its default value
    /// unless WidthChangeMethod sets it to Yield. IsMain is set only on WidthChangeMethod's main
    /// run.
    /// </summary>
    public class MapPartition
    {
        public MapPartition()
        {

        }
        public TrafficControllers.Priority Priority { get; internal set; }
        public bool IsMain { get; internal set; }

        public List<LaneSeg> From = new List<LaneSeg>();
        public List<LaneSeg> To = new List<LaneSeg>();
    }

}
