/*
 * Base class for the pallet layout calculators: a derived calculator sets the shared item size,
 * margin and grid fields, then calls AddBlockPosition to turn a block of rows and columns into
 * placed item areas. The base Calculate and CalculateWithInnerBondary return empty results, so a
 * derived class has to override them. Other helpers check block overlap, compare block setups,
 * mirror a setup and sort candidate layouts by item count.
 */
namespace PickMasterPP.LayoutCalculator
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using ABB.Robotics.Math;
    using PickMasterPP.Common;
    using PickMasterPP.DataLayer;

    public class CalculatorAlgorithm
    {
        /// <summary>
        /// Shared working state: AddBlockPosition reads ItemSize and itemMargin, so a derived
        /// calculator must set both before calling it.
        /// </summary>
        protected ABB.Robotics.Math.Vector2 ItemSize;
        protected ABB.Robotics.Math.Vector2 itemMargin;
        protected BlockArea uniBlock;
        protected ItemAreaCollection Layout;
        protected double offX;
        protected double offY;
        protected ABB.Robotics.Math.Vector2 borderSize;

        //Tolorase for calculation inner bound for multiple layout is calculated
        public const double ToleraseForBlock = 0.001;
        protected Dictionary<string, ItemAreaCollection> LayoutDict;

        #region public init
        /// <summary>
        /// Main algorithm for calculating layout location, if not implemented in derived class, empty dictionary return
        /// </summary>
        /// <param name="Shape">shape area of the item</param>
        /// <param name="ContainerSize">container size, size of the pallet</param>
        /// <param name="ContainerMargin">container margin</param>
        /// <param name="ItemMargin">item margin</param>
        /// <returns></returns>
        public virtual Dictionary<string, ItemAreaCollection> Calculate(ItemArea Shape, Vector2 ContainerSize, Vector2 ContainerMargin,
            Vector2 ItemMargin)
        {
            return new Dictionary<string, ItemAreaCollection>();
        }

        //Calculate fits possibility base on given inner boundaries
        public virtual List<ItemAreaCollection> CalculateWithInnerBondary(ItemArea shape, Vector2 szLayout,
            Vector2 Margin, Vector2 szInnerBound)
        {
            return new List<ItemAreaCollection>();
        }
        #endregion

        #region protected method
        // add block position with start x/y
        protected void AddBlockPosition(ItemAreaCollection Layout, BlockArea blockArea, double xStart, double yStart)
        {
            double x = ItemSize.u + itemMargin.u;
            double y = ItemSize.v + itemMargin.v;

            // Fills the grid column by column, with the step per item being the item size plus the
            // margin. With a Y alignment the two steps swap axes so that the turned item takes
            // width+margin along Y and depth+margin along X.
            for (int i = 0; i < blockArea.nrOfBlocksInX; i++)
            {
                for (int j = 0; j < blockArea.nrOfBlocksInY; j++)
                {
                    // Index numbering is 1-based and column-major: in a 3 by 2 block, the item at
                    // i=1, j=0 gets 1*2+0+1 = 3.
                    ItemArea itemArea = new ItemArea(null, i * blockArea.nrOfBlocksInY + j + 1);


                    if (blockArea.alignment == BoxAlignment.X)
                    {
                        Vector2 origin = new Vector2(i * x + xStart, j * y + yStart);
                        itemArea.CalculateFourPoint(origin, new Vector3(ItemSize.u, ItemSize.v, 0f), BoxAlignment.X);
                    }
                    else if (blockArea.alignment == BoxAlignment.Y)
                    {
                        Vector2 origin = new Vector2(i * y + xStart, j * x + yStart);
                        // The unturned size is passed in both branches, together with the
                        // alignment.
                        itemArea.CalculateFourPoint(origin, new Vector3(ItemSize.u, ItemSize.v, 0f), BoxAlignment.Y);
                    }

                    Layout.Add(itemArea);
                }
            }
            // Runs once after every item of the block has been added.
            Layout.UpdateItemAreaIndex();
        }

        /// <summary>
        /// Tests the point against the axis-aligned bounding box of the four corners, not against
        /// the corners' exact outline. The left, right and bottom edges count as outside, but the
        /// top edge counts as inside.
        /// </summary>
        private bool PointInRect(Vector2 p, Vector2 ptl, Vector2 ptr, Vector2 pbr, Vector2 pbl)
        {
            // Bounding box of the four corners
            double leftMost = ptl.u, rightMost = ptl.u, topMost = ptl.v, bottomMost = ptl.v;

            GetOutingValue(ptl, ref leftMost, ref rightMost, ref topMost, ref bottomMost);
            GetOutingValue(ptr, ref leftMost, ref rightMost, ref topMost, ref bottomMost);
            GetOutingValue(pbr, ref leftMost, ref rightMost, ref topMost, ref bottomMost);
            GetOutingValue(pbl, ref leftMost, ref rightMost, ref topMost, ref bottomMost);


            if (p.u <= leftMost || p.u >= rightMost)
            {
                return false;
            }
            if (p.v <= bottomMost || p.v > topMost)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Widens the running bounds to include p, with top as the largest v and bottom as the
        /// smallest v.
        /// </summary>
        private void GetOutingValue(Vector2 p, ref double left, ref double right, ref double top, ref double bottom)
        {
            if (p.u < left)
                left = p.u;
            if (p.u > right)
                right = p.u;
            if (p.v > top)
                top = p.v;
            if (p.v < bottom)
                bottom = p.v;
        }
        //
        // check if two blocks are overlapping
        //
        protected bool BlocksOverlapping(BlockArea block1, float block1Xpos, float block1Ypos, BlockArea block2,
                                      float block2Xpos, float block2Ypos)
        {
            // Each block's footprint is its item count times the item size, in the block's own
            // alignment; margins between items are not included.
            double X1 = 0, Y1 = 0, X2 = 0, Y2 = 0;

            // calculate size alignment
            if (block1.alignment == BoxAlignment.X)
            {
                X1 = this.ItemSize.u;
                Y1 = this.ItemSize.v;
            }
            else
            {
                X1 = this.ItemSize.v;
                Y1 = this.ItemSize.u;
            }

            if (block2.alignment == BoxAlignment.X)
            {
                X2 = this.ItemSize.u;
                Y2 = this.ItemSize.v;
            }
            else
            {
                X2 = this.ItemSize.v;
                Y2 = this.ItemSize.u;
            }

            // check if blocks are overlapping..
            RectangleF rect1 = new RectangleF(block1Xpos, block1Ypos, (float)(block1.nrOfBlocksInX * X1), (float)(block1.nrOfBlocksInY * Y1));
            RectangleF rect2 = new RectangleF(block2Xpos, block2Ypos, (float)(block2.nrOfBlocksInX * X2), (float)(block2.nrOfBlocksInY * Y2));
            // RectangleF.IntersectsWith uses strict comparisons, so two blocks that only share an
            // edge are not reported as overlapping.
            return rect1.IntersectsWith(rect2);
        }         
        //
        // check if setup block is used in other block
        //
        protected bool BlockSetupUsedIn(BlockSetup blockSetup, List<BlockSetup> listBloxkSetup)
        {
            // Compares only the item counts of all four corners, not their alignments. Setups that
            // differ only in alignment therefore count as already used.
            for (int i = 0; i < listBloxkSetup.Count; i++)
            {
                BlockSetup rhs = listBloxkSetup[i];

                if (blockSetup.bottomLeftBlock.nrOfBlocksInX == rhs.bottomLeftBlock.nrOfBlocksInX
                    && blockSetup.bottomLeftBlock.nrOfBlocksInY == rhs.bottomLeftBlock.nrOfBlocksInY
                    && blockSetup.bottomRightBlock.nrOfBlocksInX == rhs.bottomRightBlock.nrOfBlocksInX
                    && blockSetup.bottomRightBlock.nrOfBlocksInY == rhs.bottomRightBlock.nrOfBlocksInY
                    && blockSetup.topLeftBlock.nrOfBlocksInX == rhs.topLeftBlock.nrOfBlocksInX
                    && blockSetup.topLeftBlock.nrOfBlocksInY == rhs.topLeftBlock.nrOfBlocksInY
                    && blockSetup.topRightBlock.nrOfBlocksInX == rhs.topRightBlock.nrOfBlocksInX
                    && blockSetup.topRightBlock.nrOfBlocksInY == rhs.topRightBlock.nrOfBlocksInY)
                {
                    return true;
                }
            }

            return false;
        }
        //
        // Mirror setup diagnaly
        // 
        private BlockSetup MirrorSetupDiagnal(BlockSetup blocks)
        {
            BlockSetup mirrored;

            // Swaps opposite corners, so mirroring twice gives back the original setup.
            mirrored.bottomLeftBlock = blocks.topRightBlock;
            mirrored.topRightBlock = blocks.bottomLeftBlock;
            mirrored.bottomRightBlock = blocks.topLeftBlock;
            mirrored.topLeftBlock = blocks.bottomRightBlock;

            return mirrored;
        }

        //
        // Is received inner bounds smaller than the received layout
        //
        protected bool IsInnerBoundSmallerThanLayer(Vector2 szLayout, Vector2 szInnerBound)
        {
            // Both axes must be strictly larger; an inner bound equal to the layout in either axis
            // gives false.
            if (szLayout.u > szInnerBound.u && szLayout.v > szInnerBound.v)
            {
                return true;
            }
            return false;
        }
        //
        // Sorting layouts based on itemCount
        //
        protected bool SortLayouts(List<ItemAreaCollection> pLayoutList)
        {
            ItemAreaCollection pItemAreaCollection = new ItemAreaCollection();

            if (pLayoutList.Count <= 1)
            {
                return true;
            }

            // Swap-based sort, in place, by descending item count. It is not stable. For counts
            // [4,9,6]: swapping 9 with 4 gives [9,4,6], then swapping 6 with 4 gives [9,6,4]. The
            // method returns true in every case.
            for (int i = 0; i < (pLayoutList.Count - 1); i++)
            {
                for (int j = (i + 1); j < pLayoutList.Count; j++)
                {
                    if (pLayoutList[j].Count > pLayoutList[i].Count)
                    {
                        pItemAreaCollection = pLayoutList[j];
                        pLayoutList[j] = pLayoutList[i];
                        pLayoutList[i] = pItemAreaCollection;
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
