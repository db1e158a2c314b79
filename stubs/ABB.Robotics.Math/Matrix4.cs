// Replacement of the robotics math library's Matrix4, written from its callers in this repo.
namespace ABB.Robotics.Math
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A rigid transform: a 3x3 rotation (rows r0, r1, r2) and a translation t, read as the
    /// 4x4 matrix [R t; 0 0 0 1]. Euler angles are in radians; (rx, ry, rz) means the rotation
    /// Rz * Ry * Rx, that is about the fixed X, Y, Z axes in that order (EulerXYZ), which is the
    /// same as about the moving Z, Y, X axes (EulerZYX): both names read the same three angles.
    /// </summary>
    public struct Matrix4
    {
        private double r00, r01, r02, r10, r11, r12, r20, r21, r22;

        /// <summary>The translation.</summary>
        public Vector3 t;

        public Matrix4(Vector3 translation)
            : this(translation, new Vector3())
        {
        }

        public Matrix4(Vector3 translation, Quaternion q)
        {
            double n = Math.Sqrt(q.q1 * q.q1 + q.q2 * q.q2 + q.q3 * q.q3 + q.q4 * q.q4);
            double w = q.q1 / n, x = q.q2 / n, y = q.q3 / n, z = q.q4 / n;
            r00 = 1 - 2 * (y * y + z * z); r01 = 2 * (x * y - w * z); r02 = 2 * (x * z + w * y);
            r10 = 2 * (x * y + w * z); r11 = 1 - 2 * (x * x + z * z); r12 = 2 * (y * z - w * x);
            r20 = 2 * (x * z - w * y); r21 = 2 * (y * z + w * x); r22 = 1 - 2 * (x * x + y * y);
            t = translation;
        }

        /// <summary>The translation and the rotation Rz(euler.z) * Ry(euler.y) * Rx(euler.x).</summary>
        public Matrix4(Vector3 translation, Vector3 euler)
        {
            double ca = Math.Cos(euler.x), sa = Math.Sin(euler.x);
            double cb = Math.Cos(euler.y), sb = Math.Sin(euler.y);
            double cc = Math.Cos(euler.z), sc = Math.Sin(euler.z);
            r00 = cb * cc; r01 = sa * sb * cc - ca * sc; r02 = ca * sb * cc + sa * sc;
            r10 = cb * sc; r11 = sa * sb * sc + ca * cc; r12 = ca * sb * sc - sa * cc;
            r20 = -sb; r21 = sa * cb; r22 = ca * cb;
            t = translation;
        }

        public static Matrix4 Identity
        {
            get { return new Matrix4(new Vector3()); }
        }

        public Vector3 Translation
        {
            get { return t; }
            set { t = value; }
        }

        /// <summary>The angles (rx, ry, rz) with this rotation = Rz * Ry * Rx.</summary>
        public Vector3 EulerXYZ
        {
            get
            {
                double sb = Math.Max(-1.0, Math.Min(1.0, -r20));
                double b = Math.Asin(sb);
                if (Math.Abs(sb) > 1 - 1e-12)
                {
                    // Gimbal lock: only rx - rz (or rx + rz) is defined; rz is taken as 0.
                    return new Vector3(Math.Atan2(-r12, r11), b, 0);
                }
                return new Vector3(Math.Atan2(r21, r22), b, Math.Atan2(r10, r00));
            }
        }

        /// <summary>The same angles as EulerXYZ, read as turns about the moving Z, Y and X axes.</summary>
        public Vector3 EulerZYX
        {
            get { return EulerXYZ; }
        }

        /// <summary>Returns this x m.</summary>
        public Matrix4 Multiply(Matrix4 m)
        {
            var r = new Matrix4();
            r.r00 = r00 * m.r00 + r01 * m.r10 + r02 * m.r20;
            r.r01 = r00 * m.r01 + r01 * m.r11 + r02 * m.r21;
            r.r02 = r00 * m.r02 + r01 * m.r12 + r02 * m.r22;
            r.r10 = r10 * m.r00 + r11 * m.r10 + r12 * m.r20;
            r.r11 = r10 * m.r01 + r11 * m.r11 + r12 * m.r21;
            r.r12 = r10 * m.r02 + r11 * m.r12 + r12 * m.r22;
            r.r20 = r20 * m.r00 + r21 * m.r10 + r22 * m.r20;
            r.r21 = r20 * m.r01 + r21 * m.r11 + r22 * m.r21;
            r.r22 = r20 * m.r02 + r21 * m.r12 + r22 * m.r22;
            r.t = new Vector3(
                r00 * m.t.x + r01 * m.t.y + r02 * m.t.z + t.x,
                r10 * m.t.x + r11 * m.t.y + r12 * m.t.z + t.y,
                r20 * m.t.x + r21 * m.t.y + r22 * m.t.z + t.z);
            return r;
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return a.Multiply(b);
        }

        /// <summary>Returns the inverse (the 3x3 part inverted in full, so it also holds for a non-rigid one).</summary>
        public Matrix4 Inverse()
        {
            double c00 = r11 * r22 - r12 * r21, c01 = r02 * r21 - r01 * r22, c02 = r01 * r12 - r02 * r11;
            double c10 = r12 * r20 - r10 * r22, c11 = r00 * r22 - r02 * r20, c12 = r02 * r10 - r00 * r12;
            double c20 = r10 * r21 - r11 * r20, c21 = r01 * r20 - r00 * r21, c22 = r00 * r11 - r01 * r10;
            double det = r00 * c00 + r01 * c10 + r02 * c20;
            var r = new Matrix4();
            r.r00 = c00 / det; r.r01 = c01 / det; r.r02 = c02 / det;
            r.r10 = c10 / det; r.r11 = c11 / det; r.r12 = c12 / det;
            r.r20 = c20 / det; r.r21 = c21 / det; r.r22 = c22 / det;
            r.t = new Vector3(
                -(r.r00 * t.x + r.r01 * t.y + r.r02 * t.z),
                -(r.r10 * t.x + r.r11 * t.y + r.r12 * t.z),
                -(r.r20 * t.x + r.r21 * t.y + r.r22 * t.z));
            return r;
        }

        /// <summary>Inverts this rigid transform in place (the rotation is transposed).</summary>
        public void InvertRigid()
        {
            double s;
            s = r01; r01 = r10; r10 = s;
            s = r02; r02 = r20; r20 = s;
            s = r12; r12 = r21; r21 = s;
            t = new Vector3(
                -(r00 * t.x + r01 * t.y + r02 * t.z),
                -(r10 * t.x + r11 * t.y + r12 * t.z),
                -(r20 * t.x + r21 * t.y + r22 * t.z));
        }

        /// <summary>The 16 elements row by row, space-separated, in the invariant culture; TryParse reads it back.</summary>
        public override string ToString()
        {
            var v = new[] { r00, r01, r02, t.x, r10, r11, r12, t.y, r20, r21, r22, t.z, 0, 0, 0, 1 };
            return string.Join(" ", Array.ConvertAll(v, d => d.ToString("R", CultureInfo.InvariantCulture)));
        }

        /// <summary>Reads what ToString writes; on failure the result is the identity.</summary>
        public static bool TryParse(string s, out Matrix4 result)
        {
            result = Identity;
            var parts = (s ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 16)
                return false;
            var v = new double[16];
            for (int i = 0; i < 16; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            result.r00 = v[0]; result.r01 = v[1]; result.r02 = v[2]; result.t.x = v[3];
            result.r10 = v[4]; result.r11 = v[5]; result.r12 = v[6]; result.t.y = v[7];
            result.r20 = v[8]; result.r21 = v[9]; result.r22 = v[10]; result.t.z = v[11];
            return true;
        }
    }
}
