// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Color): only the members this project calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// RGBA packed into a uint, R in the low byte, as in XNA.
    /// </summary>
    public struct Color
    {
        private uint packedValue;

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            packedValue = (uint)clamp(r) | ((uint)clamp(g) << 8) | ((uint)clamp(b) << 16) | ((uint)clamp(a) << 24);
        }

        private static int clamp(int value)
        {
            return value < 0 ? 0 : (value > 255 ? 255 : value);
        }

        public byte R { get { return (byte)packedValue; } }
        public byte G { get { return (byte)(packedValue >> 8); } }
        public byte B { get { return (byte)(packedValue >> 16); } }
        public byte A { get { return (byte)(packedValue >> 24); } }

        /// <summary>
        /// The amount is clamped to [0, 1]; every channel is interpolated and truncated.
        /// </summary>
        public static Color Lerp(Color value1, Color value2, float amount)
        {
            amount = MathHelper.Clamp(amount, 0f, 1f);
            return new Color(
                (int)MathHelper.Lerp(value1.R, value2.R, amount),
                (int)MathHelper.Lerp(value1.G, value2.G, amount),
                (int)MathHelper.Lerp(value1.B, value2.B, amount),
                (int)MathHelper.Lerp(value1.A, value2.A, amount));
        }

        public static Color FromNonPremultiplied(int r, int g, int b, int a)
        {
            return new Color(r * a / 255, g * a / 255, b * a / 255, a);
        }

        public override string ToString()
        {
            return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
        }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color DarkSlateGray { get { return new Color(47, 79, 79); } }
        public static Color DeepPink { get { return new Color(255, 20, 147); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color HotPink { get { return new Color(255, 105, 180); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color LightSeaGreen { get { return new Color(32, 178, 170); } }
        public static Color LightSkyBlue { get { return new Color(135, 206, 250); } }
        public static Color LightSlateGray { get { return new Color(119, 136, 153); } }
        public static Color LightYellow { get { return new Color(255, 255, 224); } }
        public static Color Magenta { get { return new Color(255, 0, 255); } }
        public static Color MediumVioletRed { get { return new Color(199, 21, 133); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color PaleVioletRed { get { return new Color(219, 112, 147); } }
        public static Color PeachPuff { get { return new Color(255, 218, 185); } }
        public static Color Pink { get { return new Color(255, 192, 203); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color SkyBlue { get { return new Color(135, 206, 235); } }
        public static Color SlateGray { get { return new Color(112, 128, 144); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
    }
}
