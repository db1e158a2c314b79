namespace PickMasterPP.Common
{
    /// <summary>
    /// How a box lies in a layout: X keeps its footprint as it is, Y turns it 90 degrees.
    /// </summary>
    public enum BoxAlignment
    {
        X,
        Y
    }
}
