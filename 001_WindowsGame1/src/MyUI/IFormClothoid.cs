/*
 * A form for editing a clothoid: negative and positive lengths, a length step, a final radius, a
 * rotation, a translation and a reflection flag. Each number has a text property beside it, and
 * each setting has a callback for changes. The numeric callbacks take an int rather than the
 * double value, and ReflectionChanged takes a bool.
 */
using System;

namespace WindowsGame1.MyUI
{
    public interface IFormClothoid : IMyForm
    {
        double LengthNeg { get; set; }
        double LengthPos { get; set; }
        double LengthIncrement { get; set; }
        double RadiusFinal { get; set; }
        double Rotation { get; set; }
        double TranslationX { get; set; }
        double TranslationY { get; set; }
        bool Reflection { get; set; }

        string LengthNegText { get; set; }
        string LengthPosText { get; set; }
        string LengthIncrementText { get; set; }
        string RadiusFinalText { get; set; }
        string TranslationXText { get; set; }
        string TranslationYText { get; set; }
        string RotationText { get; set; }


        Action<int> LengthNegChanged { get; set; }
        Action<int> LengthPosChanged { get; set; }
        Action<int> LengthIncrementChanged { get; set; }
        Action<int> RadiusFinalChanged { get; set; }
        Action<int> RotationChanged { get; set; }
        Action<int> TranslationXChanged { get; set; }
        Action<int> TranslationYChanged { get; set; }
        Action<bool> ReflectionChanged { get; set; }
    }
}
