using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// The segments of a road, in the order they were added. Every way in or out, including
    /// AddRange and loading, goes through InsertItem and RemoveItem, which attach the segment to
    /// the road. Only a road that is already in its city reports its segments to the city's road
    /// changes and to the tree; when a road joins the city, the city reports its segments itself.
    /// </summary>
    public class RoadSegCollection : Collection<RoadSeg>
    {
        public RoadSegCollection()
        {
        }

        public RoadSegCollection(Road parent)
        {
            Parent = parent;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Road Parent { get; set; }

        public void AddRange(IEnumerable<RoadSeg> segs)
        {
            foreach (RoadSeg seg in segs)
            {
                Add(seg);
            }
        }

        public void RemoveRange(IEnumerable<RoadSeg> segs)
        {
            foreach (RoadSeg seg in segs)
            {
                Remove(seg);
            }
        }

        protected override void InsertItem(int index, RoadSeg seg)
        {
            base.InsertItem(index, seg);
            if (Parent != null)
            {
                seg.ParentRouter = Parent;
            }
            if (parentIsInCity(seg))
            {
                seg.City.ReportRoadSegAdded(seg);
            }
            else
            {
                seg.NeedsRedraw = true;
            }
        }

        protected override void RemoveItem(int index)
        {
            RoadSeg seg = this[index];
            base.RemoveItem(index);

            if (parentIsInCity(seg))
            {
                seg.City.ReportRoadSegRemoved(seg);
            }
            seg.ParentRouter = null;
        }

        private bool parentIsInCity(RoadSeg seg)
        {
            return Parent != null && seg.City != null && seg.City.Roads.Contains(Parent);
        }
    }
}
