// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Plane, Ray, BoundingSphere): only the members this project calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The points p with Normal·p + D = 0.
    /// </summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        /// <summary>
        /// MonoGame's form: the plane through pointOnPlane with the given normal.
        /// </summary>
        public Plane(Vector3 pointOnPlane, Vector3 normal)
        {
            Normal = normal;
            D = -Vector3.Dot(pointOnPlane, normal);
        }
    }

    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Distance along Direction (in its units) to the plane; null when the ray is parallel to
        /// the plane or points away from it.
        /// </summary>
        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(Direction, plane.Normal);
            if (Math.Abs(den) < 0.00001f)
                return null;

            float result = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
            if (result < 0f)
            {
                if (result < -0.00001f)
                    return null;
                result = 0f;
            }
            return result;
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;
    }
}
