namespace PickMasterPP.DataLayer
{
    /// <summary>
    /// The base of the objects a layout places: items and container patterns.
    /// </summary>
    public class BaseObject
    {
        public string Name { get; set; } = "";
    }
}
