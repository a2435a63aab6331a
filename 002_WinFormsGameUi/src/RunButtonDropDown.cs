/*
 * Lets the user pick a start and an end for the run, each from a separate date picker and time
 * picker, with an option to run indefinitely, and shows the current world time. Changes to the
 * pickers and the checkbox become StartDateTimeChanged and EndDateTimeChanged events. Those
 * handlers are wired in Load, so values set before the control loads raise no events.
 */
using System;
using System.Windows.Forms;

namespace WinFormsGameUi
{
    public partial class RunButtonDropDown : UserControl
    {
        public RunButtonDropDown()
        {
            InitializeComponent();
        }

        private void labeledTrackBar1_Load(object sender, EventArgs e)
        {
        }

        public LabeledTrackBar TimeScaleBar { get => labeledTrackBar1; }

        public DateTime StartDateTime
        {
            get
            {
                return combine(pickerStartDate, pickerStartTime);
            }

            set
            {
                split(value, pickerStartDate, pickerStartTime);
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                // With Run Indefinitely checked, the end is DateTime.MaxValue whatever the pickers
                // hold.
                return (chkRunIndefinitely.Checked) ? DateTime.MaxValue : combine(pickerEndDate, pickerEndTime);
            }

            set
            {
                split(value, pickerEndDate, pickerEndTime);
            }
        }

        public void SetWorldDateTime(DateTime value) => lblWorldDateTime.Text = value.ToString("F");

        private void RunButtonDropDown_Load(object sender, EventArgs e)
        {
            chkRunIndefinitely.CheckedChanged += chkRunIndefinitely_CheckedChanged;
            // Subscribing first means setting Checked runs the handler, which disables the end
            // pickers and raises EndDateTimeChanged with MaxValue.
            chkRunIndefinitely.Checked = true;

            pickerStartTime.ShowUpDown = true;
            pickerEndTime.ShowUpDown = true;

            pickerStartDate.ValueChanged += onStartDateChanged;
            pickerStartTime.ValueChanged += onStartDateChanged;

            pickerEndDate.ValueChanged += onEndDateChanged;
            pickerEndTime.ValueChanged += onEndDateChanged;
        }

        private void onStartDateChanged(object sender, EventArgs e)
        {
            StartDateTimeChanged?.Invoke(StartDateTime);
        }

        private void onEndDateChanged(object sender, EventArgs e)
        {
            EndDateTimeChanged?.Invoke(EndDateTime);
        }

        public event Action<DateTime> StartDateTimeChanged;
        public event Action<DateTime> EndDateTimeChanged;
        public event Action ResetWorldDateTimeClicked;

        private void chkRunIndefinitely_CheckedChanged(object sender, EventArgs e)
        {
            pickerEndDate.Enabled = !chkRunIndefinitely.Checked;
            pickerEndTime.Enabled = !chkRunIndefinitely.Checked;

            EndDateTimeChanged?.Invoke(EndDateTime);
        }

        private DateTime combine(DateTimePicker date, DateTimePicker time)
        {
            // Only the date part of the date picker and the time of day of the time picker are
            // used, so the other half of each picker is ignored.
            return date.Value.Date + time.Value.TimeOfDay;
        }

        private void split(DateTime value, DateTimePicker date, DateTimePicker time)
        {
            date.Value = value.Date;
            // The time picker's date is pinned to its MinDate, so only its time of day matters and
            // the value stays within the picker's range.
            time.Value = date.MinDate.Date + value.TimeOfDay;
        }

        private void btnResetWorldDateTime_Click(object sender, EventArgs e)
        {
            ResetWorldDateTimeClicked?.Invoke();
        }
    }
}
