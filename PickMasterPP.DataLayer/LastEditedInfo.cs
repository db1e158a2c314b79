namespace PickMasterPP.DataLayer
{
    /// <summary>Settings kept from the last editing session.</summary>
    public class LastEditedInfo
    {
        public bool ShowItemsNamesInLayouts { get; set; }
    }
}
