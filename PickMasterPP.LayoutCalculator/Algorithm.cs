namespace PickMasterPP.LayoutCalculator
{
    using PickMasterPP.Common;

    /// <summary>
    /// Selects a layout algorithm; only UniBlock is implemented by the calculator shown.
    /// </summary>
    public enum Algorithm
    {
        UniBlock,
        TwoBlock,
        ThreeBlock
    }

    //
    // Structure to holds informating about setup
    //
    public struct BlockSetup
    {
        public BlockArea topLeftBlock;
        public BlockArea topRightBlock;
        public BlockArea bottomLeftBlock;
        public BlockArea bottomRightBlock;
    }
    //
    // Structure to holds block configurations
    //
    public struct BlockArea
    {
        public BoxAlignment alignment;					// Alignment of layout, horizontally or vertically
        public int nrOfBlocksInX;						// nr of layout in row
        public int nrOfBlocksInY;						// Number of items in y direction
    }
}
