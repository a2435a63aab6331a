/*
 * Provides colour utilities. MultiLerp blends across an evenly spaced list of XNA colours. The
 * converters map between XNA and System.Drawing colours and keep only red, green and blue.
 * GreenYellowRed is a lazily created three-colour palette. The nested Gradient places colour stops
 * at arbitrary double values and interpolates between the nearest stops, with GetColor, minColor
 * and maxColor each scanning the stop dictionary in turn.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using WindowsGame1;
using System.Drawing;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;

namespace WindowsGame1
{
    public class ColorHelper
    {
        static Microsoft.Xna.Framework.Color[] _greenYellowRed;
        /// <summary>
        /// Expects amount in 0..1. For example, 0.75 with three colours gives a = 1.5, lower 1,
        /// higher 2 and adj 0.5, so the result lies halfway between the second and third colours.
        /// At amount 1, lower is the last index and higher is held there too.
        /// </summary>
        public static Microsoft.Xna.Framework.Color MultiLerp(float amount, params Microsoft.Xna.Framework.Color[] colors)
        {
            float a = amount * (colors.Length - 1);
            int lower = (int)a;
            int higher = lower == colors.Length - 1 ? lower : lower + 1;

            Microsoft.Xna.Framework.Color colorBelow = colors[lower];
            Microsoft.Xna.Framework.Color colorAbove = colors[higher];

            float adj = -lower + a;

            Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.Lerp(colorBelow, colorAbove, adj);

            return color;
        }

        /// <summary>
        /// Alpha is not carried across: the three-argument constructors in both directions produce
        /// fully opaque colours.
        /// </summary>
        public static System.Drawing.Color ToSystemDrawing(Microsoft.Xna.Framework.Color c) =>
            System.Drawing.Color.FromArgb(c.R, c.G, c.B);

        public static Microsoft.Xna.Framework.Color ToXna(System.Drawing.Color c) =>
            new Microsoft.Xna.Framework.Color(c.R, c.G, c.B);

        /// <summary>
        /// The same array instance is returned on every call, so changing its elements changes the
        /// palette for every caller.
        /// </summary>
        public static Microsoft.Xna.Framework.Color[] GreenYellowRed
        {
            get
            {
                if (_greenYellowRed == null)
                {
                    _greenYellowRed = new Microsoft.Xna.Framework.Color[] { Microsoft.Xna.Framework.Color.Green, Microsoft.Xna.Framework.Color.Yellow, Microsoft.Xna.Framework.Color.Red };
                }
                return _greenYellowRed;
            }
        }

        public class Gradient
        {
            private Dictionary<double, Microsoft.Xna.Framework.Color> _gradientStops = new Dictionary<double, Microsoft.Xna.Framework.Color>();

            /// <summary>
            /// Dictionary.Add throws if a stop already exists at the same value.
            /// </summary>
            public void SetGradientStop(double value, Microsoft.Xna.Framework.Color color)
            {
                _gradientStops.Add(value, color);
            }

            /// <summary>
            /// Values past either end clamp to the end stop's colour. With no stops at all,
            /// minColor/maxColor throw on the empty nullable.
            /// </summary>
            public Microsoft.Xna.Framework.Color GetColor(double value)
            {
                KeyValuePair<double, Microsoft.Xna.Framework.Color>? below = null;
                KeyValuePair<double, Microsoft.Xna.Framework.Color>? above = null;
                KeyValuePair<double, Microsoft.Xna.Framework.Color>? exactMatch = null;

                // The loop finds the nearest stop below and the nearest stop above value, and
                // stops early on an exact match. For example, with stops 0 (green) and 10 (red),
                // value 2.5 gives amount 0.25, a colour a quarter of the way to red.
                foreach (var kvp in _gradientStops)
                {
                    if (value == kvp.Key)
                    {
                        exactMatch = kvp;
                        break;
                    }
                    else if (value > kvp.Key)
                    {
                        if (below == null || kvp.Key > below.Value.Key)
                        {
                            below = kvp;
                        }
                    }
                    else if (value < kvp.Key)
                    {
                        if (above == null || kvp.Key < above.Value.Key)
                        {
                            above = kvp;
                        }
                    }
                }

                if (exactMatch != null)
                {
                    return exactMatch.Value.Value;
                }

                if (above == null)
                {
                    return maxColor();
                }

                if (below == null)
                {
                    return minColor();
                }

                // diff cannot be zero here, because below and above are both set and lie strictly
                // on either side of value.
                double diff = above.Value.Key - below.Value.Key;
                float amount = (float)((value - below.Value.Key) / diff);
                return Microsoft.Xna.Framework.Color.Lerp(below.Value.Value, above.Value.Value, amount);
            }

            private Microsoft.Xna.Framework.Color minColor()
            {
                KeyValuePair<double, Microsoft.Xna.Framework.Color>? below = null;
                foreach (var kvp in _gradientStops)
                {
                    if (below == null || kvp.Key < below.Value.Key)
                    {
                        below = kvp;
                    }
                }
                return below.Value.Value;
            }

            private Microsoft.Xna.Framework.Color maxColor()
            {
                KeyValuePair<double, Microsoft.Xna.Framework.Color>? above = null;
                foreach (var kvp in _gradientStops)
                {
                    if (above == null || kvp.Key > above.Value.Key)
                    {
                        above = kvp;
                    }
                }
                return above.Value.Value;
            }
        }
    }
}
