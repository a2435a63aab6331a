using System;
using System.Collections.Generic;

namespace WindowsGame1.MyUI
{
    /// <summary>
    /// The tree changes gathered since the last update: a full rebuild and/or items to add, remove and select.
    /// </summary>
    public class TreeEventArgs : EventArgs
    {
        public bool ClearAll { get; set; }
        public bool ExpandRootNodes { get; set; }

        public List<IShowInTree> ToAdd { get; } = new List<IShowInTree>();
        public List<IShowInTree> ToRemove { get; } = new List<IShowInTree>();
        public List<IShowInTree> ToSelect { get; } = new List<IShowInTree>();
    }
}
