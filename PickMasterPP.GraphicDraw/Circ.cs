/*
 * Models a circle by its centre, radius and a direction angle in radians, and keeps a 36-point
 * polygon outline, a direction point on the rim and a GraphicsPath built from that outline.
 * Changes of centre or angle go through UpdateCirclePoints, which rebuilds the points and then the
 * path; Offset instead shifts the stored points and rebuilds only the path. Bounds, border checks,
 * overlap tests and label placement all read the polygon points, with Top as the largest Y and
 * Bottom as the smallest. Label drawing sizes text by replacing the shared DrawingFactor.WordFont,
 * so drawing with that font must follow the sizing calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PickMasterPP.Common;
using System.Collections.Generic;

namespace PickMasterPP.GraphicDraw
{
    public class Circ
    {        // we should use x , y to represent the center of Circ ; the radius for size factor ; and rot for direction
        /// <summary>
        /// m_Rot goes straight into Math.Cos and Math.Sin, so it is in radians; Radius is set only
        /// by the constructor, while Rot changes through the mirror methods and Rotate.
        /// </summary>
        private float m_Rot, m_Radius, m_X, m_Y;
        /// <summary>
        /// Point on the rim in the direction of m_Rot; Draw uses it as the outer end of the
        /// direction mark.
        /// </summary>
        private PointF m_radiuspoint;

        /// <summary>
        /// Outline path filled by Draw; GeneratePath resets it, or creates it when it is null.
        /// </summary>
        private GraphicsPath m_path;

        /// <summary>
        /// Text sizes from the last UpdateOrderStringSize and UpdateNameStringSize calls; DrawName
        /// and DrawOrder size their label rectangles from them.
        /// </summary>
        private SizeF m_OrderStringSize, m_NameStringSize;
        /// <summary>
        /// Overlap tolerance: an overlap must exceed this amount before an Intersects method
        /// reports it.
        /// </summary>
        private const float ITEM_ERROR_MARGIN = .010f;

        #region Calculate Left,Right,Top,Bottom accessors

        public float Rot
        {
            get { return this.m_Rot; }
        }
        public float Radius
        {
            get { return this.m_Radius; }
        }

        public float X
        {
            get { return this.m_X; }
            set
            {
                this.m_X = value;
                // Setting X or Y rebuilds the whole outline, so setting both costs two rebuilds.
                UpdateCirclePoints();
            }
        }

        public float Y
        {
            get { return this.m_Y; }
            set
            {
                this.m_Y = value;
                UpdateCirclePoints();
            }
        }

        /// <summary>
        /// Smallest X among the outline points; for centre (0,0) and radius 5 the point at 180
        /// degrees gives about -5. The 0 fallback applies only with no points, and the constructor
        /// already builds 36.
        /// </summary>
        public float Left
        {
            get
            {
                float Left = 0;
                if (m_points.Count > 0)
                {
                    Left = m_points[0].X;
                }
                for (int i = 1; i < m_points.Count; i++)
                {
                    Left = Math.Min(Left, m_points[i].X);
                }
                return Left;
            }
        }

        public float Right
        {
            get
            {
                float Right = 0;
                if (m_points.Count > 0)
                {
                    Right = m_points[0].X;
                }
                for (int i = 1; i < m_points.Count; i++)
                {
                    Right = Math.Max(Right, m_points[i].X);
                }
                return Right;
            }
        }

        /// <summary>
        /// Largest Y of the outline, so Top is above Bottom in value: with centre Y 0 and radius 5
        /// the 90-degree point gives about 5 and Bottom, from the 270-degree point, about -5.
        /// </summary>
        public float Top
        {
            get
            {
                float Top = 0;
                if (m_points.Count > 0)
                {
                    Top = m_points[0].Y;
                }
                for (int i = 1; i < m_points.Count; i++)
                {
                    Top = Math.Max(Top, m_points[i].Y);
                }
                return Top;
            }
        }

        public float Bottom
        {
            get
            {
                float Bottom = 0;
                if (m_points.Count > 0)
                {
                    Bottom = m_points[0].Y;
                }
                for (int i = 1; i < m_points.Count; i++)
                {
                    Bottom = Math.Min(Bottom, m_points[i].Y);
                }
                return Bottom;
            }
        }

        #endregion Calculate Left,Right,Top,Bottom accessors

        private List<PointF> m_points = new List<PointF>();  // points are the set of circ cross points

        /// <summary>
        /// Builds the outline and path right away, so Path and Draw can be used as soon as the
        /// object exists.
        /// </summary>
        public Circ(float locX, float locY, float Radius, float Rot)
        {
            m_X = locX;
            m_Y = locY;
            m_Radius = Radius;
            m_Rot = Rot;
            UpdateCirclePoints();
        }

        /// <summary>
        /// Recomputes all 36 points from centre and radius, every 10 degrees from 0 to 350, then
        /// the direction point, then the path; the path must come last because GeneratePath reads
        /// m_points.
        /// </summary>
        private void UpdateCirclePoints()
        {
            m_points.Clear();
            for (int i = 0; i < 360; i = i + 10)
            {    // to devide a circle to 36 sectors
                PointF p = new PointF((float)(m_X + m_Radius * Math.Cos((Math.PI * i / 180))),
                    (float)(m_Y + m_Radius * Math.Sin((Math.PI * i / 180))));
                m_points.Add(p);
            }
            // With centre (0,0), radius 10 and m_Rot 0 the direction point is (10,0).
            m_radiuspoint = new PointF((float)(m_X + m_Radius * Math.Cos(m_Rot)),
                (float)(m_Y + m_Radius * Math.Sin(m_Rot)));
            UpdatePath();
        }

        public PointF CenterPoint
        {
            get { return new PointF(this.m_X, this.m_Y); }
        }

        public GraphicsPath Path
        { get { return m_path; } set { m_path = value; } }

        /// <summary>
        /// Passes the centre through BasicMath.YFlipPoint with the pattern size and keeps both new
        /// coordinates; the angle is left alone here, so YMirror negates it before calling this.
        /// </summary>
        public void Flip(SizeF pSize)
        {
            PointF p = new PointF(this.m_X, this.m_Y);
            BasicMath.YFlipPoint(pSize, ref p);
            this.m_X = p.X;
            this.m_Y = p.Y;
            UpdateCirclePoints();
        }

        /// <summary>
        /// Mirrors the centre and the direction mark, as a box's corners and its angle mirror.
        /// </summary>
        public void XMirror(SizeF pSize)
        {
            // Only the new X is kept from XFlipPoint, so the centre stays at the same Y.
            PointF p = new PointF(this.m_X, this.m_Y);
            BasicMath.XFlipPoint(pSize, ref p);
            this.m_X = p.X;
            this.m_Rot = -this.m_Rot;
            UpdateCirclePoints();
        }

        public void YMirror(SizeF pSize)
        {
            this.m_Rot = -this.m_Rot;
            Flip(pSize);
        }

        /// <summary>
        /// Joins each point to the next and the last back to the first, so 36 points give 36
        /// segments forming a closed ring.
        /// </summary>
        public void GeneratePath()
        {
            if (null != m_path)
            {
                m_path.Reset();
            }
            else
            {
                m_path = new GraphicsPath();
            }

            for (int i = 0; i < m_points.Count; i++)
            {
                int next = i + 1;
                if (next == m_points.Count)
                {
                    next = 0;
                }
                m_path.AddLine(m_points[i], m_points[next]);
            }
        }

        /// <summary>
        /// The path is rebuilt with the outline points, so a flip or a new centre is drawn where it
        /// is.
        /// </summary>
        public void Draw(Graphics g, Brush FillBrush, Pen BorderPen)
        {
            g.FillPath(FillBrush, m_path);

            g.DrawPolygon(BorderPen, this.m_points.ToArray());

            // The direction mark runs from 70% of the radius out to the rim: centre (0,0), radius
            // 10, Rot 0 gives a line from (7,0) to (10,0).
            PointF a = new PointF(m_X + 0.7f * (m_radiuspoint.X - m_X), m_Y + 0.7f * (m_radiuspoint.Y - m_Y));
            g.DrawLine(BorderPen, a, m_radiuspoint);
        }

        /// <summary>
        /// CalculateNameStringPosition both places the box and leaves WordFont at the name's size,
        /// which DrawString then uses.
        /// </summary>
        public void DrawName(Graphics g, String word)
        {
            PointF pos = CalculateNameStringPosition(word, g);
            RectangleF r = new RectangleF(pos, new SizeF(m_NameStringSize.Width, m_NameStringSize.Height));
            g.DrawString(word, DrawingFactor.WordFont, DrawingFactor.BlackBrush, r);
        }

        public void DrawOrder(Graphics g, String word)
        {
            PointF pos = CalculateOrderStringPosition(word, g);
            RectangleF r = new RectangleF(pos, new SizeF(m_OrderStringSize.Width, m_OrderStringSize.Height));
            g.DrawString(word, DrawingFactor.WordFont, DrawingFactor.BlackBrush, r);
        }

        public bool PointInCirc(float x, float y)
        {
            // Strictly less than the radius, so a point on the rim counts as outside: centre
            // (0,0), radius 5, point (3,4) lies at distance 5 and gives false.
            if (Math.Sqrt(Math.Pow(x - m_X, 2) + Math.Pow(y - m_Y, 2)) < m_Radius)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The centre turns about (cx, cy) as a box's corners do, and the direction mark with it.
        /// </summary>
        public void Rotate(float Angle, float cx, float cy)
        {
            // Matrix.RotateAt takes degrees while m_Rot is in radians, hence the conversion of the
            // same angle below; the matrix is disposed once the centre is moved.
            PointF[] centre = { new PointF(m_X, m_Y) };
            Matrix mp = new Matrix();
            mp.RotateAt(Angle, new PointF(cx, cy));
            mp.TransformPoints(centre);
            mp.Dispose();
            m_X = centre[0].X;
            m_Y = centre[0].Y;
            m_Rot += (float)Helper.ConvertFromAngleToRad(Angle);
            UpdateCirclePoints();
        }

        /// <summary>
        /// Moves the centre, every outline point and the direction point by the same amount instead
        /// of recomputing them, then rebuilds the path from the moved points.
        /// </summary>
        public void Offset(PointF offsetValue)
        {
            m_X += offsetValue.X;
            m_Y += offsetValue.Y;
            for (int i = 0; i < m_points.Count; i++)
            {
                PointF p = m_points[i];
                Offset(ref p, offsetValue);
                m_points[i] = p;
            }
            Offset(ref m_radiuspoint, offsetValue);

            UpdatePath();
        }

        public void UpdatePath()
        {
            this.GeneratePath();
        }

        private void Offset(ref PointF OriPoint, PointF offsetValue)
        {
            OriPoint.X = OriPoint.X + offsetValue.X;
            OriPoint.Y = OriPoint.Y + offsetValue.Y;
        }

        /// <summary>
        /// top and bottom are the largest and smallest Y allowed; returns true at the first side
        /// that sticks out, false when none does.
        /// </summary>
        public bool CheckOutOfBorder(float left, float right, float top, float bottom)
        {
            if (Left < left)
            {
                return true;
            }
            else if (Right > right)
            {
                return true;
            }
            else if (Top > top)
            {
                return true;
            }
            else if (Bottom < bottom)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sides are handled in order, each with its own shift, so a circle wider than the range
        /// ends on the right edge: range 0..10, circle -2..18 moves +2 to 0..20, then -10 to
        /// -10..10.
        /// </summary>
        public void AlignToEdge(float left, float right, float top, float bottom)
        {
            if (Left < left)
            {
                Offset(new PointF(left - Left, 0));
            }
            if (Right > right)
            {
                Offset(new PointF(right - Right, 0));
            }
            if (Top > top)
            {
                Offset(new PointF(0, top - Top));
            }
            if (Bottom < bottom)
            {
                Offset(new PointF(0, bottom - Bottom));
            }
        }

        // to Judge this Circ whether it is overlap with other object
        public bool Intersects(Circ circ)
        {
            // Both radii minus the centre distance; only an overlap larger than the margin counts,
            // as for boxes. Radii 5 and 5 with centres 9.995 apart give 0.005, which does not.
            bool isIn = false;
            if ((circ.Radius + m_Radius) - Math.Sqrt((circ.X - m_X) * (circ.X - m_X) + (circ.Y - m_Y) * (circ.Y - m_Y)) > ITEM_ERROR_MARGIN)
            {
                isIn = true;
            }

            return isIn;
        }

        public bool Intersects(Rect rect)
        {
            return false;
        }

        public bool Intersects(RectangleF rect, SizeF pSize)
        {
            bool isIn = false;
            // Both axes must overlap by more than the margin. The circle's Top is its largest Y
            // and a RectangleF's Bottom is its Y plus height, so the circle's Y range is compared
            // with the rectangle's Top..Bottom range.
            if (rect.Right > Left && rect.Right - Left > ITEM_ERROR_MARGIN &&
                rect.Left < Right && Right - rect.Left > ITEM_ERROR_MARGIN &&
                rect.Bottom > Bottom && rect.Bottom - Bottom > ITEM_ERROR_MARGIN &&
                rect.Top < Top && Top - rect.Top > ITEM_ERROR_MARGIN)
            {
                isIn = true;
            }

            return isIn;
        }

        private PointF CalculateNameStringPosition(String s, Graphics g)
        {
            // The order text is measured with "1" so the name can sit half an order line below the
            // centre; the name is measured last so WordFont ends at the name's size for DrawName.
            UpdateOrderStringSize("1", g);
            UpdateNameStringSize(s, g);
            // Y is the smaller choice. Centre Y 0, radius 100, name height 40, order height 30:
            // 0-40-15 = -55 against -100-40 = -140, so -140 is used.
            PointF pos = new PointF(
                Left,
                Math.Min((Bottom + Top) / 2 - m_NameStringSize.Height - m_OrderStringSize.Height / 2,
                     Bottom - m_NameStringSize.Height)
                );
            return pos;
        }

        private PointF CalculateOrderStringPosition(String s, Graphics g)
        {
            double Factor = 0.5;

            UpdateOrderStringSize(s, g);
            // Centres the text box on the circle: Left -100, Right 100 and text width 40 give X
            // -20; Factor 0.5 centres it the same way vertically.
            PointF pos = new PointF(
                Left + (Right - Left - m_OrderStringSize.Width) / 2,
                (float)(Bottom + (Top - Bottom - m_OrderStringSize.Height) * Factor)
                );
            return pos;
        }

        /// <summary>
        /// Shrinks the font one point per pass from 199 until width and height both fit within half
        /// the radius; radius 20 allows 10 units each way. When FontSize reaches 7 the loop stops
        /// with the size-7 font, even if the text still does not fit.
        /// </summary>
        public void UpdateNameStringSize(String s, Graphics g)
        {
            int FontSize = 200;
            double Factor = 0.5;
            // Each pass makes a new Font and disposes the one it replaces.
            DrawingFactor.WordFont.Dispose();
            DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, FontSize - 1);
            SizeF ssSize = g.MeasureString(s, DrawingFactor.WordFont);
            while (ssSize.Width > ((m_Radius) * Factor)
                || ssSize.Height > ((m_Radius) * Factor))
            {
                FontSize--;
                if (FontSize == 7)
                {
                    break;
                }
                DrawingFactor.WordFont.Dispose();
                DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, FontSize - 1);
                ssSize = g.MeasureString(s, DrawingFactor.WordFont);
            }

            m_NameStringSize = ssSize;
        }

        /// <summary>
        /// Same shrinking loop as UpdateNameStringSize, stored in m_OrderStringSize; it too leaves
        /// WordFont at the size it settled on.
        /// </summary>
        public void UpdateOrderStringSize(String s, Graphics g)
        {
            int FontSize = 200;
            double Factor = 0.5;
            DrawingFactor.WordFont.Dispose();
            DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, FontSize - 1);
            SizeF ssSize = g.MeasureString(s, DrawingFactor.WordFont);
            while (ssSize.Width > ((m_Radius) * Factor)
                || ssSize.Height > ((m_Radius) * Factor))
            {
                FontSize--;
                if (FontSize == 7)
                {
                    break;
                }
                DrawingFactor.WordFont.Dispose();
                DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, FontSize - 1);
                ssSize = g.MeasureString(s, DrawingFactor.WordFont);
            }

            m_OrderStringSize = ssSize;
        }

        private SizeF GetCircofAString(Graphics g, string v, Font f)
        {
            return g.MeasureString(v, f);
        }

        /// <summary>
        /// The new Circ already builds its 36 outline points in its constructor.
        /// </summary>
        public Circ Clone()
        {
            Circ c = new Circ(m_X, m_Y, m_Radius, m_Rot);
            c.m_radiuspoint = m_radiuspoint;
            return c;
        }
    }
}
