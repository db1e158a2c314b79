namespace PickMasterPP.DataLayer
{
    using System.Collections.Generic;

    /// <summary>The item areas of one layout.</summary>
    public class ItemAreaCollection : List<ItemArea>
    {
        /// <summary>Sets each area's index to its position in the collection.</summary>
        public void UpdateItemAreaIndex()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Index = i;
            }
        }
    }
}
