using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsGame1.CityXaml_1_0_7.TrafficControllers
{
    /// <summary>
    /// The crossings that may go together during one green of a controller, each with its
    /// priority, and how long that green lasts.
    /// </summary>
    public class Stage : List<StageEntry>
    {
        public Stage()
        {
            TimeGreen = TimeSpan.FromSeconds(30);
        }

        public TimeSpan TimeGreen { get; set; }

        /// <summary>
        /// 1-based number shown in the tree; the intersection renumbers its stages in list order.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int DisplayNumber { get; set; }

        public void Add(CrossingInfo crossing, Priority priority)
        {
            Add(new StageEntry(crossing, priority));
        }
    }

    /// <summary>
    /// One crossing of a stage and its priority.
    /// </summary>
    public class StageEntry
    {
        public StageEntry()
        {
        }

        public StageEntry(CrossingInfo crossing, Priority priority)
        {
            Crossing = crossing;
            Priority = priority;
        }

        public CrossingInfo Crossing { get; set; }
        public Priority Priority { get; set; }
    }
}
