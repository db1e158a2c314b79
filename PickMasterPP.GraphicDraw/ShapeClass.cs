/*
 * Models placed items on a 2D layout as four-corner shapes and draws them with GDI+. Rect holds
 * the corners p0 to p3 in a Y-up sense (Top is the largest Y, Bottom the smallest) and derives
 * from them a closed outline path, short facing marks on chosen edges and a small triangle at
 * corner p0. Offset, Rotate and the mirror methods change the corners first and then rebuild those
 * paths. BaseShape supplies shared state and do-nothing virtual operations, Box forwards each
 * operation to its own Rect, and ContainerBox is a Box bound to a ContainerPattern. Text labels
 * are sized by shrinking the shared DrawingFactor.WordFont until the text fits, so the font left
 * there depends on the last measurement.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using System.IO;

using PickMasterPP.DataLayer;

namespace PickMasterPP.GraphicDraw
{
    #region Rect class

    /// <summary>
    /// Corners run p0, p1, p2, p3 around the shape. With the four-value constructor, p0 is (x, y),
    /// p1 is one height up in Y, p2 is the far corner and p3 is one width along X. Bounds, hit
    /// tests and overlap tests all use the axis-aligned box around the four corners, not the exact
    /// rotated outline.
    /// </summary>
    public class Rect
    {
        struct Line
        {
            public PointF startPoint;
            public PointF endPoint;
        };
        private PointF m_p0, m_p1, m_p2, m_p3;
        private GraphicsPath m_path;
        private Facing m_facing;
        /// <summary>
        /// Facing marks painted by Draw. The list is created by the four-value constructor or by
        /// the first GenerateFacingLines call, and Draw needs it to exist.
        /// </summary>
        private List<Line> FacingLines;

        private bool m_IsDrawTriangle;
        /// <summary>
        /// Measured text sizes from the last UpdateOrderStringSize and UpdateNameStringSize calls.
        /// They give the width and height of the layout box that DrawOrder and DrawName pass to
        /// DrawString.
        /// </summary>
        private SizeF m_OrderStringSize;
        private SizeF m_NameStringSize;
        private GraphicsPath m_TrianglePath;

        /// <summary>
        /// Overlap tolerance for the Intersects tests. Shapes must overlap by more than this on
        /// both axes to count, so shapes that only touch, or overlap by float rounding, are not
        /// flagged.
        /// </summary>
        const float ITEM_ERROR_MARGIN = 0.01f;

        public PointF p0
        {
            get { return m_p0; }
            set { m_p0 = value; }
        }
        public PointF p1
        {
            get { return m_p1; }
            set { m_p1 = value; }
        }
        public PointF p2
        {
            get { return m_p2; }
            set { m_p2 = value; }
        }
        public PointF p3
        {
            get { return m_p3; }
            set { m_p3 = value; }
        }

        /// <summary>
        /// Smallest X of all four corners, so it stays right after rotation or mirroring. The
        /// setter ignores assignments.
        /// </summary>
        public float Left
        {
            get {
                float tmp1 = Math.Min(m_p0.X, m_p2.X);
                float tmp2 = Math.Min(m_p1.X, m_p3.X);
                return Math.Min(tmp1, tmp2);  
            }
            set { }
        }
        public float Right
        {
            get
            {
                float tmp1 = Math.Max(m_p0.X, m_p2.X);
                float tmp2 = Math.Max(m_p1.X, m_p3.X);
                return Math.Max(tmp1, tmp2);
            }
        }
        /// <summary>
        /// Largest Y of the corners, because this class treats Y as growing upward and Top is
        /// numerically above Bottom. For the constructor rectangle (0, 0, 60, 30), Top is 30 and
        /// Bottom is 0.
        /// </summary>
        public float Top
        {
            get
            {
                float tmp1 = Math.Max(m_p0.Y, m_p2.Y);
                float tmp2 = Math.Max(m_p1.Y, m_p3.Y);
                return Math.Max(tmp1, tmp2);
            }
        }
        public float Bottom
        {
            get
            {
                float tmp1 = Math.Min(m_p0.Y, m_p2.Y);
                float tmp2 = Math.Min(m_p1.Y, m_p3.Y);
                return Math.Min(tmp1, tmp2);
            }
        }

        #region Constructors

        /// <summary>
        /// Leaves all corners at the origin and creates both paths, but not FacingLines. That list
        /// appears once GeneratePath or GenerateFacingLines runs.
        /// </summary>
        public Rect()
        {
            m_p0 = new PointF();
            m_p1 = new PointF();
            m_p2 = new PointF();
            m_p3 = new PointF();
            m_path = new GraphicsPath();
            m_TrianglePath = new GraphicsPath();
        }

        /// <summary>
        /// Builds the corners only, and the paths stay null until GeneratePath runs (Draw calls it
        /// when the outline is null). Example: (0, 0, 60, 30) gives p0 (0,0), p1 (0,30), p2 (60,30)
        /// and p3 (60,0).
        /// </summary>
        public Rect(float locX, float locY, float Width, float Height)
        {
            m_p0 = new PointF(locX, locY);
            m_p1 = new PointF(locX, locY + Height);
            m_p2 = new PointF(locX + Width, locY + Height);
            m_p3 = new PointF(locX + Width, locY);
            FacingLines = new List<Line>();
        }

        #endregion

        public PointF CenterPoint
        {
            // Midpoint of the p0 to p2 diagonal, which is the centre of any parallelogram, rotated
            // rectangles included.
            get { return new PointF((m_p0.X + m_p2.X) / 2, (m_p0.Y + m_p2.Y) / 2); }
        }
        public GraphicsPath Path
        {
            get { return m_path; }
            set { m_path = value; }
        }
        public Facing ItemFacing
        {
            get { return m_facing; }
            set { m_facing = value; }
        }
        public bool IsDrawTriangle
        {
            get { return m_IsDrawTriangle; }
            set
            {
                // Turning the flag on rebuilds the triangle from the current corners. Turning it
                // off keeps the old path, and Draw then skips it.
                m_IsDrawTriangle = value;
                if (m_IsDrawTriangle)
                    GenerateTrianglePath();
            }
        }

        /// <summary>
        /// Triangle at corner p0 whose other two vertices lie one sixth of the way along the edges
        /// to p1 and to p3. For p0 (0,0), p1 (0,30) and p3 (60,0), the vertices are (0,0), (0,5)
        /// and (10,0).
        /// </summary>
        public void GenerateTrianglePath()
        {
            if (m_TrianglePath == null) m_TrianglePath = new GraphicsPath();
            m_TrianglePath.Reset();

            PointF pt1 = new PointF(m_p0.X + (m_p1.X - m_p0.X) / 6, 
                                    m_p0.Y + (m_p1.Y - m_p0.Y) / 6);
            PointF pt2 = new PointF(m_p0.X + (m_p3.X - m_p0.X) / 6, 
                                    m_p0.Y + (m_p3.Y - m_p0.Y) / 6);
            m_TrianglePath.AddLine(m_p0, pt1);
            m_TrianglePath.AddLine(pt1, pt2);
            m_TrianglePath.AddLine(pt2, m_p0);
        }

        /// <summary>
        /// Passes every corner to BasicMath.YFlipPoint with the given size. It swaps no corners and
        /// rebuilds no paths, so the outline, facing marks and triangle keep their old places until
        /// GeneratePath or UpdatePath runs.
        /// </summary>
        public void Flip(SizeF pSize)
        {
            BasicMath.YFlipPoint(pSize, ref m_p0);
            BasicMath.YFlipPoint(pSize, ref m_p1);
            BasicMath.YFlipPoint(pSize, ref m_p2);
            BasicMath.YFlipPoint(pSize, ref m_p3);
        }
        public void XMirror(SizeF pSize)
        {
            BasicMath.XFlipPoint(pSize, ref m_p0);
            BasicMath.XFlipPoint(pSize, ref m_p1);
            BasicMath.XFlipPoint(pSize, ref m_p2);
            BasicMath.XFlipPoint(pSize, ref m_p3);
            // Swaps the pairs that differ only in X on a constructor-built rectangle.
            // GenerateTrianglePath and GenerateFacingLines pick edges by corner name, so this swap
            // decides which edges get the triangle and the facing marks after the flip.
            BasicMath.SwapTwoPoint(ref m_p0, ref m_p3);
            BasicMath.SwapTwoPoint(ref m_p1, ref m_p2);
            GeneratePath();
        }
        public void YMirror(SizeF pSize)
        {
            BasicMath.YFlipPoint(pSize, ref m_p0);
            BasicMath.YFlipPoint(pSize, ref m_p1);
            BasicMath.YFlipPoint(pSize, ref m_p2);
            BasicMath.YFlipPoint(pSize, ref m_p3);
            // Here the swapped pairs are p0/p1 and p2/p3, which differ only in Y on a
            // constructor-built rectangle.
            BasicMath.SwapTwoPoint(ref m_p0, ref m_p1);
            BasicMath.SwapTwoPoint(ref m_p2, ref m_p3);
            GeneratePath();
        }

        /// <summary>
        /// Rebuilds the closed outline p0, p1, p2, p3, p0 in place, reusing the existing path
        /// object so a holder of that reference sees the new outline. It then rebuilds the facing
        /// marks from the current ItemFacing.
        /// </summary>
        public void GeneratePath()
        {
            if (m_path != null) m_path.Reset();
            else
                m_path = new GraphicsPath();

          
            m_path.AddLine(m_p0, m_p1);
            m_path.AddLine(m_p1, m_p2);
            m_path.AddLine(m_p2, m_p3);
            m_path.AddLine(m_p3, m_p0);
            GenerateFacingLines();
        }
        /// <summary>
        /// Each true flag adds one mark on its edge: Front on p3 to p0, Left on p0 to p1, Back on
        /// p1 to p2 and Right on p2 to p3. The third argument is the next corner along, which gives
        /// the inward direction. With all flags false, the list ends empty.
        /// </summary>
        public void GenerateFacingLines()
        {
            if (FacingLines == null) 
                FacingLines = new List<Line>();
            
            FacingLines.Clear();
            if (m_facing.Front) CalFacingLine(m_p3, m_p0, m_p1);
            if (m_facing.Left) CalFacingLine(m_p0, m_p1, m_p2);
            if (m_facing.Back) CalFacingLine(m_p1, m_p2, m_p3);
            if (m_facing.Right) CalFacingLine(m_p2, m_p3, m_p0);
        }

        /// <summary>
        /// Takes the middle third of edge p1 to p2 (fractions 0.33 and 0.66 given to
        /// BasicMath.GetMiddlePointofTwoPoint) and a point a tenth of the way from p1 toward p3. An
        /// exactly vertical mark takes that point's X and an exactly horizontal one takes its Y,
        /// which moves the mark off the border into the shape. A tilted edge, such as after a 30
        /// degree rotation, matches neither exact float test, so its mark stays on the edge.
        /// </summary>
        private void CalFacingLine(PointF p1, PointF p2, PointF p3)
        {
            Line LinePart;
            LinePart = new Line();
            LinePart.startPoint = BasicMath.GetMiddlePointofTwoPoint(p1, p2, 0.33f);
            LinePart.endPoint = BasicMath.GetMiddlePointofTwoPoint(p1, p2, 0.66f);
            PointF tmpPoint = BasicMath.GetMiddlePointofTwoPoint(p1, p3, 0.1f);
            if (LinePart.startPoint.X == LinePart.endPoint.X)
            {
                LinePart.startPoint.X = LinePart.endPoint.X = tmpPoint.X;
            }
            else if (LinePart.startPoint.Y == LinePart.endPoint.Y)
            {
                LinePart.startPoint.Y = LinePart.endPoint.Y = tmpPoint.Y;
            }
            FacingLines.Add(LinePart);
        }

        /// <summary>
        /// Paints in a fixed order: fill, triangle, border, then facing marks, so the border and
        /// marks stay visible over the fills. The outline is rebuilt only when m_path is null. The
        /// border comes straight from the corners while the fill uses the stored path, so after
        /// corners change through the p0 to p3 setters, call UpdatePath before drawing or the fill
        /// and border disagree.
        /// </summary>
        public void Draw(Graphics g, Brush FillBrush, Pen BorderPen)
        {
            if (m_path == null) GeneratePath();
            g.FillPath(FillBrush, m_path);

            if (IsDrawTriangle && (m_TrianglePath != null))
            {
                g.FillPath(DrawingFactor.TriangleBrush, m_TrianglePath);
            }

            PointF[] corners = new PointF[] { m_p0, m_p1, m_p2, m_p3 };
            g.DrawPolygon(BorderPen, corners);

            for(int i = 0; i < FacingLines.Count; i ++)
                g.DrawLine(DrawingFactor.FacingPen, FacingLines[i].startPoint, FacingLines[i].endPoint);
        }
        /// <summary>
        /// Position and size come from CalculateNameStringPosition, which also leaves
        /// DrawingFactor.WordFont at the name size fitted to this rectangle. The text is drawn
        /// inside a layout box of the measured size.
        /// </summary>
        public void DrawName(Graphics g, string word)
        {
            PointF ptNameString = CalculateNameStringPosition(word, g);
            RectangleF StringRectangle = new RectangleF(ptNameString, new SizeF(m_NameStringSize.Width, m_NameStringSize.Height));
            g.DrawString(word, DrawingFactor.WordFont, DrawingFactor.BlackBrush, StringRectangle);
        }
        /// <summary>
        /// The order-size update replaces DrawingFactor.WordFont with the fitted order font before
        /// it is used here.
        /// </summary>
        public void DrawOrder(Graphics g, string word)
        {
            PointF ptOrderString = CalculateOrderStringPosition(word, g);
            RectangleF StringRectangle = new RectangleF(ptOrderString, new SizeF(m_OrderStringSize.Width, m_OrderStringSize.Height));
            g.DrawString(word, DrawingFactor.WordFont, DrawingFactor.BlackBrush, StringRectangle);
        }

        /// <summary>
        /// Hit test against the bounding box of the corners with strict comparisons, so points
        /// exactly on an edge miss. On a rotated rectangle, points in the corner gaps outside the
        /// outline still hit. For corners spanning X 0 to 60 and Y 0 to 30, (0, 10) returns false
        /// and (1, 10) returns true.
        /// </summary>
        public bool PointInRect(float x, float y)
        {
            float tmp11 = Math.Max(m_p0.X, m_p2.X);
            float tmp12 = Math.Min(m_p0.X, m_p2.X);
            float tmp13 = Math.Max(m_p0.Y, m_p2.Y);
            float tmp14 = Math.Min(m_p0.Y, m_p2.Y);

            float tmp21 = Math.Max(m_p1.X, m_p3.X);
            float tmp22 = Math.Min(m_p1.X, m_p3.X);
            float tmp23 = Math.Max(m_p1.Y, m_p3.Y);
            float tmp24 = Math.Min(m_p1.Y, m_p3.Y);
         
            float xMax = Math.Max(tmp11, tmp21);
            float xMin = Math.Min(tmp12, tmp22);
            float yMax = Math.Max(tmp13, tmp23);
            float yMin = Math.Min(tmp14, tmp24);

            if (x < xMax && x > xMin && y < yMax && y > yMin)
                return true;

            return false;


        }
        /// <summary>
        /// Angle is in degrees around (cx, cy), as Matrix.RotateAt takes it. The corners are copied
        /// into an array, transformed together and written back. UpdatePath then rebuilds the
        /// outline, the facing marks and the triangle; the triangle is rebuilt even when
        /// IsDrawTriangle is false, but Draw fills it only when the flag is set.
        /// </summary>
        public void Rotate(float Angle, float cx, float cy)
        {
           
            PointF pf = new PointF(cx, cy);
            Matrix mp = new Matrix();
            mp.RotateAt(Angle, pf);
            PointF[] pfr = new PointF[] { m_p0, m_p1, m_p2, m_p3 };
            mp.TransformPoints(pfr);
            mp.Dispose();

            m_p0 = pfr[0];
            m_p1 = pfr[1];
            m_p2 = pfr[2];
            m_p3 = pfr[3];

            UpdatePath();
             
        }

        /// <summary>
        /// Moves all corners by the same amount, so size and angle stay unchanged, then rebuilds
        /// every path.
        /// </summary>
        public void Offset(PointF offsetValue)
        {
            Offset(ref m_p0, offsetValue);
            Offset(ref m_p1, offsetValue);
            Offset(ref m_p2, offsetValue);
            Offset(ref m_p3, offsetValue);
            UpdatePath();
        }
        /// <summary>
        /// Call after any change to the corners. GeneratePath alone would leave the triangle at its
        /// previous place.
        /// </summary>
        public void UpdatePath()
        {
            GeneratePath();
            GenerateTrianglePath();
        }

        private void Offset(ref PointF OriPoint, PointF offsetValue)
        {
            OriPoint.X = OriPoint.X + offsetValue.X;
            OriPoint.Y = OriPoint.Y + offsetValue.Y;
        }
        /// <summary>
        /// The limits follow the same Y-up sense: top is the largest allowed Y and bottom the
        /// smallest. Returns true as soon as any side of the bounding box is past its limit;
        /// exactly touching a limit counts as inside.
        /// </summary>
        public bool CheckOutOfBorder(float left, float right, float top, float bottom)
        {
            if (Left < left)
                return true;
            if (Right > right)
                return true;
            if (Top > top)
                return true; 
            if (Bottom < bottom)
                return true;

            return false;
        }

        /// <summary>
        /// Shifts the shape back inside the limits, X first and then Y, and each shift rebuilds the
        /// paths. If the shape is wider than right minus left, the right check undoes the left one
        /// and the shape ends flush with right, past left; a shape that is too tall likewise ends
        /// flush with bottom. Example: with limits 0 to 100, Left -5 and Right 40, a shift of +5
        /// gives 0 to 45.
        /// </summary>
        public void AlignToEdge(float left, float right, float top, float bottom)
        {
            if (Left < left)
                Offset(new PointF(left - Left, 0));
            if (Right > right)
                Offset(new PointF(right - Right, 0));
            if (Top > top)
                Offset(new PointF(0, top - Top));
            if (Bottom < bottom)
                Offset(new PointF(0, bottom - Bottom));
        }

        /// <summary>
        /// Bounding-box overlap test on both axes, where each side needs more than
        /// ITEM_ERROR_MARGIN of overlap. Example: this shape spans X 0 to 10 and rect spans 9.995
        /// to 20. this.Right minus rect.Left is 0.005, so the result is false although the boxes
        /// overlap slightly.
        /// </summary>
        public bool Intersects(Rect rect)
        {
            bool Result = false;

            if ((rect.Right > this.Left && rect.Right - this.Left > ITEM_ERROR_MARGIN) &&
                (rect.Left < this.Right && this.Right - rect.Left > ITEM_ERROR_MARGIN) &&
                (rect.Top > this.Bottom && rect.Top - this.Bottom > ITEM_ERROR_MARGIN) &&
                (rect.Bottom < this.Top && this.Top - rect.Bottom > ITEM_ERROR_MARGIN))
                Result = true;


            return Result;

        }

        public bool Intersects(Circ circ)
        {           
                return false;
        }
        /// <summary>
        /// Same test against a RectangleF, whose Top is its smaller Y and Bottom its larger. The
        /// comparisons therefore pair rect's largest Y with this shape's smallest, and rect's
        /// smallest with this shape's largest.
        /// </summary>
        public bool Intersects(RectangleF rect, SizeF pSize)
        {
            bool Result = false;

            if ((rect.Right > this.Left && rect.Right - this.Left > ITEM_ERROR_MARGIN) &&
                (rect.Left < this.Right && this.Right - rect.Left > ITEM_ERROR_MARGIN) &&
                (rect.Bottom > this.Bottom && rect.Bottom - this.Bottom > ITEM_ERROR_MARGIN) &&
                (rect.Top < this.Top && this.Top - rect.Top > ITEM_ERROR_MARGIN))
                Result = true;


            return Result;

        }

        /// <summary>
        /// Centres the text box on the bounding box. Y works out to the vertical middle minus half
        /// the text height: with Bottom 0, Top 100 and text height 20, Y = 0 - (0 - 100 + 20) / 2 =
        /// 40, so the box spans 40 to 60 around the middle, 50.
        /// </summary>
        private PointF CalculateOrderStringPosition(string s, Graphics g)
        {
            UpdateOrderStringSize(s, g);
            return new PointF
            {
                X = Left + (float)((Right - Left - m_OrderStringSize.Width) * 0.5),
                Y = Bottom - (float)((Bottom - Top + m_OrderStringSize.Height) * 0.5)
            };
        }

        
        /// <summary>
        /// Sizes the order font for a one-character "1" only to get its height, then sizes the
        /// name. This order matters because the last size call leaves its font in
        /// DrawingFactor.WordFont, and that must be the name font when DrawName draws. Y is the
        /// lower of two values: the middle minus a name height and half an order height, or Bottom
        /// minus a name height. With Bottom 0, Top 100, name height 10 and order height 20, that is
        /// min(30, -10) = -10.
        /// </summary>
        private PointF CalculateNameStringPosition(string s, Graphics g)
        {
            UpdateOrderStringSize("1", g);
            UpdateNameStringSize(s, g);
            return new PointF
            {
                X = Left,
                Y = Math.Min(((Bottom + Top) / 2 - m_NameStringSize.Height - m_OrderStringSize.Height / 2),
                            (Bottom - m_NameStringSize.Height))
            };
        }

        /// <summary>
        /// Searches down from 199 pt, one point per step, for the largest font whose text fits
        /// within 90% of a field. The field width is the shorter of edges p0 to p1 and p0 to p3,
        /// and its height is a third of that; a shorter edge of 90 gives limits of 81 wide and 27
        /// high. Each step disposes the font held in the shared DrawingFactor.WordFont and replaces
        /// it, so a reference to that font taken before this call ends up disposed.
        /// </summary>
        public void UpdateNameStringSize(string s, Graphics g)
        {
            int NameSize = 200;
            double PortionLimt = 0.9;
            
            DrawingFactor.WordFont.Dispose();
            DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, NameSize - 1);
            SizeF NameStringSize = g.MeasureString(s, DrawingFactor.WordFont);
            double FieldWidth = Math.Min(BasicMath.PointDistance(m_p0, m_p1), BasicMath.PointDistance(m_p0, m_p3));
            double FieldHeight = FieldWidth / 3;

            while (NameStringSize.Width > FieldWidth * PortionLimt || NameStringSize.Height > FieldHeight * PortionLimt)
            {
                NameSize--;
                // The last font created is 7 pt, from NameSize 8. If text does not fit even then,
                // it is drawn at 7 pt anyway.
                if (NameSize == 7) break;
                DrawingFactor.WordFont.Dispose();
                DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, NameSize - 1);
                NameStringSize = g.MeasureString(s, DrawingFactor.WordFont);
            }
            m_NameStringSize = NameStringSize;
        }
        /// <summary>
        /// Same search as UpdateNameStringSize, but the field is a square with the shorter edge as
        /// its side, and the text must fit within 30% of it. A shorter edge of 100 allows a text
        /// box of at most 30 by 30. The search also stops at 7 pt even when the text is still too
        /// large.
        /// </summary>
        public void UpdateOrderStringSize(string s, Graphics g) // resizing the order character
        {
            int OrdSize = 200;
            double PortionLimt = 0.3;

            DrawingFactor.WordFont.Dispose();
            DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, OrdSize-1);
            SizeF OrderStringSize = g.MeasureString(s, DrawingFactor.WordFont);
            double FieldWidth = Math.Min(BasicMath.PointDistance(m_p0, m_p1), BasicMath.PointDistance(m_p0, m_p3));
            double FieldHeight = FieldWidth;
        
            while (OrderStringSize.Width > FieldWidth * PortionLimt || OrderStringSize.Height > FieldHeight * PortionLimt)
            {
                OrdSize--;
                if (OrdSize == 7) break;
                DrawingFactor.WordFont.Dispose();
                DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, OrdSize - 1);
                OrderStringSize = g.MeasureString(s, DrawingFactor.WordFont);
            }
            m_OrderStringSize = OrderStringSize;
        }

        private SizeF GetRectofAString(Graphics g, string v, Font f)
        {
            return g.MeasureString(v, f);
        }

     
        /// <summary>
        /// Copies the corners and facing into a fresh Rect with its own GraphicsPath objects, built
        /// from the copied data rather than shared with the source. The copy always has the
        /// triangle turned on, whatever the source's flag.
        /// </summary>
        public Rect Clone()
        {
            Rect NewRect = new Rect();
            NewRect.m_p0 = this.m_p0;
            NewRect.m_p1 = this.m_p1;
            NewRect.m_p2 = this.m_p2;
            NewRect.m_p3 = this.m_p3;
            // The facing is copied first, so UpdatePath builds the outline, the facing lines and
            // the corner mark from the copied corners and Facing.
            NewRect.ItemFacing = this.m_facing;
            NewRect.UpdatePath();
            NewRect.GenerateFacingLines();
            NewRect.IsDrawTriangle = true;
            return NewRect;
        }

    }

    #endregion

    #region Base Class

    /// <summary>
    /// Common state for drawable layout shapes. The virtual operations here do nothing, return
    /// false or return null, and the bounds are all 0, so a subclass that does not override an
    /// operation quietly gets these defaults. Box overrides them by forwarding to its Rect.
    /// </summary>
    public class BaseShape
    {
        
        private Color m_shapeColor = Color.Yellow;
        private Item m_Item;
        private bool m_accepted;
        private int m_order;
        private float m_RotAngle;
        private float m_posz;
        private PointF m_CenterPoint;
        private float m_Border;
        private bool m_overlap;
        private bool m_IsSelect;
        private bool m_IsRefSelect;
        private BaseShape m_RefShape;
        private bool m_IsTransparent;
        private int m_Rot;

       

        public Item Item
        {
            get { return m_Item; }
            set { m_Item = value; }
        }

        public bool Accepted
        {
            get { return m_accepted; }
            set { m_accepted = value; }
        }
        public int Order
        {
            get { return m_order; }
            set { m_order = value; }
        }
        public float RotAngle
        {
            get { return m_RotAngle; }
            set { m_RotAngle = value; }
        }
        public float PosZ
        {
            get { return m_posz; }
            set { m_posz = value; }
        }
        /// <summary>
        /// Value stored in the base class. Box replaces the getter with the centre of its
        /// rectangle.
        /// </summary>
        public virtual PointF CenterPoint
        {
            get { return m_CenterPoint; }
            set { m_CenterPoint = value; }
        }
        public Color ShapeColor
        {
            get { return m_shapeColor; }
            set { m_shapeColor = value; }
        }
        public float Border
        {
            get { return m_Border; }
            set { m_Border = value; }
        }
     
        public virtual float Left
        {
            get { return 0; }
            set { }
        }
        public virtual float Right
        {
            get { return 0; }
            set { }
        }
        public virtual float Top
        {
            get { return 0; }
            set { }
        }
        public virtual float Bottom
        {
            get { return 0; }
            set { }
        }
        public bool IsOverlap
        {
            get { return m_overlap; }
            set { m_overlap = value; }
        }
        public virtual bool IsSelect
        {
            get { return m_IsSelect; }
            set { m_IsSelect = value; }
        }
        public virtual bool IsRefSelect
        {
            get { return m_IsRefSelect; }
            set { m_IsRefSelect = value; }
        }
        public BaseShape RefShape
        {
            get { return m_RefShape; }
            set { m_RefShape = value; }
        }

        public bool IsTransparent
        {
            get { return m_IsTransparent; }
            set { m_IsTransparent = false; } // no longer need transparent shape, set to false permanently
        }

        public virtual void GeneratePathAndRegion()
        {
        }
    
        public virtual void Draw(Graphics g)
        {
        }
        
        public virtual void Offset(PointF p)
        {
        }

        public virtual void Rotate(float angle, float cx, float cy)
        {
        }
        public virtual void OffsetWhileJustAdd()
        {
        }
        public virtual bool PointInShape(float x, float y)
        {
            return false;
        }
        public virtual bool CheckOutBorder(float left, float right, float top, float bottom)
        {
            return false;
        }
        public virtual void AlignToEdge(float left, float right, float top, float bottom)
        {

        }

        public virtual void SnapToNearest(double Margin, List<BaseShape> baseshapes)
        {
        }
        public virtual bool Intersects(BaseShape bshape)
        {
            return false;
        }
        public virtual bool Intersects(RectangleF bshape)
        {
            return false;
        }

       
        public virtual BaseShape Clone()
        {
            return null;
        }
        public virtual void UpdateData(BaseShape bShape, int MinValue)
        {
            
        }
        public virtual void UpdateData(BaseShape bShape)
        {
           
        }

        public virtual void DrawOrder(Graphics g)
        {
        }

        public virtual void DrawName(Graphics g)
        {
        }

        public virtual int Rot
        {
            get { return m_Rot; }
            set { m_Rot = value; }
        }

        public virtual bool Match(BaseShape bs)
        {
            return false;
        }

        public virtual void MirrorX()
        {

        }
        public virtual void MirrorY()
        {

        }

    }

    #endregion

    #region Differrent Shape Layer

    #region Container Box class

    /// <summary>
    /// A Box standing for a container pattern. Its Item is the pattern's UsedContainer, its name
    /// label is the pattern's name, and it draws no order number.
    /// </summary>
    class ContainerBox : Box
    {
        private ContainerPattern m_pattern;
        public ContainerPattern Pattern
        {
            get { return m_pattern; }
            set { m_pattern = value; }
        }
        /// <summary>
        /// The base constructor runs with a null item, and Item is then set from the pattern, so
        /// pattern must be non-null here.
        /// </summary>
        public ContainerBox(ContainerPattern pattern, int order)
            : base(null, order)
        {
            m_pattern = pattern;
            Item = pattern.UsedContainer;
            Accepted = true;
        }
        /// <summary>
        /// Builds a new ContainerBox on the same Pattern and Order with its own cloned rectangle,
        /// copying Accepted, angle, Z, PatternBase and Item. ItemFacing, ItemMargin, ItemType and
        /// the selection and overlap flags start at constructor defaults.
        /// </summary>
        public override BaseShape Clone()
        {
            base.Clone();
            ContainerBox pItem = new ContainerBox(this.Pattern, this.Order)
            {
                Accepted = this.Accepted,
                RotAngle = this.RotAngle, PosZ = this.PosZ,
                CurrentRect = this.CurrentRect.Clone(),
                PatternBase = this.PatternBase,
                Item = this.Item,
            };
            return pItem;
        }
        /// <summary>
        /// Empty override, so no order number is drawn for a container box.
        /// </summary>
        public override void DrawOrder(Graphics g)
        {
        }
        public override void DrawName(Graphics g)
        {
            CurrentRect.DrawName(g, Pattern.Name.ToString());
        }

    }

    #endregion

    #region Box Class

    /// <summary>
    /// A rectangular item on the pattern. It keeps one Rect and forwards geometry, hit tests,
    /// drawing and labels to it. PatternBase is the size passed to the flip and mirror helpers.
    /// </summary>
    class Box : BaseShape, IHasRect
    {
       
        private Rect m_currentRect;
        private SizeF m_PatternBase;
        private Facing m_Facing;
        private SizeF m_ItemMargin;
        private eItemType m_ItemType;

        public Rect CurrentRect
        {
            get { return m_currentRect; }
            set { m_currentRect = value; }
        }
        public SizeF PatternBase
        {
            get { return m_PatternBase; }
            set { m_PatternBase = value; }
        }
        /// <summary>
        /// Pushes the facing into the rectangle, but the marks are rebuilt only on the next
        /// GeneratePath or UpdatePath.
        /// </summary>
        public Facing ItemFacing
        {
            get { return m_Facing; }
            set
            {
                m_Facing = value;
                m_currentRect.ItemFacing = m_Facing;
            }
        }
        public SizeF ItemMargin
        {
            get { return m_ItemMargin; }
            set { m_ItemMargin = value; }
        }

        /// <summary>
        /// Assigning a side moves the whole box, keeping its size, until that side equals the
        /// value; Offset already rebuilds the paths. Example: with Left at 10, setting Left to 25
        /// offsets the box by +15 in X, and Right also grows by 15.
        /// </summary>
        public override float Left
        {
            get { return m_currentRect.Left; }
            set
            {
                if (value != m_currentRect.Left)
                {
                    Offset(new PointF(value - m_currentRect.Left, 0));
                    CurrentRect.GeneratePath();
                }
            }
        }
        public override float Right
        {
            get { return m_currentRect.Right; }
            set
            {
                if (value != m_currentRect.Right)
                {
                    Offset(new PointF(value - m_currentRect.Right, 0));
                    CurrentRect.GeneratePath();
                }
            }
        }
        /// <summary>
        /// The same for Y. Top is the largest Y, so setting Top to a value 5 larger moves the box
        /// up by 5.
        /// </summary>
        public override float Top
        {
            get { return m_currentRect.Top; }
            set
            {
                if (value != m_currentRect.Top)
                {
                    Offset(new PointF(0, value - m_currentRect.Top));
                    CurrentRect.GeneratePath();
                }
            }
        }
        public override float Bottom
        {
            get { return m_currentRect.Bottom; }
            set
            {
                if (value != m_currentRect.Bottom)
                {
                    Offset(new PointF(0, value - m_currentRect.Bottom));
                    CurrentRect.GeneratePath();
                }
            }
        }
        /// <summary>
        /// Only the getter is overridden, so the value always comes from the rectangle's p0 to p2
        /// diagonal. A value stored through the inherited setter is not read back here.
        /// </summary>
        public override PointF CenterPoint
        {
            get
            {
                return m_currentRect.CenterPoint;
            }
        }

        public eItemType ItemType
        {
            get { return m_ItemType; }
            set { m_ItemType = value; }
        }

        /// <summary>
        /// The rectangle starts with all corners at the origin, so the box has zero size until its
        /// corners are assigned through CurrentRect.
        /// </summary>
        public Box(Item it, int order)
        {
            m_currentRect = new Rect();
            m_Facing = new Facing();
            Item = it;
            Order = order;
            Accepted = true;
        }

        /// <summary>
        /// Rebuilds the outline and facing marks, then sets IsDrawTriangle, whose setter rebuilds
        /// the corner triangle. After this call the triangle is always shown.
        /// </summary>
        public void GeneratePath()
        {
            m_currentRect.GeneratePath();
            m_currentRect.IsDrawTriangle = true;
        }

        /// <summary>
        /// Rect.Flip rebuilds no paths, so GeneratePath has to run before the next draw for the
        /// fill to match the corners.
        /// </summary>
        public void Flip()
        {
            if (m_currentRect != null) m_currentRect.Flip(PatternBase);
        }

        /// <summary>
        /// Picks the fill brush. The default is the shared BoxBrush; a selected box gets a
        /// selection brush, with its own brush for reference selection; an overlapping box gets the
        /// overlap brush over all of these. BoxBrush's colour is then set to the item's colour, or
        /// white with no item. Because sb may be that same shared object, the colour change still
        /// reaches this fill, and every Box rewrites it before drawing.
        /// </summary>
        public override void Draw(Graphics g)
        {
            SolidBrush sb;
            sb = DrawingFactor.BoxBrush;
            if (IsSelect)
            {
                if (IsTransparent) sb = DrawingFactor.SelectItemTransBrush;
                else if (IsRefSelect) sb = DrawingFactor.RefSelectItemBrush;
                else sb = DrawingFactor.SelectItemBrush;
            }
            if (IsOverlap)
                sb = DrawingFactor.OverlapBrush;


            if (Item != null)
                DrawingFactor.BoxBrush.Color = Item.ItemColor;
            else
                DrawingFactor.BoxBrush.Color = Color.White;
            m_currentRect.Draw(g, sb, DrawingFactor.BlackPen);

        }

        public override bool PointInShape(float x, float y)
        {
            return m_currentRect.PointInRect(x, y);
        }

        /// <summary>
        /// Rotates the corners only; RotAngle is not changed here.
        /// </summary>
        public override void Rotate(float angle, float cx, float cy)
        {
            m_currentRect.Rotate(angle, cx, cy);
        }

        public override void Offset(PointF p)
        {
            m_currentRect.Offset(p);
        }

        /// <summary>
        /// Shifts the box left by a quarter of its width and toward smaller Y by a quarter of its
        /// height. Example: width 40 and height 20 give an offset of (-10, -5).
        /// </summary>
        public override void OffsetWhileJustAdd()
        {
            Offset(new PointF(-(m_currentRect.Right-m_currentRect.Left)/4, -(m_currentRect.Top-m_currentRect.Bottom)/4));
        }

        public override bool CheckOutBorder(float left, float right, float top, float bottom)
        {
            return m_currentRect.CheckOutOfBorder(left, right, top, bottom);
        }

        public override void AlignToEdge(float left, float right, float top, float bottom)
        {
            m_currentRect.AlignToEdge(left, right, top, bottom);
        }

        public override void SnapToNearest(double Margin, List<BaseShape> baseshapes)
        {
        }

        /// <summary>
        /// Copies another Box's corners only when its Left or Top differs from this box's by more
        /// than MinValue; other shape types are ignored. Only Left and Top are compared, so a
        /// change that keeps both within MinValue, such as a resize on the right or bottom, is not
        /// copied. Example: with MinValue 2, Left differing by 1.5 and Top by 0, the corners are
        /// kept. The paths are rebuilt either way.
        /// </summary>
        public override void UpdateData(BaseShape bShape, int MinValue)
        {
            Box bShape1 = bShape as Box;
            if (bShape1 != null)
            {
                if (Math.Abs(bShape1.Left - Left) > MinValue || Math.Abs(bShape1.Top - Top) > MinValue)
                {
                    CurrentRect.p0 = bShape1.CurrentRect.p0;
                    CurrentRect.p1 = bShape1.CurrentRect.p1;
                    CurrentRect.p2 = bShape1.CurrentRect.p2;
                    CurrentRect.p3 = bShape1.CurrentRect.p3;
                }
                CurrentRect.UpdatePath();
            }
        }

        /// <summary>
        /// With MinValue 0, any difference in Left or Top copies the corners.
        /// </summary>
        public override void UpdateData(BaseShape bShape)
        {
            UpdateData(bShape, 0);
        }
        /// <summary>
        /// Dispatches on the other shape's type. Cylinder goes to Rect.Intersects(Circ), which
        /// returns false. Any Box, ContainerBox included, goes to the bounding-box test with its
        /// error margin. Any other type gives false.
        /// </summary>
        public override bool Intersects(BaseShape bshape)
        {

            if (bshape is Cylinder)
            {
                Cylinder CylinderShape = (Cylinder)bshape;
                return this.m_currentRect.Intersects(CylinderShape.CurrentCirc);
            }
            else 
                if (bshape is Box)
                {
                    Box PartShape = (Box)bshape;
                    return this.m_currentRect.Intersects(PartShape.CurrentRect);
                }
            return false;
        }
        public override bool Intersects(RectangleF bshape)
        {
            return this.m_currentRect.Intersects(bshape, PatternBase);
        }
        public override void DrawOrder(Graphics g)
        {
            m_currentRect.DrawOrder(g, Order.ToString());
        }
        /// <summary>
        /// Requires a non-null Item, because its Name is read directly.
        /// </summary>
        public override void DrawName(Graphics g)
        {
            m_currentRect.DrawName(g, Item.Name.ToString());            
        }
        public override bool Match(BaseShape bs)
        {
            return false;
        }
        /// <summary>
        /// New Box with the same Item and Order and a deep-copied rectangle; Accepted, angle, Z and
        /// PatternBase are copied. The Box's own ItemFacing, ItemMargin, ItemType and flags take
        /// constructor defaults, but the cloned rectangle still carries the facing, so the marks
        /// look the same.
        /// </summary>
        public override BaseShape Clone()
        {
            base.Clone();
            Box pItem = new Box(this.Item, this.Order)
            {
                Accepted = this.Accepted,
                RotAngle = this.RotAngle, PosZ = this.PosZ,
                m_currentRect = this.m_currentRect.Clone(),
                PatternBase = this.PatternBase
            };
            return pItem;
        }

        public override void MirrorX()
        {
            // XMirror already rebuilds the outline. GeneratePath here also turns the corner mark
            // on again. The mirrored outline lies at the negated angle.
            m_currentRect.XMirror(this.PatternBase);
            GeneratePath();
            RotAngle = -RotAngle;
        }
        public override void MirrorY()
        {
            // Same steps as MirrorX, with the rectangle's corner pairs swapped along Y instead of
            // X.
            m_currentRect.YMirror(this.PatternBase);
            GeneratePath();
            RotAngle = -RotAngle;
        }


    }

    #endregion

    #endregion
}
