namespace PickMasterPP.DataLayer
{
    using System.Drawing;
    using ABB.Robotics.Math;

    /// <summary>
    /// One layout: its item areas on a pattern base, in metres.
    /// </summary>
    public class ContainerLayout
    {
        public ItemAreaCollection ItemAreas { get; set; } = new ItemAreaCollection();

        /// <summary>The base the items stand on (x by y).</summary>
        public Vector3 PatternBase { get; set; }

        public Vector3 Size { get; set; }

        public Vector2 ContainerMargin { get; set; }

        /// <summary>The centre of the pattern base.</summary>
        public PointF ContainerCenterPoint()
        {
            return new PointF((float)(PatternBase.x / 2), (float)(PatternBase.y / 2));
        }
    }
}
