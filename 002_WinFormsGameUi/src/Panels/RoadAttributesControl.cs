using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsGame1.CityXaml_1_0_7;

namespace WinFormsGameUi.Panels
{
    /// <summary>
    /// Edits a road's attributes: name, lane counts, widths and speed limit. Each width and the
    /// speed limit has a text box and a slider kept in step by a ScaledLink.
    /// </summary>
    public class RoadAttributesControl : UserControl
    {
        /// <summary>
        /// Slider steps per unit: widths and speed in tenths.
        /// </summary>
        private const int scale = 10;

        private RoadAttributes attributes;

        private TextBox txtName;
        private NumericUpDown numLeft;
        private NumericUpDown numStraight;
        private NumericUpDown numRight;
        private NumericUpDown numWithinIntersection;
        private ScaledLink laneWidth;
        private ScaledLink shoulderWidthInner;
        private ScaledLink shoulderWidthOuter;
        private ScaledLink speedLimit;

        public RoadAttributesControl()
        {
            int y = 8;
            txtName = new TextBox { Location = new Point(175, y), Size = new Size(225, 23) };
            Controls.Add(new Label { Text = "Name:", AutoSize = true, Location = new Point(8, y + 3) });
            Controls.Add(txtName);
            y += 30;

            numLeft = addCount("Left-turn lanes:", ref y);
            numStraight = addCount("Straight lanes:", ref y);
            numRight = addCount("Right-turn lanes:", ref y);
            numWithinIntersection = addCount("Lanes in intersection:", ref y);

            laneWidth = addScaled("Lane width (m):", (int)(RoadAttributes.Constraints.LaneWidthMin * scale), 15 * scale, ref y);
            shoulderWidthInner = addScaled("Inner shoulder (m):", 0, 10 * scale, ref y);
            shoulderWidthOuter = addScaled("Outer shoulder (m):", 0, 10 * scale, ref y);
            speedLimit = addScaled("Speed limit (m/s):", 1 * scale, 60 * scale, ref y);

            Size = new Size(405, y + 4);
        }

        private NumericUpDown addCount(string text, ref int y)
        {
            var num = new NumericUpDown { Minimum = 0, Maximum = 20, Location = new Point(175, y), Size = new Size(60, 23) };
            Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(8, y + 3) });
            Controls.Add(num);
            y += 30;
            return num;
        }

        private ScaledLink addScaled(string text, int minimum, int maximum, ref int y)
        {
            var box = new TextBox { Location = new Point(175, y), Size = new Size(60, 23) };
            var bar = new TrackBar { Minimum = minimum, Maximum = maximum, TickStyle = TickStyle.None, AutoSize = false, Location = new Point(240, y), Size = new Size(160, 28) };
            Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(8, y + 3) });
            Controls.Add(box);
            Controls.Add(bar);
            y += 32;
            return new ScaledLink(scale, box, bar);
        }

        /// <summary>
        /// Reading gives a copy of the attributes last set, with the edits made here; the set
        /// object itself is not changed. A lane count is only set on the copy when it changed, as
        /// setting it rebuilds and reorders the lanes.
        /// </summary>
        public RoadAttributes ForwardAttributes
        {
            get
            {
                if (attributes == null)
                {
                    return null;
                }

                RoadAttributes a = attributes.Clone();

                if (txtName.Text != (a.Name ?? ""))
                {
                    a.Name = txtName.Text;
                }

                if (a.NumLeft != (int)numLeft.Value)
                {
                    a.NumLeft = (int)numLeft.Value;
                }

                if (a.NumStraight != (int)numStraight.Value)
                {
                    a.NumStraight = (int)numStraight.Value;
                }

                if (a.NumRight != (int)numRight.Value)
                {
                    a.NumRight = (int)numRight.Value;
                }

                if (a.NumWithinIntersection != (int)numWithinIntersection.Value)
                {
                    a.NumWithinIntersection = (int)numWithinIntersection.Value;
                }

                a.LaneWidth = read(laneWidth, a.LaneWidth);
                a.ShoulderWidthInner = read(shoulderWidthInner, a.ShoulderWidthInner);
                a.ShoulderWidthOuter = read(shoulderWidthOuter, a.ShoulderWidthOuter);
                a.SpeedLimit = read(speedLimit, a.SpeedLimit);
                return a;
            }

            set
            {
                attributes = value;

                if (value == null)
                {
                    return;
                }

                txtName.Text = value.Name;
                numLeft.Value = value.NumLeft;
                numStraight.Value = value.NumStraight;
                numRight.Value = value.NumRight;
                numWithinIntersection.Value = value.NumWithinIntersection;
                // Through decimal, a float such as 0.1 shows as 0.1 rather than 0.100000001490116.
                laneWidth.SetTextValue((double)(decimal)value.LaneWidth);
                shoulderWidthInner.SetTextValue((double)(decimal)value.ShoulderWidthInner);
                shoulderWidthOuter.SetTextValue((double)(decimal)value.ShoulderWidthOuter);
                speedLimit.SetTextValue((double)(decimal)value.SpeedLimit);
            }
        }

        /// <summary>
        /// The number in the link's text box, or the old value when the text is not a number.
        /// </summary>
        private static float read(ScaledLink link, float old)
        {
            return float.TryParse(link.TextBox.Text, out float f) ? f : old;
        }
    }
}
