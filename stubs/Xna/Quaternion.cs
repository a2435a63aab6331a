// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Quaternion): only the members this project calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion Identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float half = angle * 0.5f;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(half));
        }

        /// <summary>
        /// The rotation value1 followed by value2, i.e. the product value2 * value1.
        /// The inputs are read before result is written, so result may be one of them.
        /// </summary>
        public static void Concatenate(ref Quaternion value1, ref Quaternion value2, out Quaternion result)
        {
            float x1 = value1.X, y1 = value1.Y, z1 = value1.Z, w1 = value1.W;
            float x2 = value2.X, y2 = value2.Y, z2 = value2.Z, w2 = value2.W;
            result.X = x2 * w1 + x1 * w2 + (y2 * z1 - z2 * y1);
            result.Y = y2 * w1 + y1 * w2 + (z2 * x1 - x2 * z1);
            result.Z = z2 * w1 + z1 * w2 + (x2 * y1 - y2 * x1);
            result.W = w2 * w1 - (x2 * x1 + y2 * y1 + z2 * z1);
        }
    }
}
