namespace WinFormsGameUi.Panels
{
    partial class FormClothoid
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.trackBarLengthNeg = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.trackBarLengthIncrement = new System.Windows.Forms.TrackBar();
            this.trackBarRadiusFinal = new System.Windows.Forms.TrackBar();
            this.lblLengthNeg = new System.Windows.Forms.Label();
            this.lblLengthIncrement = new System.Windows.Forms.Label();
            this.lblRadiusFinal = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.trackBarRotation = new System.Windows.Forms.TrackBar();
            this.lblRotation = new System.Windows.Forms.Label();
            this.chkReflection = new System.Windows.Forms.CheckBox();
            this.trackBarTranslationX = new System.Windows.Forms.TrackBar();
            this.trackBarTranslationY = new System.Windows.Forms.TrackBar();
            this.lblTranslationX = new System.Windows.Forms.Label();
            this.lblTranslationY = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.trackBarLengthPos = new System.Windows.Forms.TrackBar();
            this.lblLengthPos = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLengthNeg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLengthIncrement)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRadiusFinal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRotation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarTranslationX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarTranslationY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLengthPos)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBarLengthNeg
            // 
            this.trackBarLengthNeg.Location = new System.Drawing.Point(129, 25);
            this.trackBarLengthNeg.Name = "trackBarLengthNeg";
            this.trackBarLengthNeg.Size = new System.Drawing.Size(307, 45);
            this.trackBarLengthNeg.TabIndex = 0;
            this.trackBarLengthNeg.Scroll += new System.EventHandler(this.trackBarLengthNeg_Scroll);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Length";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(101, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Length increment";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 110);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 15);
            this.label3.TabIndex = 3;
            this.label3.Text = "Radius final";
            // 
            // trackBarLengthIncrement
            // 
            this.trackBarLengthIncrement.Location = new System.Drawing.Point(129, 76);
            this.trackBarLengthIncrement.Name = "trackBarLengthIncrement";
            this.trackBarLengthIncrement.Size = new System.Drawing.Size(659, 45);
            this.trackBarLengthIncrement.TabIndex = 4;
            this.trackBarLengthIncrement.Scroll += new System.EventHandler(this.trackBarLengthIncrement_Scroll);
            // 
            // trackBarRadiusFinal
            // 
            this.trackBarRadiusFinal.Location = new System.Drawing.Point(129, 127);
            this.trackBarRadiusFinal.Name = "trackBarRadiusFinal";
            this.trackBarRadiusFinal.Size = new System.Drawing.Size(659, 45);
            this.trackBarRadiusFinal.TabIndex = 5;
            this.trackBarRadiusFinal.Scroll += new System.EventHandler(this.trackBarRadiusFinal_Scroll);
            // 
            // lblLengthNeg
            // 
            this.lblLengthNeg.AutoSize = true;
            this.lblLengthNeg.Location = new System.Drawing.Point(327, 7);
            this.lblLengthNeg.Name = "lblLengthNeg";
            this.lblLengthNeg.Size = new System.Drawing.Size(70, 15);
            this.lblLengthNeg.TabIndex = 6;
            this.lblLengthNeg.Text = "Length final";
            // 
            // lblLengthIncrement
            // 
            this.lblLengthIncrement.AutoSize = true;
            this.lblLengthIncrement.Location = new System.Drawing.Point(794, 59);
            this.lblLengthIncrement.Name = "lblLengthIncrement";
            this.lblLengthIncrement.Size = new System.Drawing.Size(70, 15);
            this.lblLengthIncrement.TabIndex = 7;
            this.lblLengthIncrement.Text = "Length final";
            // 
            // lblRadiusFinal
            // 
            this.lblRadiusFinal.AutoSize = true;
            this.lblRadiusFinal.Location = new System.Drawing.Point(794, 110);
            this.lblRadiusFinal.Name = "lblRadiusFinal";
            this.lblRadiusFinal.Size = new System.Drawing.Size(70, 15);
            this.lblRadiusFinal.TabIndex = 8;
            this.lblRadiusFinal.Text = "Length final";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 161);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(52, 15);
            this.label4.TabIndex = 9;
            this.label4.Text = "Rotation";
            // 
            // trackBarRotation
            // 
            this.trackBarRotation.Location = new System.Drawing.Point(129, 178);
            this.trackBarRotation.Name = "trackBarRotation";
            this.trackBarRotation.Size = new System.Drawing.Size(659, 45);
            this.trackBarRotation.TabIndex = 10;
            this.trackBarRotation.Scroll += new System.EventHandler(this.trackBarRotation_Scroll);
            // 
            // lblRotation
            // 
            this.lblRotation.AutoSize = true;
            this.lblRotation.Location = new System.Drawing.Point(794, 161);
            this.lblRotation.Name = "lblRotation";
            this.lblRotation.Size = new System.Drawing.Size(70, 15);
            this.lblRotation.TabIndex = 11;
            this.lblRotation.Text = "Length final";
            // 
            // chkReflection
            // 
            this.chkReflection.AutoSize = true;
            this.chkReflection.Location = new System.Drawing.Point(20, 248);
            this.chkReflection.Name = "chkReflection";
            this.chkReflection.Size = new System.Drawing.Size(62, 19);
            this.chkReflection.TabIndex = 12;
            this.chkReflection.Text = "Reflect";
            this.chkReflection.UseVisualStyleBackColor = true;
            this.chkReflection.CheckedChanged += new System.EventHandler(this.chkReflection_CheckedChanged);
            // 
            // trackBarTranslationX
            // 
            this.trackBarTranslationX.Location = new System.Drawing.Point(129, 248);
            this.trackBarTranslationX.Name = "trackBarTranslationX";
            this.trackBarTranslationX.Size = new System.Drawing.Size(659, 45);
            this.trackBarTranslationX.TabIndex = 13;
            this.trackBarTranslationX.Scroll += new System.EventHandler(this.trackBarTranslationX_Scroll);
            // 
            // trackBarTranslationY
            // 
            this.trackBarTranslationY.Location = new System.Drawing.Point(129, 293);
            this.trackBarTranslationY.Name = "trackBarTranslationY";
            this.trackBarTranslationY.Size = new System.Drawing.Size(659, 45);
            this.trackBarTranslationY.TabIndex = 14;
            this.trackBarTranslationY.Scroll += new System.EventHandler(this.trackBarTranslationY_Scroll);
            // 
            // lblTranslationX
            // 
            this.lblTranslationX.AutoSize = true;
            this.lblTranslationX.Location = new System.Drawing.Point(794, 252);
            this.lblTranslationX.Name = "lblTranslationX";
            this.lblTranslationX.Size = new System.Drawing.Size(70, 15);
            this.lblTranslationX.TabIndex = 15;
            this.lblTranslationX.Text = "Length final";
            // 
            // lblTranslationY
            // 
            this.lblTranslationY.AutoSize = true;
            this.lblTranslationY.Location = new System.Drawing.Point(794, 293);
            this.lblTranslationY.Name = "lblTranslationY";
            this.lblTranslationY.Size = new System.Drawing.Size(70, 15);
            this.lblTranslationY.TabIndex = 16;
            this.lblTranslationY.Text = "Length final";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(245, 7);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 15);
            this.label5.TabIndex = 17;
            this.label5.Text = "Neg";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(576, 7);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(26, 15);
            this.label6.TabIndex = 18;
            this.label6.Text = "Pos";
            // 
            // trackBarLengthPos
            // 
            this.trackBarLengthPos.Location = new System.Drawing.Point(442, 25);
            this.trackBarLengthPos.Name = "trackBarLengthPos";
            this.trackBarLengthPos.Size = new System.Drawing.Size(307, 45);
            this.trackBarLengthPos.TabIndex = 19;
            this.trackBarLengthPos.Scroll += new System.EventHandler(this.trackBarLengthPos_Scroll);
            // 
            // lblLengthPos
            // 
            this.lblLengthPos.AutoSize = true;
            this.lblLengthPos.Location = new System.Drawing.Point(638, 7);
            this.lblLengthPos.Name = "lblLengthPos";
            this.lblLengthPos.Size = new System.Drawing.Size(70, 15);
            this.lblLengthPos.TabIndex = 20;
            this.lblLengthPos.Text = "Length final";
            // 
            // FormClothoid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(858, 355);
            this.Controls.Add(this.lblLengthPos);
            this.Controls.Add(this.trackBarLengthPos);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lblTranslationY);
            this.Controls.Add(this.lblTranslationX);
            this.Controls.Add(this.trackBarTranslationY);
            this.Controls.Add(this.trackBarTranslationX);
            this.Controls.Add(this.chkReflection);
            this.Controls.Add(this.lblRotation);
            this.Controls.Add(this.trackBarRotation);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblRadiusFinal);
            this.Controls.Add(this.lblLengthIncrement);
            this.Controls.Add(this.lblLengthNeg);
            this.Controls.Add(this.trackBarRadiusFinal);
            this.Controls.Add(this.trackBarLengthIncrement);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.trackBarLengthNeg);
            this.Name = "FormClothoid";
            this.Text = "FormClothoid";
            this.Load += new System.EventHandler(this.FormClothoid_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLengthNeg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLengthIncrement)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRadiusFinal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRotation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarTranslationX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarTranslationY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLengthPos)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TrackBar trackBarLengthNeg;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TrackBar trackBarLengthIncrement;
        private System.Windows.Forms.TrackBar trackBarRadiusFinal;
        private System.Windows.Forms.Label lblLengthNeg;
        private System.Windows.Forms.Label lblLengthIncrement;
        private System.Windows.Forms.Label lblRadiusFinal;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TrackBar trackBarRotation;
        private System.Windows.Forms.Label lblRotation;
        private System.Windows.Forms.CheckBox chkReflection;
        private System.Windows.Forms.TrackBar trackBarTranslationX;
        private System.Windows.Forms.TrackBar trackBarTranslationY;
        private System.Windows.Forms.Label lblTranslationX;
        private System.Windows.Forms.Label lblTranslationY;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TrackBar trackBarLengthPos;
        private System.Windows.Forms.Label lblLengthPos;
    }
}
