using System;
using System.Collections.Generic;
using WindowsGame1.Stats;

namespace WindowsGame1
{
    /// <summary>
    /// The statistics that took a new sample in this frame.
    /// </summary>
    public class StatUpdatedEventArgs : EventArgs
    {
        public StatUpdatedEventArgs(List<Statistic> changed)
        {
            ChangedStats = changed;
        }

        public IEnumerable<Statistic> ChangedStats { get; private set; }
    }
}
