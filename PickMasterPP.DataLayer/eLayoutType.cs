namespace PickMasterPP.DataLayer
{
    /// <summary>
    /// The kinds of layout the drawing control shows. Normal is first so that it is the default;
    /// for Stick the control also draws the TCP offset cross.
    /// </summary>
    public enum eLayoutType
    {
        Normal,
        Stick
    }
}
