/*
 * Hosts a RoadAttributesControl in a tool-strip drop-down through a ToolStripControlHost, so the
 * panel pops up like a menu; the control takes keyboard focus once the drop-down opens, and focus
 * goes back to the owning form when it closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WinFormsGameUi.Panels
{
    class HostedRoadAttributesControl : ToolStripDropDown
    {
        private RoadAttributesControl control;

        public HostedRoadAttributesControl()
        {
            control = new RoadAttributesControl();

            Items.Add(new ToolStripControlHost(control));
        }

        public RoadAttributesControl RoadAttributesControl { get => control; }
        protected override void OnOpening(CancelEventArgs e)
        {
            base.OnOpening(e);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // Focus moves only after base.OnOpened, once the drop-down is shown.
            control.Focus();
        }

        protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
        {
            base.OnClosed(e);
            // Mono leaves the focus on the hidden control, where the main window's keys don't reach it.
            OwnerItem?.Owner?.FindForm()?.Focus();
        }
    }
}
