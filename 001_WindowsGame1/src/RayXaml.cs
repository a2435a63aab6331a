/*
 * Turns a MonoGame Ray into six public float properties and back. The nested type converter, which
 * the attribute ties to this class, reads and writes the same six values as one comma-separated
 * string. The order is position X, Y, Z, then direction X, Y, Z. Both directions use the invariant
 * culture, so the text does not depend on the machine's locale.
 */
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace WindowsGame1
{
    [TypeConverter(typeof(RayXamlConverter.LengthConverter))]
    public class RayXaml
    {
        public RayXaml() { }

        /// <summary>
        /// Ray is a struct, so the components are copied by value, and later changes to the ray
        /// passed in don't reach this object.
        /// </summary>
        public RayXaml(Ray ray)
        {
            PositionX = ray.Position.X;
            PositionY = ray.Position.Y;
            PositionZ = ray.Position.Z;
            DirectionX = ray.Direction.X;
            DirectionY = ray.Direction.Y;
            DirectionZ = ray.Direction.Z;
        }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float PositionZ { get; set; }
        public float DirectionX { get; set; }
        public float DirectionY { get; set; }
        public float DirectionZ { get; set; }

        /// <summary>
        /// This fills the fields of a fresh struct and returns it by value, so editing the returned
        /// ray leaves this object unchanged.
        /// </summary>
        internal Ray ToMonoGameRay()
        {
            Ray rtrn = new Ray();
            rtrn.Position.X = PositionX;
            rtrn.Position.Y = PositionY;
            rtrn.Position.Z = PositionZ;
            rtrn.Direction.X = DirectionX;
            rtrn.Direction.Y = DirectionY;
            rtrn.Direction.Z = DirectionZ;
            return rtrn;
        }
    }

    /// <summary>
    /// This outer class adds nothing of its own. It only hosts LengthConverter, which the attribute
    /// on RayXaml names.
    /// </summary>
    public class RayXamlConverter : TypeConverter
    {
        public class LengthConverter : TypeConverter
        {

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
            }
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return destinationType == typeof(RayXaml) || base.CanConvertTo(context, destinationType);
            }
            /// <summary>
            /// Strings become RayXaml. A null value, an empty string or a non-string skips parsing
            /// and goes to the base converter.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                string v = value as string;
                object result = null;
                if (!string.IsNullOrEmpty(v))
                {
                    RayXaml val = new RayXaml();
                    try
                    {
                        // Parsed with the invariant culture, so a decimal comma never meets the
                        // comma separators.
                        var ray = value.ToString().Split(',');
                        // For "1,2,3,0,0,-1" this gives position (1,2,3) and direction (0,0,-1).
                        // Parts after the sixth are ignored. Fewer than six parts, or a part that
                        // isn't a number, throws, the catch swallows it, and result stays null.
                        val.PositionX = float.Parse(ray[0], CultureInfo.InvariantCulture);
                        val.PositionY = float.Parse(ray[1], CultureInfo.InvariantCulture);
                        val.PositionZ = float.Parse(ray[2], CultureInfo.InvariantCulture);
                        val.DirectionX = float.Parse(ray[3], CultureInfo.InvariantCulture);
                        val.DirectionY = float.Parse(ray[4], CultureInfo.InvariantCulture);
                        val.DirectionZ = float.Parse(ray[5], CultureInfo.InvariantCulture);
                        result = val;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Any failed parse ends up in the base TypeConverter, which throws
                // NotSupportedException when it can't convert.
                return result ?? base.ConvertFrom(context, culture, value);
            }
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                RayXaml v = value as RayXaml;
                object result = null;
                // Any value that isn't a RayXaml, including null, skips formatting here.
                if (v != null)
                {
                    // Written with the invariant culture, the same way ConvertFrom reads it.
                    result = "" +
                       v.PositionX.ToString(CultureInfo.InvariantCulture) + "," +
                       v.PositionY.ToString(CultureInfo.InvariantCulture) + "," +
                       v.PositionZ.ToString(CultureInfo.InvariantCulture) + "," +
                       v.DirectionX.ToString(CultureInfo.InvariantCulture) + "," +
                       v.DirectionY.ToString(CultureInfo.InvariantCulture) + "," +
                       v.DirectionZ.ToString(CultureInfo.InvariantCulture);
                }

                // The base converter handles any value that wasn't formatted above.
                return result ?? base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
