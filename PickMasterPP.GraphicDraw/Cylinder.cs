/*
 * Adapts a Circ to the BaseShape members: bounds, centre, hit test, moves, rotation, mirroring,
 * overlap and label drawing are forwarded to the wrapped circle, while order, item, acceptance and
 * angle are kept through BaseShape members. The edge setters and UpdateData move the circle to
 * match a requested edge or another cylinder's centre without changing its radius. PatternBase is
 * the size handed to the circle's flip and mirror calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PickMasterPP.DataLayer;

namespace PickMasterPP.GraphicDraw
{
    class Cylinder : BaseShape, IHasCirc
    {
        /// <summary>
        /// The wrapped circle; Flip is the only member that checks it for null.
        /// </summary>
        private Circ m_currentCirc;

        private SizeF m_PatternBase;

        private SizeF m_ItemMargin;
        private eItemType m_ItemType;

        public Circ CurrentCirc
        {
            get { return m_currentCirc; }
            set { m_currentCirc = value; }
        }

        public SizeF PatternBase
        {
            get { return m_PatternBase; }
            set { m_PatternBase = value; }
        }

        public SizeF ItemMargin
        {
            get { return m_ItemMargin; }
            set { m_ItemMargin = value; }
        }

        /// <summary>
        /// Setting an edge moves the whole circle so that edge lands on the value: Left -5 set to 0
        /// shifts by +5. An equal value changes nothing.
        /// </summary>
        public override float Left
        {
            set
            {
                if (value != m_currentCirc.Left)
                {
                    Offset(new PointF(value - m_currentCirc.Left, 0));
                    this.CurrentCirc.GeneratePath();
                }
            }
            get
            {
                return m_currentCirc.Left;
            }
        }

        public override float Right
        {
            set
            {
                if (value != m_currentCirc.Right)
                {
                    Offset(new PointF(value - m_currentCirc.Right, 0));
                    this.CurrentCirc.GeneratePath();
                }
            }
            get
            {
                return m_currentCirc.Right;
            }
        }

        /// <summary>
        /// Top is the largest Y of the circle, so the shift is along Y with the same sign rule as
        /// Left.
        /// </summary>
        public override float Top
        {
            set
            {
                if (value != m_currentCirc.Top)
                {
                    Offset(new PointF(0, value - m_currentCirc.Top));
                    this.CurrentCirc.GeneratePath();
                }
            }
            get
            {
                return m_currentCirc.Top;
            }
        }

        public override float Bottom
        {
            set
            {
                if (value != m_currentCirc.Bottom)
                {
                    Offset(new PointF(0, value - m_currentCirc.Bottom));
                    this.CurrentCirc.GeneratePath();
                }
            }
            get
            {
                return m_currentCirc.Bottom;
            }
        }

        public override PointF CenterPoint
        {
            get { return m_currentCirc.CenterPoint; }
        }

        public eItemType ItemType
        {
            get
            {
                return m_ItemType;
            }

            set
            {
                m_ItemType = value;
            }
        }

        public Cylinder(PickMasterPP.DataLayer.Item it, float locX, float locY, float Radius, float rot, int order)
        {
            m_currentCirc = new Circ(locX, locY, Radius, rot);
            this.Item = it;
            this.Order = order;
            // Every new cylinder starts accepted.
            Accepted = true;
        }

        public void GeneratePath()
        {
            this.m_currentCirc.GeneratePath();
        }

        public void Flip()
        {
            if (null != m_currentCirc)
            {
                m_currentCirc.Flip(this.PatternBase);
            }
        }

        public override void Draw(Graphics g)
        {
            // Selection picks one of three highlight brushes, and an overlap overrides any of
            // them.
            SolidBrush ThisBrush = DrawingFactor.BoxBrush;
            if (IsSelect)
            {
                if (IsTransparent)
                { ThisBrush = DrawingFactor.SelectItemTransBrush; }
                else if (IsRefSelect)
                { ThisBrush = DrawingFactor.RefSelectItemBrush; }
                else
                { ThisBrush = DrawingFactor.SelectItemBrush; }
            }

            if (IsOverlap)
            {
                ThisBrush = DrawingFactor.OverlapBrush;
            }
            // ThisBrush may be this same shared BoxBrush, so setting its colour here makes an
            // unselected, non-overlapping cylinder fill with its item's colour; the colour stays
            // on the shared brush afterwards.
            DrawingFactor.BoxBrush.Color = Item.ItemColor;

            m_currentCirc.Draw(g, ThisBrush, DrawingFactor.BlackPen);
        }

        public override bool PointInShape(float x, float y)
        {
            return m_currentCirc.PointInCirc(x, y);
        }

        public override void Rotate(float angle, float cx, float cy)
        {
            m_currentCirc.Rotate(angle, cx, cy);
        }

        public override void Offset(PointF p)
        {
            m_currentCirc.Offset(p);
        }

        public override void OffsetWhileJustAdd()
        {
            // Shifts left and down by a quarter of the width and height: radius 10 spans 20 units,
            // giving an offset of (-5, -5).
            Offset(new PointF(-(m_currentCirc.Right - m_currentCirc.Left) / 4, -(m_currentCirc.Top - m_currentCirc.Bottom) / 4));
        }

        public override bool CheckOutBorder(float left, float right, float top, float bottom)
        {
            return m_currentCirc.CheckOutOfBorder(left, right, top, bottom);
        }

        public override void AlignToEdge(float left, float right, float top, float bottom)
        {
            m_currentCirc.AlignToEdge(left, right, top, bottom);
        }

        public override void SnapToNearest(double Margin, List<BaseShape> baseshapes)
        {

        }

        /// <summary>
        /// The centre is copied only when Left or Top differs by more than MinValue, and radius and
        /// angle are never copied; the path is rebuilt either way.
        /// </summary>
        public override void UpdateData(BaseShape bShape, int MinValue)
        {
            Cylinder CylinderObject = bShape as Cylinder;
            if (null != CylinderObject)
            {
                if (Math.Abs(CylinderObject.Left - this.Left) > MinValue || Math.Abs(CylinderObject.Top - this.Top) > MinValue)
                {
                    // Each setter rebuilds the outline, so after both lines the points match the
                    // copied centre.
                    this.CurrentCirc.X = CylinderObject.CurrentCirc.X;
                    this.CurrentCirc.Y = CylinderObject.CurrentCirc.Y;
                }
                this.CurrentCirc.UpdatePath();
            }
        }

        public override void UpdateData(BaseShape bShape)
        {
            // MinValue 0 copies the centre on any difference at all.
            UpdateData(bShape, 0);
        }

        public override bool Intersects(BaseShape bshape)
        {
            // Picks the circle overload by the other shape's runtime type; any other type counts
            // as not intersecting.
            if (bshape is Cylinder)
            {
                Cylinder bs = (Cylinder)bshape;
                return m_currentCirc.Intersects(bs.CurrentCirc);
            }
            else if (bshape is Box)
            {
                Box bs = (Box)bshape;
                return m_currentCirc.Intersects(bs.CurrentRect);
            }
            return false;
        }

        public override bool Intersects(RectangleF bshape)
        {
            // Tests the circle's outline bounds against the rectangle, using the circle's overlap
            // margin.
            return m_currentCirc.Intersects(bshape, PatternBase);
        }

        public override void MirrorX()
        {
            m_currentCirc.XMirror(this.PatternBase);
            // BaseShape's RotAngle is negated along with the circle's own angle so the two stay in
            // step.
            RotAngle = -RotAngle;
        }

        public override void MirrorY()
        {
            m_currentCirc.YMirror(this.PatternBase);
            RotAngle = -RotAngle;
        }

        public override void DrawOrder(Graphics g)
        {
            this.m_currentCirc.DrawOrder(g, Order.ToString());
        }

        public override void DrawName(Graphics g)
        {
            m_currentCirc.DrawName(g, Item.Name);
        }

        public override bool Match(BaseShape bs)
        {
            if (!(bs is Box))
            {
                return false;
            }
            float Width = m_currentCirc.Right - m_currentCirc.Left;
            float Height = m_currentCirc.Top - m_currentCirc.Bottom;
            if (Width == bs.Right - bs.Left)
            {
                float _Height = Height;
                float _height = bs.Top - bs.Bottom;
            }

            return false;
        }

        public override BaseShape Clone()
        {
            base.Clone();
            // Built with zero size, then the cloned circle replaces it; order, item, acceptance,
            // angle, height and pattern base are copied.
            Cylinder pCylinder = new Cylinder(
                Item,
                0, 0, 0, 0, Order
                )
            {
                Accepted = Accepted,
                RotAngle = RotAngle, PosZ = PosZ,
                m_currentCirc = m_currentCirc.Clone(),
                PatternBase = PatternBase
            };
            return pCylinder;
        }
    }
}
