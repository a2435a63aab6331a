using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsGameUi
{
    /// <summary>
    /// A track bar with a title above it and its value beside it.
    /// </summary>
    public class LabeledTrackBar : UserControl
    {
        private Label lblTitle;
        private TrackBar trackBar;
        private Label lblValue;

        public LabeledTrackBar()
        {
            lblTitle = new Label();
            trackBar = new TrackBar();
            lblValue = new Label();
            // Sized first, so the anchors keep the layout below when the designer resizes it.
            Size = new Size(310, 98);

            lblTitle.AutoSize = true;
            lblTitle.Location = new Point(3, 3);

            // The value is shown at the right of the title line.
            lblValue.AutoSize = true;
            lblValue.Location = new Point(270, 3);
            lblValue.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // 0 to 100 covers every time warp Form1 sets, in tenths (0 to 10 times).
            trackBar.Minimum = 0;
            trackBar.Maximum = 100;
            trackBar.TickFrequency = 10;
            trackBar.Location = new Point(0, 24);
            trackBar.Size = new Size(310, 45);
            trackBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            trackBar.ValueChanged += trackBar_ValueChanged;
            lblValue.Text = trackBar.Value.ToString();

            Controls.Add(lblTitle);
            Controls.Add(trackBar);
            Controls.Add(lblValue);
        }

        public string Title
        {
            get => lblTitle.Text;
            set => lblTitle.Text = value;
        }

        public TrackBar TrackBar { get => trackBar; }

        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            lblValue.Text = trackBar.Value.ToString();
        }
    }
}
