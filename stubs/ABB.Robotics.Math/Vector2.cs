// Replacement of the robotics math library's Vector2, written from its callers in this repo.
namespace ABB.Robotics.Math
{
    /// <summary>A 2-D vector with components u and v.</summary>
    public struct Vector2
    {
        public double u;
        public double v;

        public Vector2(double u, double v)
        {
            this.u = u;
            this.v = v;
        }
    }
}
