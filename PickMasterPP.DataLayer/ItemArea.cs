namespace PickMasterPP.DataLayer
{
    using ABB.Robotics.Math;
    using PickMasterPP.Common;

    /// <summary>
    /// The place of one item in a layout, in metres: the corners P0..P3 (P0 at the origin, P1
    /// along +y, P2 opposite P0, P3 along +x) and the pick order.
    /// </summary>
    public class ItemArea
    {
        /// <summary>The item may be null; whoever shows the layout gives the area its item.</summary>
        public ItemArea(Item item, int order)
        {
            Item = item;
            Order = order;
            if (item != null)
            {
                Size = item.Size;
            }
        }

        public Item Item { get; set; }

        public Vector3 Size { get; set; }

        /// <summary>The pick order.</summary>
        public int Order { get; set; }

        /// <summary>The position of the area in its collection.</summary>
        public int Index { get; set; }

        public Vector3 P0 { get; set; }
        public Vector3 P1 { get; set; }
        public Vector3 P2 { get; set; }
        public Vector3 P3 { get; set; }

        /// <summary>
        /// Sets the corners of the footprint of the given size at the origin; with
        /// BoxAlignment.Y the footprint is turned 90 degrees, so its x extent is size.y.
        /// </summary>
        public void CalculateFourPoint(Vector2 origin, Vector3 size, BoxAlignment alignment)
        {
            double dx = alignment == BoxAlignment.Y ? size.y : size.x;
            double dy = alignment == BoxAlignment.Y ? size.x : size.y;
            P0 = new Vector3(origin.u, origin.v, 0);
            P1 = new Vector3(origin.u, origin.v + dy, 0);
            P2 = new Vector3(origin.u + dx, origin.v + dy, 0);
            P3 = new Vector3(origin.u + dx, origin.v, 0);
        }
    }
}
