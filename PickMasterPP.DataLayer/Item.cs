namespace PickMasterPP.DataLayer
{
    using System;
    using System.Drawing;
    using ABB.Robotics.Math;

    /// <summary>
    /// An item that is placed in layouts. Sizes are in metres; for cylinders and LPG items
    /// Size.x is the radius.
    /// </summary>
    public class Item : BaseObject
    {
        public Item(eItemType itemType)
        {
            ItemType = itemType;
        }

        public eItemType ItemType { get; set; }

        public Vector3 Size { get; set; }

        /// <summary>The footprint of the item itself; a nest is drawn with it.</summary>
        public Vector3 CoreSize { get; set; }

        public Vector3 ItemMargin { get; set; }

        public Facing FacingData { get; set; }

        public Color ItemColor { get; set; } = Color.Yellow;

        /// <summary>The footprint area in square metres: a circle for cylinders and LPG items.</summary>
        public double HorisontalArea
        {
            get
            {
                if (ItemType == eItemType.Cylinder || ItemType == eItemType.LPG)
                {
                    return Math.PI * Size.x * Size.x;
                }
                return Size.x * Size.y;
            }
        }
    }
}
