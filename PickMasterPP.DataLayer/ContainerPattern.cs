namespace PickMasterPP.DataLayer
{
    using ABB.Robotics.Math;

    /// <summary>
    /// A pattern placed as one block in a layout. Sizes are in metres; UsedContainer may be null,
    /// and then PatternBase is the footprint.
    /// </summary>
    public class ContainerPattern : BaseObject
    {
        /// <summary>The pattern's id (a GUID string), the key of PPProject.Patterns.</summary>
        public string ID { get; set; }

        public Item UsedContainer { get; set; }

        public Vector3 PatternBase { get; set; }
    }
}
