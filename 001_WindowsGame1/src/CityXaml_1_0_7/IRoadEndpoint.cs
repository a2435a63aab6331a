/*
 * Declares how a road endpoint reacts when a connected road segment changes. It can recalculate or
 * regenerate crossings in either direction, and it is told of a deletion (with an undo action
 * passed by reference) or a replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsGame1.CityXaml_1_0_7
{
    public interface IRoadEndpoint
    {
        void RecalculateCrossingSegs(RoadSeg seg);
        void RegenerateCrossingsFromSegToThis(RoadSeg seg);
        void RegenerateCrossingsFromThisToSeg(RoadSeg seg);

        void NotifyOfDeletion(RoadSeg seg, ref Action undo);
        void NotifyOfReplacement(RoadSeg oldSeg, RoadSeg newSeg);

        /// <summary>
        /// Editable endpoints match by ID. SegFans match when their segments' IDs form the same
        /// set, ignoring order and duplicates. Any other pairing, including one of each kind,
        /// throws.
        /// </summary>
        static public bool Equivalent(IRoadEndpoint end1, IRoadEndpoint end2)
        {
            if (end1 is Editable && end2 is Editable)
            {
                return (end1 as Editable).ID == (end2 as Editable).ID;
            }

            else if (end1 is SegFan && end2 is SegFan)
            {
                List<int?> segNums1 = (end1 as SegFan).Select(rs => rs.ID).ToList();
                List<int?> segNums2 = (end2 as SegFan).Select(rs => rs.ID).ToList();

                // Takes the set difference in both directions: fans with IDs {1,2} and {2,1,1} are
                // equivalent, but {1,2} and {1} are not.
                bool extraSegsIn1 = segNums1.Except(segNums2).Any();
                bool extraSegsIn2 = segNums2.Except(segNums1).Any();

                return !extraSegsIn1 && !extraSegsIn2;
            }

            else
                throw new Exception();
        }
    }
}
