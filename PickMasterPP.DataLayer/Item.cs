namespace PickMasterPP.DataLayer
{
    using ABB.Robotics.Math;

    /// <summary>
    /// An item that is placed in layouts. Sizes are in metres; for cylinders and LPG items
    /// Size.x is the radius.
    /// </summary>
    public class Item
    {
        public Item(eItemType itemType)
        {
            ItemType = itemType;
        }

        public eItemType ItemType { get; set; }

        public Vector3 Size { get; set; }
    }
}
