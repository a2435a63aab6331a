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
            control.Focus();
        }
    }
}
