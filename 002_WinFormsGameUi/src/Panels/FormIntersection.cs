/*
 * Shows a Windows Forms dialog for editing an intersection's traffic controller type, its stage
 * count and its green time per stage. The combo box holds a "(none)" entry followed by the items
 * from TrafficController.GetList(). A selection goes through the ControllerType setter, which also
 * turns the stages spinner on or off. Both nullable int properties read a disabled spinner as
 * null, and writing null disables that spinner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.MyUI;

namespace WinFormsGameUi.Panels
{
    public class FormIntersection : Form, IFormIntersection
    {
        /// <summary>
        /// When this placeholder string is selected, ControllerType returns null because the string
        /// cannot be cast to TrafficController.
        /// </summary>
        static string itemNone = "(none)";

        private IContainer components;
        private Button closeButton;
        private Label label4;
        private ComboBox comboBox1;
        private Label label1;
        private NumericUpDownWithAuto numericUpDownStages;
        private NumericUpDownWithAuto numericUpDownTimeGreen;
        private Label label2;

        public FormIntersection()
        {
            InitializeComponent();

            comboBox1.Items.Add(itemNone);
            // The ControllerType setter later matches against these list items by runtime class
            // name, not by reference.
            comboBox1.Items.AddRange(TrafficController.GetList().ToArray());
        }

        private void form_Closing(object? sender, FormClosingEventArgs e)
        {
            // keep the form instance alive to retain the location as long as the game lasts.
            e.Cancel = true;
            Visible = false;
        }

        private void closeButton_Click(object sender, EventArgs e)
            => Visible = false;

        public TrafficController? ControllerType
        {
            get => comboBox1.SelectedItem as TrafficController;
            set
            {
                if (value is null)
                {
                    comboBox1.SelectedItem = itemNone;
                    // Disabling the spinner makes StageCount read null until a controller is
                    // chosen.
                    numericUpDownStages.Enabled = false;
                }
                else
                {
                    // For example, a value of the same class as a list item, but a different
                    // instance, still selects that list item; if no class name matches, tc stays
                    // null and the selection is cleared.
                    var controllerType = value.GetType().Name;
                    TrafficController? tc = null;
                    foreach (var item in comboBox1.Items)
                    {
                        if (item.GetType().Name == controllerType)
                        {
                            tc = item as TrafficController;
                            break;
                        }
                    }
                    // Changing SelectedItem can raise comboBox1_SelectedIndexChanged, which calls
                    // this setter again with the list item itself.
                    comboBox1.SelectedItem = tc;
                    numericUpDownStages.Enabled = true;
                }
            }
        }

        public int? StageCount
        {
            // The Enabled flag, not the number shown, decides whether a value exists.
            get => numericUpDownStages.Enabled ? (int)numericUpDownStages.Value : null;
            set
            {
                if (value == null)
                {
                    // The spinner is reset to 0 before it is disabled.
                    numericUpDownStages.Value = 0;
                    numericUpDownStages.Enabled = false;
                }
                else
                {
                    numericUpDownStages.Value = value.Value;
                    numericUpDownStages.Enabled = true;
                }
            }
        }

        public int? TimeGreenSec
        {
            get => numericUpDownTimeGreen.Enabled ? (int)numericUpDownTimeGreen.Value : null;
            set
            {
                if (value == null)
                {
                    // The green time is reset to 30 seconds before the spinner is disabled.
                    numericUpDownTimeGreen.Value = 30;
                    numericUpDownTimeGreen.Enabled = false;
                }
                else
                {
                    numericUpDownTimeGreen.Value = value.Value;
                    numericUpDownTimeGreen.Enabled = true;
                }
            }
        }

        private void FormIntersection_Load(object sender, EventArgs e)
        {
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            var controllerType = comboBox1.SelectedItem as TrafficController;
            // Sends a UI selection through the property setter so the stages spinner follows it.
            this.ControllerType = controllerType;
        }

        private void numericUpDownStages_ValueChanged(object sender, EventArgs e)
            => this.StageCount = (int)numericUpDownStages.Value;

        private void numericUpDownTimeGreen_ValueChanged(object sender, EventArgs e)
            => this.TimeGreenSec = (int)numericUpDownTimeGreen.Value;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The green-time spinner runs from NumericUpDownWithAuto.AutoValue up to 300 seconds;
        /// BeginInit and SuspendLayout batch these settings until EndInit and ResumeLayout.
        /// </summary>
        private void InitializeComponent()
        {
            this.closeButton = new Button();
            this.label4 = new Label();
            this.comboBox1 = new ComboBox();
            this.label1 = new Label();
            this.numericUpDownStages = new NumericUpDownWithAuto();
            this.numericUpDownTimeGreen = new NumericUpDownWithAuto();
            this.label2 = new Label();
            ((ISupportInitialize)(this.numericUpDownStages)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownTimeGreen)).BeginInit();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Location = new Point(519, 14);
            this.closeButton.Margin = new Padding(4, 3, 4, 3);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(134, 126);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            this.label4.Location = new Point(10, 10);
            this.label4.Margin = new Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(96, 16);
            this.label4.TabIndex = 5;
            this.label4.Text = "Controller type:";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(113, 8);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(276, 23);
            this.comboBox1.TabIndex = 6;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            this.label1.Location = new Point(10, 40);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(53, 16);
            this.label1.TabIndex = 7;
            this.label1.Text = "Stages:";
            // 
            // numericUpDownStages
            // 
            this.numericUpDownStages.Location = new Point(269, 37);
            this.numericUpDownStages.Name = "numericUpDownStages";
            this.numericUpDownStages.Size = new Size(120, 23);
            this.numericUpDownStages.TabIndex = 9;
            this.numericUpDownStages.Value = 1;
            this.numericUpDownStages.ValueChanged += new EventHandler(this.numericUpDownStages_ValueChanged);
            // 
            // numericUpDownTimeGreen
            // 
            this.numericUpDownTimeGreen.Location = new Point(269, 66);
            this.numericUpDownTimeGreen.Name = "numericUpDownTimeGreen";
            this.numericUpDownTimeGreen.Size = new Size(120, 23);
            this.numericUpDownTimeGreen.TabIndex = 10;
            this.numericUpDownTimeGreen.Minimum = NumericUpDownWithAuto.AutoValue;
            this.numericUpDownTimeGreen.Maximum = 300;
            this.numericUpDownTimeGreen.Value = 1;
            this.numericUpDownTimeGreen.ValueChanged += new EventHandler(this.numericUpDownTimeGreen_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.Location = new Point(10, 69);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(172, 16);
            this.label2.TabIndex = 11;
            this.label2.Text = "Time green per stage (sec):";
            // 
            // FormIntersection
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(667, 309);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownTimeGreen);
            this.Controls.Add(this.numericUpDownStages);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.closeButton);
            this.Margin = new Padding(4, 3, 4, 3);
            this.Name = "FormIntersection";
            this.Text = "Intersection Attributes";
            this.FormClosing += new FormClosingEventHandler(this.form_Closing);
            this.Load += new EventHandler(this.FormIntersection_Load);
            ((ISupportInitialize)(this.numericUpDownStages)).EndInit();
            ((ISupportInitialize)(this.numericUpDownTimeGreen)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
