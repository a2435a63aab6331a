// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Matrix): only the members this project calls.
// Row-vector, right-handed conventions, as in XNA.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(
            float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity
        {
            get
            {
                return new Matrix(
                    1f, 0f, 0f, 0f,
                    0f, 1f, 0f, 0f,
                    0f, 0f, 1f, 0f,
                    0f, 0f, 0f, 1f);
            }
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = cameraPosition - cameraTarget;
            z.Normalize();
            Vector3 x = Vector3.Cross(cameraUpVector, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(
                x.X, y.X, z.X, 0f,
                x.Y, y.Y, z.Y, 0f,
                x.Z, y.Z, z.Z, 0f,
                -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1f);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            if (fieldOfView <= 0f || fieldOfView >= Math.PI)
                throw new ArgumentOutOfRangeException(nameof(fieldOfView));
            if (nearPlaneDistance <= 0f)
                throw new ArgumentOutOfRangeException(nameof(nearPlaneDistance));
            if (farPlaneDistance <= 0f)
                throw new ArgumentOutOfRangeException(nameof(farPlaneDistance));
            if (nearPlaneDistance >= farPlaneDistance)
                throw new ArgumentOutOfRangeException(nameof(nearPlaneDistance));

            float yScale = 1f / (float)Math.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            float range = nearPlaneDistance - farPlaneDistance;
            Matrix result = new Matrix();
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = farPlaneDistance / range;
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / range;
            return result;
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix result = Identity;
            result.M11 = 2f / (right - left);
            result.M22 = 2f / (top - bottom);
            result.M33 = 1f / (zNearPlane - zFarPlane);
            result.M41 = (left + right) / (left - right);
            result.M42 = (top + bottom) / (bottom - top);
            result.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return result;
        }

        /// <summary>
        /// Mirrors through the plane (normalized first): I - 2nnᵀ, translation -2Dn.
        /// </summary>
        public static Matrix CreateReflection(Plane value)
        {
            float factor = 1f / (float)Math.Sqrt(Vector3.Dot(value.Normal, value.Normal));
            float x = value.Normal.X * factor;
            float y = value.Normal.Y * factor;
            float z = value.Normal.Z * factor;
            float d = value.D * factor;
            return new Matrix(
                1f - 2f * x * x, -2f * x * y, -2f * x * z, 0f,
                -2f * y * x, 1f - 2f * y * y, -2f * y * z, 0f,
                -2f * z * x, -2f * z * y, 1f - 2f * z * z, 0f,
                -2f * d * x, -2f * d * y, -2f * d * z, 1f);
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix result = Identity;
            result.M11 = c;
            result.M12 = s;
            result.M21 = -s;
            result.M22 = c;
            return result;
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix result = Identity;
            result.M41 = xPosition;
            result.M42 = yPosition;
            result.M43 = zPosition;
            return result;
        }

        /// <summary>
        /// Inverse by cofactors (adjugate over determinant).
        /// </summary>
        public static Matrix Invert(Matrix matrix)
        {
            float a = matrix.M11, b = matrix.M12, c = matrix.M13, d = matrix.M14;
            float e = matrix.M21, f = matrix.M22, g = matrix.M23, h = matrix.M24;
            float i = matrix.M31, j = matrix.M32, k = matrix.M33, l = matrix.M34;
            float m = matrix.M41, n = matrix.M42, o = matrix.M43, p = matrix.M44;

            // 2x2 minors of the lower two rows and of the upper two rows.
            float kp_lo = k * p - l * o, jp_ln = j * p - l * n, jo_kn = j * o - k * n;
            float ip_lm = i * p - l * m, io_km = i * o - k * m, in_jm = i * n - j * m;
            float gp_ho = g * p - h * o, fp_hn = f * p - h * n, fo_gn = f * o - g * n;
            float ep_hm = e * p - h * m, eo_gm = e * o - g * m, en_fm = e * n - f * m;
            float gl_hk = g * l - h * k, fl_hj = f * l - h * j, fk_gj = f * k - g * j;
            float el_hi = e * l - h * i, ek_gi = e * k - g * i, ej_fi = e * j - f * i;

            float c11 = f * kp_lo - g * jp_ln + h * jo_kn;
            float c12 = -(e * kp_lo - g * ip_lm + h * io_km);
            float c13 = e * jp_ln - f * ip_lm + h * in_jm;
            float c14 = -(e * jo_kn - f * io_km + g * in_jm);

            float det = a * c11 + b * c12 + c * c13 + d * c14;
            float inv = 1f / det;

            Matrix result;
            result.M11 = c11 * inv;
            result.M21 = c12 * inv;
            result.M31 = c13 * inv;
            result.M41 = c14 * inv;

            result.M12 = -(b * kp_lo - c * jp_ln + d * jo_kn) * inv;
            result.M22 = (a * kp_lo - c * ip_lm + d * io_km) * inv;
            result.M32 = -(a * jp_ln - b * ip_lm + d * in_jm) * inv;
            result.M42 = (a * jo_kn - b * io_km + c * in_jm) * inv;

            result.M13 = (b * gp_ho - c * fp_hn + d * fo_gn) * inv;
            result.M23 = -(a * gp_ho - c * ep_hm + d * eo_gm) * inv;
            result.M33 = (a * fp_hn - b * ep_hm + d * en_fm) * inv;
            result.M43 = -(a * fo_gn - b * eo_gm + c * en_fm) * inv;

            result.M14 = -(b * gl_hk - c * fl_hj + d * fk_gj) * inv;
            result.M24 = (a * gl_hk - c * el_hi + d * ek_gi) * inv;
            result.M34 = -(a * fl_hj - b * el_hi + d * ej_fi) * inv;
            result.M44 = (a * fk_gj - b * ek_gi + c * ej_fi) * inv;
            return result;
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            Matrix a = matrix1, b = matrix2, r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }
    }
}
