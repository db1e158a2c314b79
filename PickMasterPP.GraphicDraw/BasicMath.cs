using System;
using System.Drawing;

namespace PickMasterPP.GraphicDraw
{
    /// <summary>
    /// Point helpers for the drawing. Sizes are in metres and points in millimetres, so a flip
    /// mirrors a point within size x 1000; flipping twice gives the point back.
    /// </summary>
    static class BasicMath
    {
        public static void YFlipPoint(SizeF size, ref PointF p)
        {
            p.Y = size.Height * 1000 - p.Y;
        }

        public static void XFlipPoint(SizeF size, ref PointF p)
        {
            p.X = size.Width * 1000 - p.X;
        }

        public static void SwapTwoPoint(ref PointF a, ref PointF b)
        {
            PointF t = a;
            a = b;
            b = t;
        }

        /// <summary>The point at ratio r of the way from a to b.</summary>
        public static PointF GetMiddlePointofTwoPoint(PointF a, PointF b, float r)
        {
            return new PointF(a.X + r * (b.X - a.X), a.Y + r * (b.Y - a.Y));
        }

        public static double PointDistance(PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
