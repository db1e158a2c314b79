namespace PickMasterPP.LayoutCalculator
{
    using System.Collections.Generic;
	using System.Drawing;
    using ABB.Robotics.Math;
	using PickMasterPP.Common;
	using PickMasterPP.DataLayer;

	/// <summary>
	/// Produces one centred grid of identical items per grid size, in both orientations, keyed by
	/// orientation and count. Shared state lives in fields, so one instance must not run two
	/// calculations at once.
	/// </summary>
	public class CalculateUniBlock : CalculatorAlgorithm
	{
        /// <summary>
        /// Calculate the layout with 1 block layout only, both HZ, CH
        /// </summary>
        /// <param name="Shape">Shape area of the item</param>
        /// <param name="PalletSize">pallet size</param>
        /// <param name="ContainerMargin">container margin</param>
        /// <param name="ItemMargin">item margin</param>
        /// <returns>Dict of x/y indexed container of HZ, CH</returns>
        public override Dictionary<string, ItemAreaCollection> Calculate(ItemArea Shape, Vector2 PalletSize,
            Vector2 ContainerMargin, Vector2 ItemMargin)
        {
            ItemSize.u = Shape.Size.x;
            ItemSize.v = Shape.Size.y;
            // calculate the outlying of the container(the plastic pad or other layers)
            itemMargin.u = ItemMargin.u;
            itemMargin.v = ItemMargin.v;
            // Usable area is the pallet minus the container margin on both sides, e.g. a pallet
            // 1200 wide with margin 50 leaves 1100.
            borderSize = new Vector2(PalletSize.u - 2 * ContainerMargin.u, PalletSize.v - 2 * ContainerMargin.v);

            LayoutDict = new Dictionary<string, ItemAreaCollection>();
            // in first round X Y swap did not considered, since X Y swap will be considered in Z rotate and H/W rotate

            int maxFitX = (int)((borderSize.u + itemMargin.u) / (Shape.Size.x + itemMargin.u) + ToleraseForBlock);
            // n items with n - 1 margins fit when n <= (border + margin) / (size + margin); the
            // tolerance lets an exact fit survive floating-point error.
            int maxFitY = (int)((borderSize.v + itemMargin.v) / (Shape.Size.y + itemMargin.v) + ToleraseForBlock);

            // In the vertical pass the item is rotated, so its y size and v margin run along the
            // pallet's u axis.
            int turnedFitX = (int)((borderSize.u + itemMargin.v) / (Shape.Size.y + itemMargin.v) + ToleraseForBlock);
            int turnedFitY = (int)((borderSize.v + itemMargin.u) / (Shape.Size.x + itemMargin.u) + ToleraseForBlock);

            // if item larger than boarder, then automatically fits one item in center, continue next rotation
            if ((maxFitX == 0 || maxFitY == 0) && (turnedFitX == 0 || turnedFitY == 0))
            {
                // An item larger than the border in both orientations still gets one centred item
                // per orientation, so the caller never receives an empty dictionary here. One that
                // fits only turned gets the turned grids from the loops below.
                uniBlock.alignment = BoxAlignment.X;
                uniBlock.nrOfBlocksInX = 1;
                uniBlock.nrOfBlocksInY = 1;
                Layout = new ItemAreaCollection();
                // LPG items are placed from the pallet centre instead of being offset by half
                // their size, in both orientations.
                if (Shape.Item.ItemType == eItemType.LPG)
                AddBlockPosition(Layout, uniBlock, PalletSize.u / 2, PalletSize.v / 2);
                else
                AddBlockPosition(Layout, uniBlock, (PalletSize.u - ItemSize.u) / 2, (PalletSize.v - ItemSize.v) / 2);
                // Keys must be unique; the early return keeps these two keys from being added
                // again by the loops below.
                LayoutDict.Add("AlignedX1Y1", Layout);

                uniBlock.alignment = BoxAlignment.Y;
                Layout = new ItemAreaCollection();
                if (Shape.Item.ItemType == eItemType.LPG)
                AddBlockPosition(Layout, uniBlock, PalletSize.u / 2, PalletSize.v / 2);
                else
                AddBlockPosition(Layout, uniBlock, (PalletSize.u - ItemSize.v) / 2, (PalletSize.v - ItemSize.u) / 2);
                LayoutDict.Add("VerticalX1Y1", Layout);
                return LayoutDict;
            }
          

            // generate possible layout combination          
            for (int i = 1; i <= maxFitX; i++)
            {
                // Every grid from 1x1 up to the maximum is kept, not only the largest, so callers
                // can choose a smaller layout.
                for (int j = 1; j <= maxFitY; j++)
                {
                    uniBlock.alignment = BoxAlignment.X;
                    uniBlock.nrOfBlocksInX = i;
                    uniBlock.nrOfBlocksInY = j;
                    Layout = new ItemAreaCollection();
                    // calculate the offset x, Y
                    offX = (PalletSize.u - uniBlock.nrOfBlocksInX * Shape.Size.x - (uniBlock.nrOfBlocksInX - 1) * itemMargin.u) / 2.0;
                    // The offset centres the grid: the pallet minus the items minus the gaps
                    // between them, halved. For example, pallet 1200, three items of 300 and
                    // margin 10 give (1200 - 900 - 20) / 2 = 140.
                    offY = (PalletSize.v - uniBlock.nrOfBlocksInY * Shape.Size.y - (uniBlock.nrOfBlocksInY - 1) * itemMargin.v) / 2.0;
                    // LPG container item correction
                    if (Shape.Item.ItemType == eItemType.LPG)
                    AddBlockPosition(Layout, uniBlock, offX + Shape.Item.Size.x, offY + Shape.Item.Size.x);
                    else
                    AddBlockPosition(Layout, uniBlock, offX, offY);
                    LayoutDict.Add("AlignedX" + i.ToString() + "Y" + j.ToString(), Layout);
                }
            }

            #region Vertical layout, along the Y, layout with X X Y, Y, X
            // generate possible layout combination           
            maxFitX = turnedFitX;
            maxFitY = turnedFitY;
            for (int i = 1; i <= maxFitX; i++)
            {
                for (int j = 1; j <= maxFitY; j++)
                {
                    uniBlock.alignment = BoxAlignment.Y;
                    uniBlock.nrOfBlocksInX = i;
                    uniBlock.nrOfBlocksInY = j;
                    Layout = new ItemAreaCollection();
                    // calculate the offset x, Y
                    offX = (PalletSize.u - uniBlock.nrOfBlocksInX * Shape.Size.y - (uniBlock.nrOfBlocksInX - 1) * itemMargin.v) / 2.0;
                    offY = (PalletSize.v - uniBlock.nrOfBlocksInY * Shape.Size.x - (uniBlock.nrOfBlocksInY - 1) * itemMargin.u) / 2.0;

                    // LPG container item correction
                    if (Shape.Item.ItemType == eItemType.LPG)
                    AddBlockPosition(Layout, uniBlock, offX + Shape.Item.Size.x, offY + Shape.Item.Size.x);
                    else
                    AddBlockPosition(Layout, uniBlock, offX, offY);
                    // A "Vertical" key can share its counts with an "Aligned" key; the prefix
                    // keeps them apart.
                    LayoutDict.Add("VerticalX" + i.ToString() + "Y" + j.ToString(), Layout);
                }
            }
            #endregion

            return LayoutDict;

        }

        /// <summary>
        /// Fits at most one grid per orientation inside the inner bound, centred on the layout, and
        /// returns them with the highest item count first. Margin is not used.
        /// </summary>
        public override List<ItemAreaCollection> CalculateWithInnerBondary(ItemArea shape, Vector2 szLayout,
            Vector2 Margin, Vector2 szInnerBound)
        {
            BlockArea blockArea = new BlockArea();

            ItemAreaCollection itemAreaCollection = new ItemAreaCollection();

            Vector3 sizeShape = shape.Size;
            ItemSize.u = shape.Size.x;
            ItemSize.v = shape.Size.y;
            itemMargin = new Vector2(0, 0);

            List<ItemAreaCollection> listPossibleLayouts = new List<ItemAreaCollection>();

            // check if inner bounds are larger than Layout then no layout has space, return 
            if (!this.IsInnerBoundSmallerThanLayer(szLayout, szInnerBound))
            {
                // Inner bounds equal to the layout on either axis also give an empty result,
                // because the check requires strictly smaller.
                return new List<ItemAreaCollection>();
            }

            //horizontal alignment
            blockArea.alignment = BoxAlignment.X;
            // The tolerance lets an exact fit survive floating-point error, e.g. 599.9999 / 200 +
            // 0.001 still truncates to 3.
            blockArea.nrOfBlocksInX = (int)(szInnerBound.u / sizeShape.x + ToleraseForBlock);
            blockArea.nrOfBlocksInY = (int)(szInnerBound.v / sizeShape.y + ToleraseForBlock);

            if (blockArea.nrOfBlocksInX > 0 && blockArea.nrOfBlocksInY > 0)
            {
                itemAreaCollection = new ItemAreaCollection();
                // Item margins are ignored here; items are packed edge to edge and centred on the
                // whole layout.
                offX = (szLayout.u - (blockArea.nrOfBlocksInX * sizeShape.x)) / 2;
                offY = (szLayout.v - (blockArea.nrOfBlocksInY * sizeShape.y)) / 2;
                this.AddBlockPosition(itemAreaCollection, blockArea, offX, offY);
                listPossibleLayouts.Add(itemAreaCollection);
            }
            //vertical alignment
            blockArea.alignment = BoxAlignment.Y;
            blockArea.nrOfBlocksInX = (int)(szInnerBound.u / sizeShape.y + ToleraseForBlock);
            blockArea.nrOfBlocksInY = (int)(szInnerBound.v / sizeShape.x + ToleraseForBlock);

            if (blockArea.nrOfBlocksInX > 0 && blockArea.nrOfBlocksInY > 0)
            {
                itemAreaCollection = new ItemAreaCollection();
                offX = (szLayout.u - (blockArea.nrOfBlocksInX * sizeShape.y)) / 2;
                offY = (szLayout.v - (blockArea.nrOfBlocksInY * sizeShape.x)) / 2;
                this.AddBlockPosition(itemAreaCollection, blockArea, offX, offY);
                listPossibleLayouts.Add(itemAreaCollection);
            }

            this.SortLayouts(listPossibleLayouts);
            return listPossibleLayouts;
        }
	}
}
