/*
 * A reusable dialog edits the lane filters and the lane mapping method of one crossing. When a
 * crossing is assigned, the form refills three drop-down lists, selects the crossing's current
 * values and shows how many lane segments each filter keeps. Later user selections update those
 * counts and pass the new choice out through the three callback properties. Closing the form only
 * hides it, so the same instance can be given another crossing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WindowsGame1.CityXaml_1_0_7;

namespace WinFormsGameUi.Panels
{
    public class FormCrossing : Form, WindowsGame1.MyUI.IFormCrossing
    {
        /// <summary>
        /// Stays null while the setter refills the lists; the change handlers use that null to skip
        /// work.
        /// </summary>
        private CrossingInfo _crossing;
        /// <summary>
        /// Taken from the parent router of the first crossing pair; it is null when that router is
        /// not an Intersection.
        /// </summary>
        private Intersection _intersection;

        private IContainer components = null;
        private Button closeButton;
        private ComboBox comboBoxSrcFilter;
        private ComboBox comboBoxDestFilter;
        private Label lblFilterOK;
        private ComboBox comboBoxMappingMethod;
        private Label lblMappingMethod;
        private GroupBox groupBoxSrcFilter;
        private Label lblSrcFilterResultsCount;
        private GroupBox groupBoxDestFilter;
        private Label lblDestFilterResultsCount;

        public FormCrossing()
        {
            InitializeComponent();
        }

        private void FormCrossing_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Both filter lists get six general filters, then one index filter per lane segment. For
        /// example, a source with lane indices 0, 1 and 2 gives nine source entries.
        /// </summary>
        private void initDropDownOptions(CrossingInfo crossing)
        {
            // DropDownList blocks typed text, so SelectedItem is always one of the added objects
            // or null, and the casts in the handlers find a real filter or method.
            comboBoxSrcFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxDestFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxMappingMethod.DropDownStyle = ComboBoxStyle.DropDownList;

            // A reused form starts its lists anew for each crossing.
            comboBoxSrcFilter.Items.Clear();
            comboBoxDestFilter.Items.Clear();
            comboBoxMappingMethod.Items.Clear();

            comboBoxSrcFilter.Items.Add(new AllFilter());
            comboBoxSrcFilter.Items.Add(new AllLeftFilter());
            comboBoxSrcFilter.Items.Add(new AllRightFilter());
            comboBoxSrcFilter.Items.Add(new AllStraightFilter());
            comboBoxSrcFilter.Items.Add(new LeftMostFilter());
            comboBoxSrcFilter.Items.Add(new RightMostFilter());
            foreach (var ls in crossing.Src.LaneSegments)
            {
                var filter = new LsIndexFilter(new int[] { ls.Index });
                comboBoxSrcFilter.Items.Add(filter);
            }

            comboBoxDestFilter.Items.Add(new AllFilter());
            comboBoxDestFilter.Items.Add(new AllLeftFilter());
            comboBoxDestFilter.Items.Add(new AllRightFilter());
            comboBoxDestFilter.Items.Add(new AllStraightFilter());
            comboBoxDestFilter.Items.Add(new LeftMostFilter());
            comboBoxDestFilter.Items.Add(new RightMostFilter());
            foreach (var ls in crossing.Dest.LaneSegments)
            {
                var filter = new LsIndexFilter(new int[] { ls.Index });
                comboBoxDestFilter.Items.Add(filter);
            }

            comboBoxMappingMethod.Items.Add(new ClampLeftMethod());
            comboBoxMappingMethod.Items.Add(new ClampRightMethod());
            comboBoxMappingMethod.Items.Add(new WidthChangeMethod());
        }

        public CrossingInfo Crossing
        {
            get => _crossing;
            set
            {
                // Cleared first, so that the change handlers raised while the lists are refilled
                // return early instead of sending the new crossing's values to the previous one.
                _crossing = null;
                initDropDownOptions(value);

                // Filters are matched by Equals, because each refill creates new objects that are
                // never the crossing's own instances; mapping methods are matched by exact type
                // instead.
                foreach (LaneFilter item in comboBoxSrcFilter.Items)
                {
                    if (item.Equals(value.SrcFilter))
                    {
                        comboBoxSrcFilter.SelectedItem = item;
                    }
                }
                foreach (LaneFilter item in comboBoxDestFilter.Items)
                {
                    if (item.Equals(value.DestFilter))
                    {
                        comboBoxDestFilter.SelectedItem = item;
                    }
                }
                foreach (LaneMappingMethod item in comboBoxMappingMethod.Items)
                {
                    if (item.GetType() == value.MappingMethod.GetType())
                    {
                        comboBoxMappingMethod.SelectedItem = item;
                    }
                }
                // The setter selects items before assigning _crossing, so the SelectedIndexChanged
                // handlers see a null Crossing and return early; setting a crossing does not raise
                // the change callbacks for its own values.
                _crossing = value;
                // First throws when CrossingPairs is empty, so a crossing needs at least one pair.
                _intersection = Crossing.CrossingPairs.First().Item1.ParentRouter as Intersection;

                // The counts are filled in here because the handlers returned early during
                // selection. For example, a filter that keeps 2 of 3 source lanes shows "Results:
                // 2".
                var filteredSrc = Crossing.SrcFilter.ApplyFilter(Crossing.Src.LaneSegments);
                lblSrcFilterResultsCount.Text = $"Results: {filteredSrc.Count()}";

                var filteredDest = Crossing.DestFilter.ApplyFilter(Crossing.Dest.LaneSegments);
                lblDestFilterResultsCount.Text = $"Results: {filteredDest.Count()}";
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // The form is hidden, not disposed, so it keeps its crossing until it is shown again.
            Visible = false;
        }

        private void FormCrossing_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the form alive for reuse and hides it like the Close
            // button does.
            e.Cancel = true;
            Visible = false;
        }

        private void comboBoxSrcFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Crossing == null)
            {
                return;
            }
            var lsFilter = comboBoxSrcFilter.SelectedItem as LaneFilter;
            // The count is refreshed before the callback, so the label matches the filter being
            // sent.
            var filteredLs = lsFilter.ApplyFilter(Crossing.Src.LaneSegments);
            lblSrcFilterResultsCount.Text = $"Results: {filteredLs.Count()}";
            // SrcFilterChanged must be set by the time the user changes a selection, because it is
            // called without a null check.
            SrcFilterChanged(comboBoxSrcFilter.SelectedItem as LaneFilter);
        }

        private void comboBoxDestFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Crossing == null)
            {
                return;
            }
            var lsFilter = comboBoxDestFilter.SelectedItem as LaneFilter;
            var filteredLs = lsFilter.ApplyFilter(Crossing.Dest.LaneSegments);
            lblDestFilterResultsCount.Text = $"Results: {filteredLs.Count()}";
            // DestFilterChanged is also called without a null check.
            DestFilterChanged(comboBoxDestFilter.SelectedItem as LaneFilter);
        }

        private void comboBoxMappingMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Crossing == null)
            {
                return;
            }
            // There is no count label here, because a mapping method does not filter lanes.
            MappingMethodChanged(comboBoxMappingMethod.SelectedItem as LaneMappingMethod);
        }

        /// <summary>
        /// These callbacks run only for user changes made while a crossing is assigned, never while
        /// the Crossing setter is running.
        /// </summary>
        public Action<LaneFilter> SrcFilterChanged { get; set; }
        public Action<LaneFilter> DestFilterChanged { get; set; }
        public Action<LaneMappingMethod> MappingMethodChanged { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and connects their events. SuspendLayout and ResumeLayout
        /// group the layout work, and the label about Dest and Src counts sits under the two filter
        /// boxes so the user can compare them.
        /// </summary>
        private void InitializeComponent()
        {
            this.closeButton = new Button();
            this.comboBoxSrcFilter = new ComboBox();
            this.comboBoxDestFilter = new ComboBox();
            this.lblFilterOK = new Label();
            this.comboBoxMappingMethod = new ComboBox();
            this.lblMappingMethod = new Label();
            this.groupBoxSrcFilter = new GroupBox();
            this.lblSrcFilterResultsCount = new Label();
            this.groupBoxDestFilter = new GroupBox();
            this.lblDestFilterResultsCount = new Label();
            this.groupBoxSrcFilter.SuspendLayout();
            this.groupBoxDestFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Location = new Point(209, 493);
            this.closeButton.Margin = new Padding(4, 3, 4, 3);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(134, 126);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // comboBoxSrcFilter
            // 
            this.comboBoxSrcFilter.FormattingEnabled = true;
            this.comboBoxSrcFilter.Location = new Point(7, 22);
            this.comboBoxSrcFilter.Margin = new Padding(4, 3, 4, 3);
            this.comboBoxSrcFilter.Name = "comboBoxSrcFilter";
            this.comboBoxSrcFilter.Size = new Size(314, 23);
            this.comboBoxSrcFilter.TabIndex = 3;
            this.comboBoxSrcFilter.SelectedIndexChanged += new EventHandler(this.comboBoxSrcFilter_SelectedIndexChanged);
            // 
            // comboBoxDestFilter
            // 
            this.comboBoxDestFilter.FormattingEnabled = true;
            this.comboBoxDestFilter.Location = new Point(10, 22);
            this.comboBoxDestFilter.Margin = new Padding(4, 3, 4, 3);
            this.comboBoxDestFilter.Name = "comboBoxDestFilter";
            this.comboBoxDestFilter.Size = new Size(311, 23);
            this.comboBoxDestFilter.TabIndex = 5;
            this.comboBoxDestFilter.SelectedIndexChanged += new EventHandler(this.comboBoxDestFilter_SelectedIndexChanged);
            // 
            // lblFilterOK
            // 
            this.lblFilterOK.AutoSize = true;
            this.lblFilterOK.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.lblFilterOK.Location = new Point(14, 249);
            this.lblFilterOK.Margin = new Padding(4, 0, 4, 0);
            this.lblFilterOK.Name = "lblFilterOK";
            this.lblFilterOK.Size = new Size(248, 24);
            this.lblFilterOK.TabIndex = 6;
            this.lblFilterOK.Text = "Counts must be: Dest >= Src";
            // 
            // comboBoxMappingMethod
            // 
            this.comboBoxMappingMethod.FormattingEnabled = true;
            this.comboBoxMappingMethod.Location = new Point(12, 407);
            this.comboBoxMappingMethod.Margin = new Padding(4, 3, 4, 3);
            this.comboBoxMappingMethod.Name = "comboBoxMappingMethod";
            this.comboBoxMappingMethod.Size = new Size(324, 23);
            this.comboBoxMappingMethod.TabIndex = 7;
            this.comboBoxMappingMethod.SelectedIndexChanged += new EventHandler(this.comboBoxMappingMethod_SelectedIndexChanged);
            // 
            // lblMappingMethod
            // 
            this.lblMappingMethod.AutoSize = true;
            this.lblMappingMethod.Location = new Point(21, 367);
            this.lblMappingMethod.Margin = new Padding(4, 0, 4, 0);
            this.lblMappingMethod.Name = "lblMappingMethod";
            this.lblMappingMethod.Size = new Size(100, 15);
            this.lblMappingMethod.TabIndex = 8;
            this.lblMappingMethod.Text = "Mapping Method";
            // 
            // groupBoxSrcFilter
            // 
            this.groupBoxSrcFilter.Controls.Add(this.lblSrcFilterResultsCount);
            this.groupBoxSrcFilter.Controls.Add(this.comboBoxSrcFilter);
            this.groupBoxSrcFilter.Location = new Point(14, 14);
            this.groupBoxSrcFilter.Margin = new Padding(4, 3, 4, 3);
            this.groupBoxSrcFilter.Name = "groupBoxSrcFilter";
            this.groupBoxSrcFilter.Padding = new Padding(4, 3, 4, 3);
            this.groupBoxSrcFilter.Size = new Size(329, 99);
            this.groupBoxSrcFilter.TabIndex = 9;
            this.groupBoxSrcFilter.TabStop = false;
            this.groupBoxSrcFilter.Text = "Src Filter";
            // 
            // lblSrcFilterResultsCount
            // 
            this.lblSrcFilterResultsCount.AutoSize = true;
            this.lblSrcFilterResultsCount.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.lblSrcFilterResultsCount.Location = new Point(2, 60);
            this.lblSrcFilterResultsCount.Margin = new Padding(4, 0, 4, 0);
            this.lblSrcFilterResultsCount.Name = "lblSrcFilterResultsCount";
            this.lblSrcFilterResultsCount.Size = new Size(67, 20);
            this.lblSrcFilterResultsCount.TabIndex = 10;
            this.lblSrcFilterResultsCount.Text = "Results:";
            // 
            // groupBoxDestFilter
            // 
            this.groupBoxDestFilter.Controls.Add(this.lblDestFilterResultsCount);
            this.groupBoxDestFilter.Controls.Add(this.comboBoxDestFilter);
            this.groupBoxDestFilter.Location = new Point(14, 120);
            this.groupBoxDestFilter.Margin = new Padding(4, 3, 4, 3);
            this.groupBoxDestFilter.Name = "groupBoxDestFilter";
            this.groupBoxDestFilter.Padding = new Padding(4, 3, 4, 3);
            this.groupBoxDestFilter.Size = new Size(329, 99);
            this.groupBoxDestFilter.TabIndex = 10;
            this.groupBoxDestFilter.TabStop = false;
            this.groupBoxDestFilter.Text = "Dest Filter";
            // 
            // lblDestFilterResultsCount
            // 
            this.lblDestFilterResultsCount.AutoSize = true;
            this.lblDestFilterResultsCount.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.lblDestFilterResultsCount.Location = new Point(2, 60);
            this.lblDestFilterResultsCount.Margin = new Padding(4, 0, 4, 0);
            this.lblDestFilterResultsCount.Name = "lblDestFilterResultsCount";
            this.lblDestFilterResultsCount.Size = new Size(67, 20);
            this.lblDestFilterResultsCount.TabIndex = 10;
            this.lblDestFilterResultsCount.Text = "Results:";
            // 
            // FormCrossing
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(357, 632);
            this.Controls.Add(this.groupBoxDestFilter);
            this.Controls.Add(this.groupBoxSrcFilter);
            this.Controls.Add(this.lblMappingMethod);
            this.Controls.Add(this.comboBoxMappingMethod);
            this.Controls.Add(this.lblFilterOK);
            this.Controls.Add(this.closeButton);
            this.Margin = new Padding(4, 3, 4, 3);
            this.Name = "FormCrossing";
            this.Text = "FormCrossing";
            this.FormClosing += new FormClosingEventHandler(this.FormCrossing_FormClosing);
            this.Load += new EventHandler(this.FormCrossing_Load);
            this.groupBoxSrcFilter.ResumeLayout(false);
            this.groupBoxSrcFilter.PerformLayout();
            this.groupBoxDestFilter.ResumeLayout(false);
            this.groupBoxDestFilter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
