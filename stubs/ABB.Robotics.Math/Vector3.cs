// Replacement of the robotics math library's Vector3, written from its callers in this repo.
namespace ABB.Robotics.Math
{
    using System;

    /// <summary>A 3-D vector with components x, y and z.</summary>
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, double s)
        {
            return new Vector3(a.x * s, a.y * s, a.z * s);
        }
    }
}
