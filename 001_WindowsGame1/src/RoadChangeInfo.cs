/*
 * Gathers the road segments that were modified, added or removed, and RelinkRequired is true while
 * any of the sets is non-empty. Consolidate trims the overlaps so that each segment ends up in at
 * most one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    public class RoadChangeInfo
    {
        internal void Clear()
        {
            this.ModifiedRoadSegs.Clear();
            this.AddedRoadSegs.Clear();
            this.RemovedRoadSegs.Clear();
        }

        public bool RelinkRequired => this.ModifiedRoadSegs.Count > 0 || this.AddedRoadSegs.Count > 0 || this.RemovedRoadSegs.Count > 0;

        public NonNullHashSet<RoadSeg> ModifiedRoadSegs = new NonNullHashSet<RoadSeg>();
        public NonNullHashSet<RoadSeg> AddedRoadSegs = new NonNullHashSet<RoadSeg>();
        public NonNullHashSet<RoadSeg> RemovedRoadSegs = new NonNullHashSet<RoadSeg>();

        internal void Consolidate()
        {
            var thingsRemovedAndBackAgain = new List<RoadSeg>();
            foreach(var rs in RemovedRoadSegs)
            {
                // A removed segment drops out of the modified set.
                ModifiedRoadSegs.Remove(rs);
                if(AddedRoadSegs.Contains(rs))
                {
                    // The segment is collected here and not removed yet, because RemovedRoadSegs
                    // is still being enumerated.
                    thingsRemovedAndBackAgain.Add(rs);
                }
            }

            foreach(var rs in thingsRemovedAndBackAgain)
            {
                // A segment that was removed and added again cancels out and leaves both sets.
                RemovedRoadSegs.Remove(rs);
                AddedRoadSegs.Remove(rs);
            }

            foreach(var rs in AddedRoadSegs)
            {
                // A segment that was added is then listed only as added.
                ModifiedRoadSegs.Remove(rs);
            }
        }
    }
}
