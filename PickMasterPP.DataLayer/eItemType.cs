namespace PickMasterPP.DataLayer
{
    /// <summary>The kinds of item a layout holds.</summary>
    public enum eItemType
    {
        Box,
        Nest,
        Container,
        Cylinder,
        LPG
    }
}
