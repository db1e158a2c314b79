namespace PickMasterPP.DataLayer
{
    /// <summary>
    /// Which sides of an item carry a facing mark. A struct, so an unset field reads all false.
    /// </summary>
    public struct Facing
    {
        public bool Front { get; set; }
        public bool Back { get; set; }
        public bool Left { get; set; }
        public bool Right { get; set; }
    }
}
