using System;
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// The road segments that meet one end of a segment without an intersection. A fan at
    /// EndpointA holds the upstream segments and one at EndpointB the downstream ones. Each
    /// segment end has its own fan, and the set keeps a neighbour from being listed twice.
    /// </summary>
    public class SegFan : HashSet<RoadSeg>, IRoadEndpoint
    {
        public SegFan(RoadSeg seg)
        {
            Add(seg);
        }

        // A fan has no crossings of its own. A moved segment is already listed as modified, and
        // the next relink joins its lanes and fans again.
        public void RecalculateCrossingSegs(RoadSeg seg)
        {
        }

        public void RegenerateCrossingsFromSegToThis(RoadSeg seg)
        {
        }

        public void RegenerateCrossingsFromThisToSeg(RoadSeg seg)
        {
        }

        /// <summary>
        /// Takes the deleted segment out of the fans of its neighbours; a fan left empty is
        /// cleared to null, as UnlinkAllFans does. Undo puts it back.
        /// </summary>
        public void NotifyOfDeletion(RoadSeg seg, ref Action undo)
        {
            var restore = new List<Action>();
            foreach (RoadSeg neighbour in this)
            {
                RoadSeg n = neighbour;
                SegFan fanA = n.EndpointA as SegFan;
                if (fanA != null && fanA.Remove(seg))
                {
                    if (fanA.Count == 0) n.EndpointA = null;
                    restore.Add(() => { fanA.Add(seg); n.EndpointA = fanA; });
                }
                SegFan fanB = n.EndpointB as SegFan;
                if (fanB != null && fanB.Remove(seg))
                {
                    if (fanB.Count == 0) n.EndpointB = null;
                    restore.Add(() => { fanB.Add(seg); n.EndpointB = fanB; });
                }
            }

            undo = () =>
            {
                foreach (Action a in restore)
                {
                    a();
                }
            };
        }

        /// <summary>
        /// Called on the fan of the replaced segment: each neighbour's fan that lists oldSeg lists
        /// newSeg instead, or just drops oldSeg when newSeg is null.
        /// </summary>
        public void NotifyOfReplacement(RoadSeg oldSeg, RoadSeg newSeg)
        {
            foreach (RoadSeg n in this)
            {
                replaceIn(n.EndpointA as SegFan, oldSeg, newSeg);
                replaceIn(n.EndpointB as SegFan, oldSeg, newSeg);
            }
        }

        private static void replaceIn(SegFan fan, RoadSeg oldSeg, RoadSeg newSeg)
        {
            if (fan != null && fan.Remove(oldSeg) && newSeg != null)
            {
                fan.Add(newSeg);
            }
        }
    }
}
