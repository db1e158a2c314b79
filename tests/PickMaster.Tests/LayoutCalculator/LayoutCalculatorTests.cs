/*
 * Checks the grids that LayoutCalculateFactory.GetAllLayout and CalculateUniBlock build for one
 * item shape on a pallet, by counting items, reading corner points and testing that each grid's
 * bounding box is centred on the pallet. GetAllLayout returns layouts keyed by orientation and by
 * column and row counts, while CalculateWithInnerBondary returns a list of grids. Shape builds the
 * item, AssertPoint and AssertCentred compare coordinates to nine decimal places, and Largest
 * reduces one call to the biggest item count among its layouts.
 */
namespace PickMaster.Tests.LayoutCalculator
{
    using System.Linq;
    using ABB.Robotics.Math;
    using PickMasterPP.DataLayer;
    using PickMasterPP.LayoutCalculator;
    using Xunit;

    public class LayoutCalculatorTests
    {
        /// <summary>
        /// Passed as the precision argument of xUnit's Assert.Equal for doubles, so values are
        /// compared after rounding to nine decimal places, which absorbs floating-point error in
        /// the sums.
        /// </summary>
        const int Digits = 9;

        /// <summary>
        /// Wraps a new Item of the given type, with height fixed at 0.2, in an ItemArea; tests
        /// change the area's own Size afterwards where it must differ from the item's.
        /// </summary>
        static ItemArea Shape(eItemType type, double x, double y)
        {
            return new ItemArea(new Item(type) { Size = new Vector3(x, y, 0.2) }, 0);
        }

        static void AssertPoint(double x, double y, Vector3 p)
        {
            Assert.Equal(x, p.x, Digits);
            Assert.Equal(y, p.y, Digits);
        }

        /// <summary>
        /// Takes P0 and P2 of each area as opposite corners, builds the bounding box of the whole
        /// layout from them, and requires its midpoint to equal the given centre.
        /// </summary>
        static void AssertCentred(ItemAreaCollection layout, double cx, double cy)
        {
            double minX = layout.Min(a => System.Math.Min(a.P0.x, a.P2.x)), maxX = layout.Max(a => System.Math.Max(a.P0.x, a.P2.x));
            double minY = layout.Min(a => System.Math.Min(a.P0.y, a.P2.y)), maxY = layout.Max(a => System.Math.Max(a.P0.y, a.P2.y));
            Assert.Equal(cx, (minX + maxX) / 2, Digits);
            Assert.Equal(cy, (minY + maxY) / 2, Digits);
        }

        [Fact]
        public void GetAllLayoutGivesEveryCentredGridInBothOrientations()
        {
            var layouts = new LayoutCalculateFactory().GetAllLayout(Shape(eItemType.Box, 0.25, 0.5),
                new Vector2(1.0, 0.75), new Vector2(0, 0), new Vector2(0, 0));

            // 4 x 1 aligned grids fit, and 2 x 3 turned ones.
            var expected = Enumerable.Range(1, 4).Select(i => "AlignedX" + i + "Y1")
                .Concat(from i in Enumerable.Range(1, 2) from j in Enumerable.Range(1, 3) select "VerticalX" + i + "Y" + j);
            // Every smaller count is a key as well, from X1Y1 up to the largest grid, so the keys
            // are compared as sorted sequences.
            Assert.Equal(expected.OrderBy(k => k), layouts.Keys.OrderBy(k => k));
            foreach (var pair in layouts)
            {
                AssertCentred(pair.Value, 0.5, 0.375);
                // Order counts from 1 and Index from 0, both following the list position.
                Assert.Equal(Enumerable.Range(1, pair.Value.Count), pair.Value.Select(a => a.Order));
                Assert.Equal(Enumerable.Range(0, pair.Value.Count), pair.Value.Select(a => a.Index));
            }

            var aligned = layouts["AlignedX4Y1"];
            Assert.Equal(4, aligned.Count);
            // The four boxes span the full width, and (0.75 - 0.5) / 2 = 0.125 is the margin that
            // centres the row vertically; the second box runs from x 0.25 to 0.5, with P0 to P3
            // going up the left edge, across the top and down the right.
            AssertPoint(0.25, 0.125, aligned[1].P0);
            AssertPoint(0.25, 0.625, aligned[1].P1);
            AssertPoint(0.5, 0.625, aligned[1].P2);
            AssertPoint(0.5, 0.125, aligned[1].P3);

            // Turned: each footprint is 0.5 wide and 0.25 high, numbered column by column.
            var vertical = layouts["VerticalX2Y3"];
            Assert.Equal(6, vertical.Count);
            // Indexes 0 to 2 fill the left column from the bottom, so index 4 is the middle of the
            // right column: x from 0.5 to 1.0, y from 0.25 to 0.5.
            AssertPoint(0.5, 0.25, vertical[4].P0);
            AssertPoint(0.5, 0.5, vertical[4].P1);
            AssertPoint(1.0, 0.5, vertical[4].P2);
            AssertPoint(1.0, 0.25, vertical[4].P3);
        }

        [Fact]
        public void GetAllLayoutCentresOneItemLargerThanThePallet()
        {
            var layouts = new LayoutCalculateFactory().GetAllLayout(Shape(eItemType.Box, 1.5, 0.5),
                new Vector2(1.0, 0.75), new Vector2(0, 0), new Vector2(0, 0));

            Assert.Equal(new[] { "AlignedX1Y1", "VerticalX1Y1" }, layouts.Keys.OrderBy(k => k));
            // Neither orientation fits, yet one item is given, centred on the pallet and
            // overhanging it: 0.5 - 1.5 / 2 = -0.25 and 0.375 - 0.5 / 2 = 0.125 unturned, 0.5 -
            // 0.25 and 0.375 - 0.75 = -0.375 turned.
            AssertPoint(-0.25, 0.125, layouts["AlignedX1Y1"][0].P0);
            AssertPoint(0.25, -0.375, layouts["VerticalX1Y1"][0].P0);
            foreach (var layout in layouts.Values)
            {
                Assert.Single(layout);
                AssertCentred(layout, 0.5, 0.375);
            }

            // Too long for the pallet unless turned: only the turned grids.
            layouts = new LayoutCalculateFactory().GetAllLayout(Shape(eItemType.Box, 0.25, 1.0),
                new Vector2(1.0, 0.75), new Vector2(0, 0), new Vector2(0, 0));
            // Turned, the 1.0 x 0.25 footprint fills the width once and stacks 0.75 / 0.25 = 3
            // rows, and no overhanging aligned item is added as it is above when nothing fits.
            Assert.Equal(new[] { "VerticalX1Y1", "VerticalX1Y2", "VerticalX1Y3" }, layouts.Keys.OrderBy(k => k));
            Assert.Equal(3, layouts["VerticalX1Y3"].Count);
        }

        [Fact]
        public void GetAllLayoutPutsLpgItemsAtTheirCentres()
        {
            // An LPG item's Size.x is its radius; the area's footprint is its diameter.
            var shape = Shape(eItemType.LPG, 0.125, 0.125);
            shape.Size = new Vector3(0.25, 0.25, 0.2);

            var layouts = new LayoutCalculateFactory().GetAllLayout(shape,
                new Vector2(1.0, 0.75), new Vector2(0, 0), new Vector2(0, 0));

            // With a 0.25 footprint, 1.0 / 0.25 = 4 columns and 0.75 / 0.25 = 3 rows fill the
            // pallet exactly.
            var grid = layouts["AlignedX4Y3"];
            Assert.Equal(12, grid.Count);
            // P0 here is the circle's centre, not a corner: half the 0.25 diameter in from each
            // edge for the first item, and the same distance in from the far corner for the last.
            AssertPoint(0.125, 0.125, grid[0].P0);
            AssertPoint(0.875, 0.625, grid[11].P0);

            // A circle turned is the same circle: the turned grid has the same centres.
            var turned = layouts["VerticalX4Y3"];
            for (int k = 0; k < grid.Count; k++)
                AssertPoint(grid[k].P0.x, grid[k].P0.y, turned[k].P0);

            // One LPG item larger than the pallet sits at the pallet centre in both orientations.
            var large = Shape(eItemType.LPG, 0.5, 0.5);
            large.Size = new Vector3(1.0, 1.0, 0.2);
            layouts = new LayoutCalculateFactory().GetAllLayout(large, new Vector2(0.8, 0.6), new Vector2(0, 0), new Vector2(0, 0));
            // The point (0.4, 0.3) is half of the 0.8 x 0.6 pallet.
            AssertPoint(0.4, 0.3, layouts["AlignedX1Y1"][0].P0);
            AssertPoint(0.4, 0.3, layouts["VerticalX1Y1"][0].P0);
        }

        /// <summary>
        /// Builds all layouts for a square box on a square pallet, with the same item margin on
        /// both axes, and returns the count of the biggest grid.
        /// </summary>
        static int Largest(double size, double pallet, double itemMargin)
        {
            var layouts = new LayoutCalculateFactory().GetAllLayout(Shape(eItemType.Box, size, size),
                new Vector2(pallet, pallet), new Vector2(0, 0), new Vector2(itemMargin, itemMargin));
            return layouts.Values.Max(l => l.Count);
        }

        [Fact]
        public void GetAllLayoutFitsExactlyAsManyItemsAsTheBorderHolds()
        {
            // 1.2 / 0.2 is just under 6 in floating point; six still fit.
            var layouts = new LayoutCalculateFactory().GetAllLayout(Shape(eItemType.Box, 0.2, 0.2),
                new Vector2(1.2, 0.8), new Vector2(0, 0), new Vector2(0, 0));
            // 0.8 / 0.2 gives 4 rows, and no other layout holds more than this 6 x 4 grid.
            Assert.Equal(24, layouts["AlignedX6Y4"].Count);
            Assert.Equal(24, layouts.Values.Max(l => l.Count));

            // Five items and four margins: 5 x 0.15 + 4 x 0.05 = 0.95.
            Assert.Equal(25, Largest(0.15, 0.95, 0.05));
            // A fourth 0.3 item with three margins of 0.01 would be wider than 1.0.
            Assert.Equal(9, Largest(0.3, 1.0, 0.01));
        }

        [Fact]
        public void InnerBoundGivesOneGridPerOrientationLargestFirst()
        {
            var result = new CalculateUniBlock().CalculateWithInnerBondary(Shape(eItemType.Box, 0.25, 0.3),
                new Vector2(1.2, 1.0), new Vector2(0, 0), new Vector2(1.0, 0.5));

            // Six matches three turned 0.3 x 0.25 footprints across and two up, 0.9 x 0.5 within
            // the 1.0 x 0.5 inner bound; four matches one row of unturned 0.25 x 0.3 boxes.
            Assert.Equal(new[] { 6, 4 }, result.Select(l => l.Count));
            // The six-item grid starts at (0.6 - 0.45, 0.5 - 0.25), so it is centred on the
            // pallet, not placed at its origin.
            AssertPoint(0.15, 0.25, result[0][0].P0);
            AssertPoint(0.45, 0.5, result[0][0].P2);
            AssertCentred(result[0], 0.6, 0.5);
            AssertCentred(result[1], 0.6, 0.5);

            // The same on an instance that has calculated with an item margin before.
            var used = new CalculateUniBlock();
            // Had the 0.05 margin from this call carried over, the corners would shift, so the
            // same points and centre are expected.
            used.Calculate(Shape(eItemType.Box, 0.25, 0.3), new Vector2(1.2, 1.0), new Vector2(0, 0), new Vector2(0.05, 0.05));
            var again = used.CalculateWithInnerBondary(Shape(eItemType.Box, 0.25, 0.3),
                new Vector2(1.2, 1.0), new Vector2(0, 0), new Vector2(1.0, 0.5));
            AssertPoint(0.15, 0.25, again[0][0].P0);
            AssertCentred(again[0], 0.6, 0.5);
        }

        [Fact]
        public void InnerBoundNotSmallerThanTheLayoutGivesNoGrid()
        {
            var calculator = new CalculateUniBlock();
            var shape = Shape(eItemType.Box, 0.25, 0.3);

            // An inner bound as wide as the pallet, or taller than it, yields an empty list rather
            // than a grid.
            Assert.Empty(calculator.CalculateWithInnerBondary(shape, new Vector2(1.2, 1.0), new Vector2(0, 0), new Vector2(1.2, 0.5)));
            Assert.Empty(calculator.CalculateWithInnerBondary(shape, new Vector2(1.2, 1.0), new Vector2(0, 0), new Vector2(1.0, 1.5)));
        }
    }
}
