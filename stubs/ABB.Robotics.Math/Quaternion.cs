// Replacement of the robotics math library's Quaternion, written from its callers in this repo.
namespace ABB.Robotics.Math
{
    using System;

    /// <summary>
    /// A rotation as a unit quaternion, scalar first: (1, 0, 0, 0) is no rotation.
    /// </summary>
    public struct Quaternion
    {
        public double q1;
        public double q2;
        public double q3;
        public double q4;

        public Quaternion(double q1, double q2, double q3, double q4)
        {
            this.q1 = q1;
            this.q2 = q2;
            this.q3 = q3;
            this.q4 = q4;
        }

        /// <summary>
        /// The rotation about the fixed X axis by rx, then Y by ry, then Z by rz (radians),
        /// which is Rz * Ry * Rx.
        /// </summary>
        public Quaternion(double rx, double ry, double rz)
        {
            double cx = Math.Cos(rx / 2), sx = Math.Sin(rx / 2);
            double cy = Math.Cos(ry / 2), sy = Math.Sin(ry / 2);
            double cz = Math.Cos(rz / 2), sz = Math.Sin(rz / 2);
            q1 = cz * cy * cx + sz * sy * sx;
            q2 = cz * cy * sx - sz * sy * cx;
            q3 = cz * sy * cx + sz * cy * sx;
            q4 = sz * cy * cx - cz * sy * sx;
        }

        /// <summary>The Euler angles (radians) that give this rotation back, as Matrix4.EulerXYZ reads them.</summary>
        public Vector3 EulerXYZ
        {
            get { return new Matrix4(new Vector3(), this).EulerXYZ; }
        }
    }
}
