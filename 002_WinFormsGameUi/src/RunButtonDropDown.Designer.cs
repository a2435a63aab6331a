namespace WinFormsGameUi
{
    partial class RunButtonDropDown
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labeledTrackBar1 = new WinFormsGameUi.LabeledTrackBar();
            this.pickerStartDate = new System.Windows.Forms.DateTimePicker();
            this.pickerEndDate = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pickerStartTime = new System.Windows.Forms.DateTimePicker();
            this.pickerEndTime = new System.Windows.Forms.DateTimePicker();
            this.chkRunIndefinitely = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lblWorldDateTime = new System.Windows.Forms.Label();
            this.btnResetWorldDateTime = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labeledTrackBar1
            // 
            this.labeledTrackBar1.Location = new System.Drawing.Point(4, 0);
            this.labeledTrackBar1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.labeledTrackBar1.Name = "labeledTrackBar1";
            this.labeledTrackBar1.Size = new System.Drawing.Size(310, 98);
            this.labeledTrackBar1.TabIndex = 0;
            this.labeledTrackBar1.Title = null;
            this.labeledTrackBar1.Load += new System.EventHandler(this.labeledTrackBar1_Load);
            // 
            // pickerStartDate
            // 
            this.pickerStartDate.Location = new System.Drawing.Point(4, 142);
            this.pickerStartDate.Name = "pickerStartDate";
            this.pickerStartDate.Size = new System.Drawing.Size(200, 23);
            this.pickerStartDate.TabIndex = 1;
            // 
            // pickerEndDate
            // 
            this.pickerEndDate.Location = new System.Drawing.Point(4, 206);
            this.pickerEndDate.Name = "pickerEndDate";
            this.pickerEndDate.Size = new System.Drawing.Size(200, 23);
            this.pickerEndDate.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-1, 114);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Start:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0, 179);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 15);
            this.label2.TabIndex = 4;
            this.label2.Text = "End:";
            // 
            // pickerStartTime
            // 
            this.pickerStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.pickerStartTime.Location = new System.Drawing.Point(208, 142);
            this.pickerStartTime.Name = "pickerStartTime";
            this.pickerStartTime.Size = new System.Drawing.Size(106, 23);
            this.pickerStartTime.TabIndex = 5;
            // 
            // pickerEndTime
            // 
            this.pickerEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.pickerEndTime.Location = new System.Drawing.Point(208, 206);
            this.pickerEndTime.Name = "pickerEndTime";
            this.pickerEndTime.Size = new System.Drawing.Size(106, 23);
            this.pickerEndTime.TabIndex = 6;
            // 
            // chkRunIndefinitely
            // 
            this.chkRunIndefinitely.AutoSize = true;
            this.chkRunIndefinitely.Location = new System.Drawing.Point(4, 236);
            this.chkRunIndefinitely.Name = "chkRunIndefinitely";
            this.chkRunIndefinitely.Size = new System.Drawing.Size(109, 19);
            this.chkRunIndefinitely.TabIndex = 7;
            this.chkRunIndefinitely.Text = "Run Indefinitely";
            this.chkRunIndefinitely.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(-1, 269);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 15);
            this.label3.TabIndex = 8;
            this.label3.Text = "Current:";
            // 
            // lblWorldDateTime
            // 
            this.lblWorldDateTime.AutoSize = true;
            this.lblWorldDateTime.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblWorldDateTime.Location = new System.Drawing.Point(4, 294);
            this.lblWorldDateTime.Name = "lblWorldDateTime";
            this.lblWorldDateTime.Size = new System.Drawing.Size(122, 17);
            this.lblWorldDateTime.TabIndex = 9;
            this.lblWorldDateTime.Text = "lblWorldDateTime";
            // 
            // btnResetWorldDateTime
            // 
            this.btnResetWorldDateTime.Location = new System.Drawing.Point(261, 274);
            this.btnResetWorldDateTime.Name = "btnResetWorldDateTime";
            this.btnResetWorldDateTime.Size = new System.Drawing.Size(53, 40);
            this.btnResetWorldDateTime.TabIndex = 10;
            this.btnResetWorldDateTime.Text = "Reset";
            this.btnResetWorldDateTime.UseVisualStyleBackColor = true;
            this.btnResetWorldDateTime.Click += new System.EventHandler(this.btnResetWorldDateTime_Click);
            // 
            // RunButtonDropDown
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnResetWorldDateTime);
            this.Controls.Add(this.lblWorldDateTime);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chkRunIndefinitely);
            this.Controls.Add(this.pickerEndTime);
            this.Controls.Add(this.pickerStartTime);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pickerEndDate);
            this.Controls.Add(this.pickerStartDate);
            this.Controls.Add(this.labeledTrackBar1);
            this.Name = "RunButtonDropDown";
            this.Size = new System.Drawing.Size(317, 317);
            this.Load += new System.EventHandler(this.RunButtonDropDown_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private LabeledTrackBar labeledTrackBar1;
        private System.Windows.Forms.DateTimePicker pickerStartDate;
        private System.Windows.Forms.DateTimePicker pickerEndDate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker pickerStartTime;
        private System.Windows.Forms.DateTimePicker pickerEndTime;
        private System.Windows.Forms.CheckBox chkRunIndefinitely;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblWorldDateTime;
        private System.Windows.Forms.Button btnResetWorldDateTime;
    }
}
