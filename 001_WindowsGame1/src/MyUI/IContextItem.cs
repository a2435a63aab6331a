/*
 * A context menu item with text, a click event and subitems.
 */
using System;

namespace WindowsGame1.MyUI
{
    public interface IContextItem
    {
        String Text { get; set; }
        event EventHandler Click;
        void AddDropDownItem(IContextItem item);
    }
}
