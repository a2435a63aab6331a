/*
 * Keeps a TextBox and a TrackBar in sync, where the bar's integer value is the text's number times
 * Amount. Moving the bar writes the scaled value as text, and editing the text clamps it to the
 * bar's range and moves the bar. The box is then tinted from an optional gradient: white without
 * one, gray for unparseable text.
 */
using Microsoft.Xna.Framework;
using System;
using System.Numerics;
using System.Drawing;
using System.Windows.Forms;
using WindowsGame1;
using static WindowsGame1.ColorHelper;

namespace WinFormsGameUi.Panels
{
	/// <summary>
	/// a combination of a textbox and trackbar that has slide y position to testbox position
	/// </summary>
	internal class ScaledLink
	{
		private Gradient _gradient = null;
		internal ScaledLink(int amt, TextBox box, TrackBar bar)
		{
			this.Amount = amt;
			this.TextBox = box;
			this.TrackBar = bar;
			bar.Scroll += bar_Scroll;
			box.TextChanged += box_TextChanged;

		}

		public int Amount { get; set; }
		public TextBox TextBox { get; set; }
		public TrackBar TrackBar { get; set; }
		private void bar_Scroll(object sender, EventArgs e)
		{
			// With Amount 100, a bar value of 250 shows as 2.5.
			double val = ((double)TrackBar.Value) / Amount;
			TextBox.Text = val.ToString();
			updateTextBoxBackground(true, val);
		}
		private void box_TextChanged(object sender, EventArgs e)
		{
			TextBox tb = sender as TextBox;
			box_TextChanged_Helper(tb, false);
		}

		private void box_TextChanged_Helper(TextBox box, bool force)
		{
			double val = double.MinValue;
			// This parses TextBox.Text, not the box argument; on failure val is 0, so barval is 0.
			bool ok = double.TryParse(TextBox.Text, out val);
			int barval = (int)(val * Amount);

			// Writing the bound back raises TextChanged again, this time in range.
			if(barval > TrackBar.Maximum)
			{
				box.Text = ((double)TrackBar.Maximum / Amount).ToString();
				TrackBar.Value = TrackBar.Maximum;
			}
			else if (barval < TrackBar.Minimum)
			{
				box.Text = ((double)TrackBar.Minimum / Amount).ToString();
				TrackBar.Value = TrackBar.Minimum;
			}
			else if(box.Modified || force)
			{
				// Only user edits or forced calls move the bar, so text set from bar_Scroll does
				// not feed back into it.
				TrackBar.Value = ok ? barval : 0;
			}
			updateTextBoxBackground(ok, val);
		}

		public void SetTextValue(double value)
		{
			TextBox.Text = value.ToString();
			box_TextChanged_Helper(TextBox, true);
		}

		/// <summary>
		/// non user way of updating color when the grad changes
		/// </summary>
		public void ClampAndRefreshColor()
		{
			// This reruns clamping and tinting on the current text without forcing a bar update.
			box_TextChanged(TextBox, null);
		}

		private void updateTextBoxBackground(bool ok, double value)
		{
			if (ok)
			{
				var color = _gradient == null ? System.Drawing.Color.White : ToSystemDrawing(_gradient.GetColor(value));
				TextBox.BackColor = color;
			}
			else
				TextBox.BackColor = System.Drawing.Color.Gray;
		}

		internal void SetGradient(Gradient g)
		{
			_gradient = g;
		}
	}
}
