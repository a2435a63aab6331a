using System;
using System.Collections.Generic;
using WindowsGame1.MyUI;

namespace WindowsGame1
{
    /// <summary>
    /// The context menu items that go with what is hovered or selected in this frame.
    /// </summary>
    public class ContextMenuChangedEventArgs : EventArgs
    {
        public ContextMenuChangedEventArgs(List<IContextItem> items)
        {
            Items = items;
        }

        public List<IContextItem> Items { get; private set; }
    }
}
