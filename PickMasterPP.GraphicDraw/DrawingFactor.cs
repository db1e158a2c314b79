/*
 * Holds the pens, brushes and font shared by the drawing code, created once when the class is
 * first used. Most are readonly; BoxBrush, WordFont and GroupGrayPen are not, and Cylinder drawing
 * changes BoxBrush's colour while Circ's label sizing disposes and replaces WordFont, so these
 * keep whatever was last set.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace PickMasterPP.GraphicDraw
{
    static class DrawingFactor
    {
        //inherit Basic drawing factors
        public static readonly SolidBrush ContainerBrush = new SolidBrush(Color.Brown);

        public static readonly Pen BlackPen = new Pen(Color.Black);

        public static readonly Pen FacingPen = new Pen(Color.Green);

        /// <summary>
        /// Readonly fields without initialisers are assigned in the static constructor, which also
        /// sets their caps or dash style.
        /// </summary>
        public static readonly Pen FramePen;

        public static readonly Size BorderSize = new Size(10, 10);

        public static readonly Pen DashPen;

        //declare drawing factors for other shapes

        public static SolidBrush BoxBrush = new SolidBrush(Color.Yellow);

        public static readonly SolidBrush TriangleBrush = new SolidBrush(Color.Blue);

        public static readonly SolidBrush SelectItemBrush = new SolidBrush(Color.Pink);
        public static readonly SolidBrush RefSelectItemBrush = new SolidBrush(Color.HotPink);

        /// <summary>
        /// For Circle , Lines and so on
        /// </summary>
        public static readonly SolidBrush SelectItemTransBrush = new SolidBrush(Color.FromArgb(100, Color.Pink));

        public static readonly SolidBrush MovingBrush = new SolidBrush(Color.SkyBlue);

        /// <summary>
        /// Starting font only; Circ's sizing methods dispose it and assign a new one each time they
        /// run.
        /// </summary>
        public static Font WordFont = new Font(FontFamily.GenericSansSerif, 40.0f);

        public static readonly SolidBrush BlackBrush = new SolidBrush(Color.Black);

        public static Pen GroupGrayPen;

        public static readonly SolidBrush ItemWithoutOperationBrush = new SolidBrush(Color.LightSeaGreen);

        public static readonly SolidBrush OverlapBrush = new SolidBrush(Color.Red);

        public static readonly SolidBrush UnReachableBrush = new SolidBrush(Color.Red);

        /// <summary>
        /// Alpha 50 of 255 makes this a faint fill; it is created in the static constructor.
        /// </summary>
        public static readonly SolidBrush ScopeSelectBrush;

        static DrawingFactor()
        {
            FramePen = new Pen(Color.Black);
            // The arrow anchor goes on the line's end point, so a frame line drawn with this pen
            // points from its first point to its second.
            FramePen.EndCap = LineCap.ArrowAnchor;
            GroupGrayPen = new Pen(Color.LightGray);
            GroupGrayPen.StartCap = LineCap.Round;
            GroupGrayPen.EndCap = LineCap.Round;
            DashPen = new Pen(Color.Black);
            DashPen.DashStyle = DashStyle.Dot;
            ScopeSelectBrush = new SolidBrush(Color.FromArgb(50, Color.ForestGreen));
        }
    }
}
