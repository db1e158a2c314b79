/*
 * Draws a container as a grid of filled, outlined rectangles plus a filled triangle marker, and
 * reports its bounds for layout. GeneratePathAndRegion rebuilds the cached rectangle list and
 * triangle path from Size, LocPoint and TrianglePoint, and Draw paints only those caches. Any
 * change to these inputs, including Flip, therefore needs a regeneration before the next Draw.
 * CalculateStringSize shrinks the shared DrawingFactor.WordFont until a label fits the bounds, and
 * stores the measured size for centering.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using PickMasterPP.Common;

namespace PickMasterPP.GraphicDraw
{
    class Container : BaseShape, IHasRect
    {
        private SizeF m_Size;
        /// <summary>
        /// Holds 1x1 until CalculateStringSize stores a measured label size, which
        /// CalculateStringPosition then uses for centering.
        /// </summary>
        private SizeF m_StringSize = new SizeF(1,1);        
        private PointF m_LocPoint;
        private PointF m_TrianglePoint;

        /// <summary>
        /// Cached cells built by GeneratePathAndRegion and read by Draw; they are cleared and
        /// refilled on each regeneration.
        /// </summary>
        private List<RectangleF> Rects;
        private GraphicsPath Trianglepath;                
        public SizeF Size
        {
            get
            {
                return m_Size;
            }
            set
            {
                m_Size = value;
            }
        }
        public Container()
        {
            Rects = new List<RectangleF>();
            Trianglepath = new GraphicsPath();
        }
        public PointF LocPoint
        {
            get { return m_LocPoint; }
            set { m_LocPoint = value; }
        }

        public PointF TrianglePoint
        {
            get { return m_TrianglePoint; }
            set { m_TrianglePoint = value; }
        }

        public override float Left
        {
            get { return 0; } 
        }

        /// <summary>
        /// Bounds are scaled by 1000 to match the rectangles, and they ignore LocPoint; for
        /// example, a Size width of 0.3 gives Right 300, with Left fixed at 0.
        /// </summary>
        public override float Right
        {            
            get { return Size.Width * 1000; }
        }
        
        public override float Top
        {
            get { return 0; }
        }

        public override float Bottom
        {
            get { return Size.Height * 1000;
            }
        }

        public override void Draw(Graphics g)
        {
            SolidBrush br = DrawingFactor.ContainerBrush;
            // Overlap swaps the fill for every cell, while the outline pen stays the same.
            if (IsOverlap)
            {
                br = DrawingFactor.OverlapBrush;
            }
            foreach (RectangleF rt in Rects)
            {                
                // The fill comes before the outline, so every edge stays visible.
                g.FillRectangle(br, rt);
                g.DrawRectangle(DrawingFactor.BlackPen, rt.X, rt.Y, rt.Width, rt.Height);
            }
            // The triangle is filled last, so it sits over the cells.
            g.FillPath(DrawingFactor.TriangleBrush, Trianglepath);
        }

        public override void GeneratePathAndRegion()
        {
            Rects.Clear();
            // Five columns by nine rows: columns 0, 2 and 4 are full-height bars, and columns 1
            // and 3 get one cell each at rows 0, 4 and 8. With Size 0.5 x 0.9, w and h are both
            // 0.1, and rt3 starts at LocPoint plus (0.1, 0.4).
            float w = Size.Width / 5; //1칸 넓이
            float h = Size.Height / 9; //1칸 높이
           
            RectangleF rt1 = new RectangleF(LocPoint.X,  LocPoint.Y, Size.Width / 5, Size.Height);
            RectangleF rt2 = new RectangleF(LocPoint.X + w, LocPoint.Y + (0 * h), w, h);
            RectangleF rt3 = new RectangleF(LocPoint.X + w, LocPoint.Y + 4 * h, w, h);
            RectangleF rt4 = new RectangleF(LocPoint.X + w, LocPoint.Y + 8 * h, w, h);
            RectangleF rt5 = new RectangleF(LocPoint.X + 2 * w, LocPoint.Y, w, Size.Height);
            RectangleF rt6 = new RectangleF(LocPoint.X + 3 * w, LocPoint.Y, w, h);
            RectangleF rt7 = new RectangleF(LocPoint.X + 3 * w, LocPoint.Y + 4 * h, w, h);
            RectangleF rt8 = new RectangleF(LocPoint.X + 3 * w, LocPoint.Y + 8 * h, w, h);
            RectangleF rt9 = new RectangleF(LocPoint.X + 4 * w, LocPoint.Y, w, Size.Height);
            Rects.Add(rt1);
            Rects.Add(rt2);
            Rects.Add(rt3);
            Rects.Add(rt4);
            Rects.Add(rt5);
            Rects.Add(rt6);
            Rects.Add(rt7);
            Rects.Add(rt8);
            Rects.Add(rt9);

            // convert the container to mm;
            for (int i = 0; i < Rects.Count; i++)
            {
                // RectangleF is a struct, so the copy must be written back into the list or the
                // scaling is lost.
                RectangleF temp = Rects[i];
                temp.Location = new PointF(temp.Location.X * 1000, temp.Location.Y * 1000);
                temp.Height = temp.Height * 1000;
                temp.Width = temp.Width * 1000;
                Rects[i] = temp;
            }
            // The path is emptied so the old triangle is not kept.
            Trianglepath.Reset();
            //triangle is pointed to UP, draw a triangle
            if (Helper.EqualValues(TrianglePoint.Y, 0))
            {
                PointF pt = TrianglePoint;
                BasicMath.YFlipPoint(Size, ref pt);
                PointF ptUp = new PointF(Size.Width *1000 / 8, pt.Y);
                PointF ptRight = new PointF(0, 7 * Size.Height *1000 / 8);
                Trianglepath.AddLine(pt, ptUp);
                Trianglepath.AddLine(ptUp, ptRight);
                Trianglepath.AddLine(ptRight, pt);
            }
            else
            {
                PointF pt = TrianglePoint;
                BasicMath.YFlipPoint(Size, ref pt);
                PointF ptUp = new PointF(Size.Width * 1000 / 8, pt.Y);
                // In this branch the third vertex lies one eighth of the scaled height past pt.Y
                // instead of at a fixed height.
                PointF ptRight = new PointF(0, pt.Y + Size.Height * 1000 / 8);
                Trianglepath.AddLine(pt, ptUp);
                Trianglepath.AddLine(ptUp, ptRight);
                Trianglepath.AddLine(ptRight, pt);
            }
        }
        /// <summary>
        /// Flips only the stored points; the cached cells and triangle keep their old positions
        /// until GeneratePathAndRegion runs again.
        /// </summary>
        public void Flip()
        {
            BasicMath.YFlipPoint(Size, ref m_LocPoint);
            BasicMath.YFlipPoint(Size, ref m_TrianglePoint);
        }
        public override void DrawOrder(Graphics g)
        {
            base.DrawOrder(g);
        }

        public override void MirrorX()
        {
            base.MirrorX();
        }
        public override void MirrorY()
        {
            base.MirrorY();
        }   

        private PointF CalculateStringPosition(string s, Graphics g)
        {
            CalculateStringSize(s, g);
            PointF pt = new PointF();
            // Centers the measured text in the bounds: with bounds of 300 x 200 and text of 80 x
            // 40, X is 110 and Y is 200 + (-200 - 40) / 2 = 80.
            pt.X = Left + ((Right - Left) - m_StringSize.Width) / 2;
            pt.Y = Bottom + ((Top - Bottom) - m_StringSize.Height) / 2;
            return pt;
        }

        public void CalculateStringSize(string s, Graphics g)
        {            
            // Starts at font size 199 and drops one point per pass until the text fits within half
            // the width and half the height. The font is rebuilt only while step stays above 1, so
            // the smallest font is size 1. One more failed pass at that size drives step to 0 and
            // ends the loop, keeping the last measurement even though it is still too large.
            int step = 200;
            // WordFont is shared through DrawingFactor, so each replacement disposes the old font
            // and changes the font every later reader of DrawingFactor.WordFont gets.
            DrawingFactor.WordFont.Dispose();
            DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, step - 1);
            SizeF temp = g.MeasureString(s, DrawingFactor.WordFont);
            while (temp.Width > ((Right - Left) / 2) || temp.Height > ((Bottom - Top) / 2))
            {
                step--;
                if (step == 0)
                {
                    step = 1;
                    break;
                }
                else if (step > 1)
                {
                    DrawingFactor.WordFont.Dispose();
                    DrawingFactor.WordFont = new Font(FontFamily.GenericSansSerif, step - 1);
                }
                temp = g.MeasureString(s, DrawingFactor.WordFont);
            }      
            m_StringSize = temp;
        }

        private SizeF GetRectofAString(Graphics g, string v, Font f)
        {
            return g.MeasureString(v, f);
        }

        public Rect CurrentRect
        {
            get
            {
                // Built from the fixed bounds, so the rectangle starts at the origin whatever
                // LocPoint holds.
                return new Rect(Left, Top, Right - Left, Bottom - Top);
            }
            set
            {                
            }
        }
    }
}
