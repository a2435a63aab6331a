using System;
using System.Windows.Forms;

namespace WinFormsGameUi
{
    /// <summary>
    /// The Run button's drop-down: hosts a RunButtonDropDown and passes its settings and events
    /// on.
    /// </summary>
    class HostedRunButtonDropDown : ToolStripDropDown
    {
        private RunButtonDropDown control;

        public HostedRunButtonDropDown()
        {
            control = new RunButtonDropDown();
            control.TimeScaleBar.Title = "Time warp (tenths)";
            control.StartDateTimeChanged += dt => StartDateTimeChanged?.Invoke(dt);
            control.EndDateTimeChanged += dt => EndDateTimeChanged?.Invoke(dt);
            control.ResetWorldDateTimeClicked += () => ResetWorldDateTimeClicked?.Invoke();

            Items.Add(new ToolStripControlHost(control));
        }

        public LabeledTrackBar TimeWarpLabeledBar { get => control.TimeScaleBar; }

        public DateTime StartDateTime
        {
            get => control.StartDateTime;
            set => control.StartDateTime = value;
        }

        public DateTime EndDateTime
        {
            get => control.EndDateTime;
            set => control.EndDateTime = value;
        }

        public void SetWorldDateTime(DateTime value) => control.SetWorldDateTime(value);

        public event Action<DateTime> StartDateTimeChanged;
        public event Action<DateTime> EndDateTimeChanged;
        public event Action ResetWorldDateTimeClicked;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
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
