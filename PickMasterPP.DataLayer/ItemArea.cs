namespace PickMasterPP.DataLayer
{
    using System;
    using ABB.Robotics.Math;
    using PickMasterPP.Common;

    /// <summary>
    /// The place of one item in a layout, in metres: the corners P0..P3 (P0 at the origin, P1
    /// along +y, P2 opposite P0, P3 along +x) and the pick order. Rot is in radians,
    /// counter-clockwise; a circle keeps its centre in P0.
    /// </summary>
    public class ItemArea
    {
        /// <summary>The item may be null; whoever shows the layout gives the area its item.</summary>
        public ItemArea(Item item, int order)
        {
            Item = item;
            Order = order;
            Accepted = true;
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

        public bool Accepted { get; set; }

        public double Rot { get; set; }

        public bool IsContainerPatternArea { get; set; }

        /// <summary>The ID of the container pattern placed here.</summary>
        public string ContainerPatternId { get; set; }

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

        /// <summary>
        /// Recomputes P1..P3 from P0 and Rot as an exact rectangle: P0-P3 runs at Rot from +x and
        /// P0-P1 a quarter turn further. The edges keep the lengths the corners give them, so a
        /// footprint turned by BoxAlignment.Y, or a nest drawn with its core size, stays as it lies.
        /// </summary>
        public void UpdatePointsByP0()
        {
            double dx = (P3 - P0).Length();
            double dy = (P1 - P0).Length();
            Vector3 alongX = new Vector3(Math.Cos(Rot), Math.Sin(Rot), 0);
            Vector3 alongY = new Vector3(-Math.Sin(Rot), Math.Cos(Rot), 0);
            P1 = P0 + alongY * dy;
            P3 = P0 + alongX * dx;
            P2 = P1 + alongX * dx;
        }
    }
}
