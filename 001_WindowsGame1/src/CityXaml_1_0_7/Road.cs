using System.Collections.Generic;
using System.Linq;
using WindowsGame1.MyUI;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class Road : IVehicleRouter
    {
        private RoadSegCollection _segments;

        public RoadSegCollection Segments
        {
            get
            { 
                return _segments;
            }
            set
            {
                _segments = value;
                // A collection made by the loader does not know its road yet.
                _segments.Parent = this;
            }
        }

        public IEnumerable<RoadSeg> SegmentsToDraw
        {
            get
            {
                return _segments;
            }
        }


        /// <summary>
        /// Builds a new road from reversed copies of each segment, added last to first, so each
        /// reversed segment ends where the next one starts.
        /// </summary>
        public Road CloneReverse()
        {
            var r = new Road();
            foreach (var seg in Segments.Reverse())
                r.Segments.Add(seg.CloneReverse());
            return r;
        }


        public Road() { _segments = new RoadSegCollection(this); }
        /// <summary>
        /// The City argument is not used.
        /// </summary>
        public Road(City c) { _segments = new RoadSegCollection(this); }
    }



}
