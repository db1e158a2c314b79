namespace PickMaster.Tests.GraphicDraw
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using ABB.Robotics.Math;
    using PickMasterPP.Common;
    using PickMasterPP.DataLayer;
    using PickMasterPP.GraphicDraw;

    /// <summary>
    /// A TwoDDrawingControl driven as a user drives it, through its own paint, mouse and key
    /// handlers. A 0.9 m square pattern base in a 1006 px control gives zoom 1, so the layout point
    /// (x, y) in metres shows at pixel (x * 1000 + 53, 953 - y * 1000).
    /// </summary>
    class LayoutSurface : TwoDDrawingControl
    {
        public static readonly Item Small = new Item(eItemType.Box) { Name = "small", Size = new Vector3(0.2, 0.1, 0.1), ItemColor = Color.Orange };
        public static readonly Item Tall = new Item(eItemType.Box) { Name = "tall", Size = new Vector3(0.1, 0.3, 0.1), ItemColor = Color.LightGreen };
        public static readonly Item Can = new Item(eItemType.Cylinder) { Name = "can", Size = new Vector3(0.05, 0.05, 0.1), ItemColor = Color.Violet };
        public static readonly Item Crate = new Item(eItemType.Container) { Name = "crate", Size = new Vector3(0.2, 0.2, 0.1), ItemColor = Color.Gray };
        public static readonly ContainerPattern CratePattern = new ContainerPattern { ID = Guid.NewGuid().ToString(), Name = "crates", UsedContainer = Crate };

        static LayoutSurface()
        {
            PPProject.Project.Patterns.Add(CratePattern);
        }

        /// <summary>
        /// Shows the standard layout: a small box (order 1) at (0.1, 0.1), a tall box (2) at
        /// (0.4, 0.05), a can (3) centred at (0.2, 0.5) and a crate pattern (4) at (0.55, 0.55),
        /// followed by any extra areas.
        /// </summary>
        public LayoutSurface(params ItemArea[] extra)
        {
            Size = new Size(1006, 1006);
            ShowOrder = false;
            ContainerLayout layout = new ContainerLayout { PatternBase = new Vector3(0.9, 0.9, 0), Size = new Vector3(0.9, 0.9, 0) };
            layout.ItemAreas.Add(Area(Small, 1, 0.1, 0.1));
            layout.ItemAreas.Add(Area(Tall, 2, 0.4, 0.05));
            layout.ItemAreas.Add(Area(Can, 3, 0.2, 0.5));
            ItemArea crate = Area(Crate, 4, 0.55, 0.55);
            crate.IsContainerPatternArea = true;
            crate.ContainerPatternId = CratePattern.ID;
            layout.ItemAreas.Add(crate);
            layout.ItemAreas.AddRange(extra);
            CurrentLayout = layout;
            UpdateView(false);
        }

        /// <summary>An area of the item with its corner (a can: its centre) at (x, y).</summary>
        public static ItemArea Area(Item item, int order, double x, double y, BoxAlignment alignment = BoxAlignment.X)
        {
            ItemArea area = new ItemArea(item, order);
            if (item.ItemType == eItemType.Cylinder)
            {
                area.P0 = new Vector3(x, y, 0);
            }
            else
            {
                area.CalculateFourPoint(new Vector2(x, y), item.Size, alignment);
            }
            return area;
        }

        public static Point Px(double x, double y)
        {
            return new Point((int)Math.Round(x * 1000 + 53), (int)Math.Round(953 - y * 1000));
        }

        public Bitmap Render()
        {
            Bitmap bitmap = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
            return bitmap;
        }

        /// <summary>Whether each mouse event comes after a paint, as on a fast screen.</summary>
        public bool PaintFirst { get; set; } = true;

        /// <summary>A paint sets the mapping from pixels to the layout.</summary>
        void Send(Action<MouseEventArgs> handler, Point p)
        {
            if (PaintFirst)
            {
                Render().Dispose();
            }
            handler(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        public void Press(Point p, bool ctrl = false)
        {
            HoldCtrl(ctrl);
            Send(OnMouseDown, p);
            HoldCtrl(false);
        }

        public void MoveTo(Point p)
        {
            Send(OnMouseMove, p);
        }

        public void Release(Point p)
        {
            Send(OnMouseUp, p);
        }

        /// <summary>A right press returns early, as for the context menu; the release still comes.</summary>
        public void RightClick(Point p)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0));
        }

        public void ClickAt(double x, double y, bool ctrl = false)
        {
            Press(Px(x, y), ctrl);
            Release(Px(x, y));
        }

        public void Drag(Point from, Point to)
        {
            Press(from);
            MoveTo(to);
            Release(to);
        }

        public void Wheel(int delta)
        {
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
        }

        public void Key(Keys keys)
        {
            SendKeyDownMessage(new KeyEventArgs(keys));
        }

        public ItemAreaCollection Applied()
        {
            ApplyPatternLayoutChanges();
            return CurrentLayout.ItemAreas;
        }

        /// <summary>The applied layout as text, to 0.1 mm.</summary>
        public string Snap()
        {
            return string.Join("; ", Applied().Select(a => string.Format(CultureInfo.InvariantCulture,
                "{0} {1} {2} {3:F4} {4:F4},{5:F4} {6:F4},{7:F4} {8:F4},{9:F4}", a.Item.Name, a.Order, a.Accepted, a.Rot,
                a.P0.x, a.P0.y, a.P1.x, a.P1.y, a.P3.x, a.P3.y)));
        }

        /// <summary>Mono keeps the modifier state in its X11 keyboard; a test holds Ctrl there.</summary>
        static void HoldCtrl(bool down)
        {
            Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            state[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }
    }
}
