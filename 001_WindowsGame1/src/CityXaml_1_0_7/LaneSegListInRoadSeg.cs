/*
 * A list of lane segments tied to one road segment. It adds lookups by lane Index for the
 * innermost and outermost lanes, and a total vehicle count across all lane queues. Add and
 * AddRange only forward to the base list and attach nothing to the road segment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class LaneSegListInRoadSeg : List<LaneSeg>
    {
        public LaneSegListInRoadSeg()
            : base()
        {
        }

        public LaneSegListInRoadSeg(RoadSeg roadSeg)
            : base()
        {
            this.MyRoadSeg = roadSeg;
        }

        public LaneSegListInRoadSeg(IEnumerable<LaneSeg> collection, RoadSeg roadSeg)
            : base(collection)
        {
            this.MyRoadSeg = roadSeg;
        }


        public new void Add(LaneSeg item)
        {
            base.Add(item);
        }

        public new void AddRange(IEnumerable<LaneSeg> collection)
        {
            base.AddRange(collection);
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RoadSeg MyRoadSeg { get; set; }

        /// <summary>
        /// Returns null for an empty list. Otherwise it returns the first lane with Index 0 and
        /// throws if no lane has that index.
        /// </summary>
        public LaneSeg Innermost
        {
            get
            {
                if (this.Count == 0) return null;

                foreach (var item in this)
                {
                    if (item.Index == 0)
                    {
                        return item;
                    }
                }

                throw new Exception("Innermost should have index 0.");
            }
        }


        /// <summary>
        /// Keeps the lane with the highest Index; on a tie, the first one in list order wins.
        /// </summary>
        public LaneSeg Outermost
        {
            get
            {
                if (this.Count == 0) return null;
                int outerMostIndex = -1;
                LaneSeg outermost = null;

                foreach (var item in this)
                {
                    if (item.Index > outerMostIndex)
                    {
                        outerMostIndex = item.Index;
                        outermost = item;
                    }
                }

                return outermost;
            }
        }

        /// <summary>
        /// Sums the queue sizes of all lanes, so an empty list gives 0.
        /// </summary>
        public int VehicleCount
        {
            get
            {
                int cars = 0;

                foreach (var lsl in this)
                {
                    cars += lsl.Queue.Count;
                }

                return cars;
            }
        }
    }
}
