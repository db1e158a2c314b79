/*
 * Tests the layout editor end to end. Each test builds a LayoutSurface with the four standard
 * areas: small box order 1, tall box 2, can 3, crate pattern 4. It drives the surface with clicks,
 * drags, keys, context-menu entries or direct edit calls. It then compares the applied areas'
 * corners, orders and angles, a rendered bitmap's pixels, or whole Snap strings. Points are given
 * in layout metres and turned into pixels by Px, so each expected corner can be traced by hand
 * from the standard layout. The Snap comparisons before and after Undo and Redo check how many
 * history steps an edit records.
 */
namespace PickMaster.Tests.GraphicDraw
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using ABB.Robotics.Math;
    using PickMasterPP.Common;
    using PickMasterPP.DataLayer;
    using PickMasterPP.GraphicDraw;
    using Xunit;
    using AlignType = PickMasterPP.GraphicDraw.TwoDDrawingControl.AlignType;
    using static LayoutSurface;

    public class TwoDDrawingControlTests
    {
        /// <summary>
        /// Compares only x and y, each rounded to 4 decimals (0.1 mm), so z and small rounding
        /// errors from rotations do not count.
        /// </summary>
        static void At(double x, double y, Vector3 p)
        {
            Assert.Equal(x, p.x, 4);
            Assert.Equal(y, p.y, 4);
        }

        /// <summary>
        /// Applied() runs ApplyPatternLayoutChanges first, so these are the orders as the layout
        /// holds them, in list order; the standard layout gives 1, 2, 3, 4.
        /// </summary>
        static int[] Orders(LayoutSurface c)
        {
            return c.Applied().Select(a => a.Order).ToArray();
        }

        [Fact]
        public void ShowsBoxesCylindersAndContainerPatternsWithOrderNumbers()
        {
            // ShowOrder is switched on here only; the LayoutSurface constructor turns it off.
            var c = new LayoutSurface { ShowOrder = true };
            using (Bitmap b = c.Render())
            {
                Func<double, double, int> colour = (x, y) => b.GetPixel(Px(x, y).X, Px(x, y).Y).ToArgb();
                // Px(0.05, 0.85) is pixel (103, 103), outside every area. Each later point lies
                // inside one shape but away from its middle, where the number goes. For example,
                // (0.28, 0.18) is near the top-right corner of the small box (0.1..0.3 ×
                // 0.1..0.2), and (0.2, 0.47) is 0.03 m below the can's centre, inside its 0.05 m
                // radius.
                Assert.Equal(Color.LightBlue.ToArgb(), colour(0.05, 0.85));
                Assert.Equal(Color.Orange.ToArgb(), colour(0.28, 0.18));
                Assert.Equal(Color.LightGreen.ToArgb(), colour(0.48, 0.33));
                Assert.Equal(Color.Violet.ToArgb(), colour(0.2, 0.47));
                Assert.Equal(Color.Gray.ToArgb(), colour(0.73, 0.73));
                // The order numbers are written in black over the middle of boxes and cans.
                Func<double, double, bool> written = (x, y) => Enumerable.Range(-15, 30)
                    .Any(i => Enumerable.Range(-15, 30).Any(j => b.GetPixel(Px(x, y).X + i, Px(x, y).Y + j).GetBrightness() < 0.3));
                // These are the centres of the small box (0.2, 0.15), the tall box (0.45, 0.2) and
                // the can (0.2, 0.5). The written lambda searches a 30 × 30 px window (offsets
                // −15..14) for a pixel darker than brightness 0.3. The crate pattern's centre
                // (0.65, 0.65) has none, so pattern areas are expected to carry no number.
                Assert.True(written(0.2, 0.15));
                Assert.True(written(0.45, 0.2));
                Assert.True(written(0.2, 0.5));
                Assert.False(written(0.65, 0.65));
            }

            // The next paint frees the fonts that the last one left for the labels and the axes.
            Font word = (Font)typeof(TwoDDrawingControl).Assembly.GetType("PickMasterPP.GraphicDraw.DrawingFactor").GetField("WordFont").GetValue(null);
            Font axes = (Font)typeof(TwoDDrawingControl).GetField("m_frameFont", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
            // Both fonts were read by reflection after the first paint. System.Drawing throws
            // ArgumentException when a disposed font is measured, which is how the test sees this
            // paint free them.
            c.Render().Dispose();
            using (Bitmap b = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(b))
            {
                Assert.Throws<ArgumentException>(() => g.MeasureString("1", word));
                Assert.Throws<ArgumentException>(() => g.MeasureString("1", axes));
            }
        }

        [Fact]
        public void SelectsByClickCtrlClickAndRubberBandAndDragsWithOneUndoStep()
        {
            var c = new LayoutSurface();
            // Pixels (100, 520) to (560, 880) span 0.047..0.507 × 0.073..0.433 m and start on
            // empty space. The band holds the centres of the small and tall boxes, cuts through
            // the tall box (which reaches down to y 0.05) and misses the can (from y 0.45) and the
            // crate, so two are selected.
            c.Drag(new Point(100, 520), new Point(560, 880));
            Assert.Equal(2, c.SelectCount);

            c.ClickAt(0.2, 0.15);
            Assert.Equal(1, c.SelectCount);
            // Ctrl-clicking the small box, already selected, keeps it selected: the count stays at
            // two instead of dropping to one.
            c.ClickAt(0.45, 0.2, ctrl: true);
            c.ClickAt(0.2, 0.15, ctrl: true);
            Assert.Equal(2, c.SelectCount);
            string before = c.Snap();

            // Pressing the last ctrl-clicked shape keeps both, and they move together.
            c.Drag(Px(0.2, 0.15), Px(0.25, 0.12));
            var areas = c.Applied();
            // Pixel (253, 803) to (303, 833) is a move of (+0.05, −0.03) m. Small P0 (0.1, 0.1)
            // goes to (0.15, 0.07) and P2 (0.3, 0.2) to (0.35, 0.17), tall P0 (0.4, 0.05) goes to
            // (0.45, 0.02), and the unselected can stays at (0.2, 0.5).
            At(0.15, 0.07, areas[0].P0);
            At(0.35, 0.17, areas[0].P2);
            At(0.45, 0.02, areas[1].P0);
            At(0.2, 0.5, areas[2].P0);

            // Before was taken after the selection clicks, so one Undo bringing it back shows that
            // the two-shape drag is a single step.
            c.Undo();
            Assert.Equal(before, c.Snap());
        }

        [Fact]
        public void AddsItemsAndPatternsDeletesCopiesAndPastes()
        {
            var c = new LayoutSurface();
            // An added item is expected at the base origin, the small box at (0, 0)..(0.2, 0.1),
            // and an added pattern 0.01 m in, at (0.01, 0.01)..(0.21, 0.21). With nothing selected
            // and SelectedObject set to the tall item, the first context-menu entry appends a tall
            // box.
            c.Add(Small);
            c.Add(CratePattern);
            c.SelectAll(false);
            c.SelectedObject = Tall;
            c.ReadOnly = false;
            c.ContextMenuStrip.Items[0].PerformClick();
            var areas = c.Applied();
            // Orders follow list position, so the three new areas take 5, 6 and 7.
            Assert.Equal(new[] { "small", "tall", "can", "crate", "small", "crate", "tall" }, areas.Select(a => a.Item.Name));
            Assert.Equal(Enumerable.Range(1, 7), areas.Select(a => a.Order));
            At(0, 0, areas[4].P0);
            At(0.2, 0.1, areas[4].P2);
            Assert.True(areas[5].IsContainerPatternArea);
            Assert.Equal(CratePattern.ID, areas[5].ContainerPatternId);
            At(0.01, 0.01, areas[5].P0);
            At(0.21, 0.21, areas[5].P2);

            // Deleting the tall box and the first crate closes up the pick order.
            c.ClickAt(0.45, 0.2);
            c.ClickAt(0.65, 0.65, ctrl: true);
            // Removing order 2 (tall) and order 4 (first crate) from 1..7 leaves 1, 3, 5, 6, 7,
            // which are renumbered 1..5.
            c.Remove();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Orders(c));

            c.ClickAt(0.2, 0.5);
            c.Copy();
            c.Paste();
            areas = c.Applied();
            // The pasted can is appended as the sixth area with the next order, 6.
            Assert.Equal(6, areas.Count);
            Assert.Equal("can", areas[5].Item.Name);
            Assert.Equal(6, areas[5].Order);
        }

        [Fact]
        public void RotatesTheSelectionAndTheLayoutCentresAndMirrorsIt()
        {
            var c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            // The quarter turn is clockwise about the box centre (0.2, 0.15) and is stored as
            // −π/2. P0 (0.1, 0.1) is at (−0.1, −0.05) from the centre and maps by (dx, dy) → (dy,
            // −dx) to (−0.05, 0.1), that is (0.15, 0.25). The outline becomes 0.15..0.25 ×
            // 0.05..0.25.
            c.Rotate(90);
            var small = c.Applied()[0];
            Assert.Equal(-Math.PI / 2, small.Rot, 6);
            At(0.15, 0.25, small.P0);
            At(0.25, 0.25, small.P1);
            At(0.25, 0.05, small.P2);
            At(0.15, 0.05, small.P3);

            // The layout turns a quarter clockwise about the middle of its bounds, (0.425, 0.4).
            c = new LayoutSurface();
            c.LayoutRotate();
            var areas = c.Applied();
            Assert.All(areas, a => Assert.Equal(-Math.PI / 2, a.Rot, 6));
            // The centre (0.425, 0.4) comes from the bounds 0.1..0.75 × 0.05..0.75. Small P0 (0.1,
            // 0.1) is at (−0.325, −0.3) from it and turns to (−0.3, 0.325), that is (0.125,
            // 0.725).
            At(0.125, 0.725, areas[0].P0);
            At(0.125, 0.525, areas[0].P3);
            At(0.225, 0.725, areas[0].P1);

            c = new LayoutSurface();
            c.MoveLayoutToCenterOfContainer();
            // Bounds of 0.65 × 0.7 m centred in the 0.9 m base start at (0.125, 0.1). That is a
            // shift of (+0.025, +0.05), so small P0 moves from (0.1, 0.1) to (0.125, 0.15).
            At(0.125, 0.15, c.Applied()[0].P0);

            c = new LayoutSurface();
            c.MirrorX();
            // The mirrors flip about the middle of the 0.9 m base, 0.45, not about the layout's
            // bounds. Small x 0.1..0.3 becomes 0.6..0.8, then y 0.1..0.2 becomes 0.7..0.8, with P0
            // at the lower-left corner each time.
            At(0.6, 0.1, c.Applied()[0].P0);
            At(0.8, 0.2, c.Applied()[0].P2);
            c.MirrorY();
            At(0.6, 0.7, c.Applied()[0].P0);
            At(0.8, 0.8, c.Applied()[0].P2);
        }

        [Fact]
        public void CylindersTurnAndMirrorWithTheLayout()
        {
            // The can's centre turns a quarter clockwise about (0.425, 0.4) with the boxes.
            var c = new LayoutSurface();
            c.LayoutRotate();
            // The can centre (0.2, 0.5) is at (−0.225, 0.1) from (0.425, 0.4) and turns to (0.1,
            // 0.225), that is (0.525, 0.625). Mirroring about 0.45 then gives x 0.375 and y 0.275,
            // and each mirror flips the sign of the stored angle.
            At(0.525, 0.625, c.Applied()[2].P0);
            c.MirrorX();
            At(0.375, 0.625, c.Applied()[2].P0);
            Assert.Equal(Math.PI / 2, c.Applied()[2].Rot, 6);
            c.MirrorY();
            At(0.375, 0.275, c.Applied()[2].P0);
            Assert.Equal(-Math.PI / 2, c.Applied()[2].Rot, 6);
        }

        [Fact]
        public void MirroringATurnedBoxAndSettingARotationTurnItsOutlineAndItsAngleTogether()
        {
            // After the layout rotate the small box lies at 0.125..0.225 x 0.525..0.725.
            var c = new LayoutSurface();
            c.LayoutRotate();
            c.MirrorX();
            var small = c.Applied()[0];
            // MirrorX takes x 0.125..0.225 to 0.675..0.775 and negates the angle to π/2. The
            // corners are expected in the order of a box turned by π/2: P0 (0.775, 0.525), with P1
            // 0.1 m to its left and P3 0.2 m above.
            Assert.Equal(Math.PI / 2, small.Rot, 6);
            At(0.775, 0.525, small.P0);
            At(0.675, 0.525, small.P1);
            At(0.775, 0.725, small.P3);
            c.MirrorY();
            small = c.Applied()[0];
            Assert.Equal(-Math.PI / 2, small.Rot, 6);
            // MirrorY takes y 0.525..0.725 to 0.175..0.375 and negates the angle back to −π/2,
            // with P1 0.1 m right of P0 and P3 0.2 m below it.
            At(0.675, 0.375, small.P0);
            At(0.775, 0.375, small.P1);
            At(0.675, 0.175, small.P3);

            // Setting the angle turns the box to it about its centre, as a rotation by the difference does.
            var rotated = new LayoutSurface();
            rotated.ClickAt(0.2, 0.15);
            rotated.Rotate(90);
            c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            c.Rotate(30);
            c.SetSelectedItemRotation(90);
            Assert.Equal(rotated.Snap(), c.Snap());
        }

        [Fact]
        public void AddOnASelectedPatternAddsThatPatternAndAnItemOfNoKnownTypeNothing()
        {
            var c = new LayoutSurface();
            c.ClickAt(0.65, 0.65);
            c.ReadOnly = false;
            // With the crate pattern selected, the first context-menu entry appends another area
            // of that pattern with order 5.
            c.ContextMenuStrip.Items[0].PerformClick();
            var areas = c.Applied();
            Assert.Equal(5, areas.Count);
            Assert.Equal("crate", areas[4].Item.Name);
            Assert.Equal(5, areas[4].Order);
            Assert.True(areas[4].IsContainerPatternArea);
            Assert.Equal(CratePattern.ID, areas[4].ContainerPatternId);

            // Crate is the Container item that the pattern uses, not the pattern itself, and
            // adding it leaves the count at five.
            c.Add(Crate);
            Assert.Equal(5, c.ItemCount);
        }

        [Fact]
        public void AlignsToTheLastClickedShapeAndDistributesEdgeToEdge()
        {
            var c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            c.ClickAt(0.45, 0.2, ctrl: true);
            // The tall box, clicked last, is the reference (0.4..0.5 × 0.05..0.35) and stays put.
            // The 0.2 × 0.1 small box moves from wherever the previous align left it. Left puts
            // its left edge at 0.4; Center its centre at 0.45, so P0 x is 0.35; Right its right
            // edge at 0.5, so 0.3. Top puts its top at 0.35, so P0 y is 0.25; Middle its centre at
            // 0.2, so 0.15; Bottom its bottom at 0.05.
            var expected = new[]
            {
                Tuple.Create(AlignType.Left, 0.4, 0.1),
                Tuple.Create(AlignType.Center, 0.35, 0.1),
                Tuple.Create(AlignType.Right, 0.3, 0.1),
                Tuple.Create(AlignType.Top, 0.3, 0.25),
                Tuple.Create(AlignType.Middle, 0.3, 0.15),
                Tuple.Create(AlignType.Bottom, 0.3, 0.05),
            };
            foreach (var e in expected)
            {
                c.Align(e.Item1);
                At(e.Item2, e.Item3, c.Applied()[0].P0);
                At(0.4, 0.05, c.Applied()[1].P0);
            }

            // The tall box, last in list order, stays; the small one packs against it.
            c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            c.ClickAt(0.45, 0.2, ctrl: true);
            c.Distribute(true);
            // Horizontally, the small box's right edge meets the tall box's left edge, so P0 x =
            // 0.4 − 0.2 = 0.2. Vertically, its top meets the tall box's bottom, so P0 y = 0.05 −
            // 0.1 = −0.05, below the base, with x kept.
            At(0.2, 0.1, c.Applied()[0].P0);
            c.Distribute(false);
            At(0.2, -0.05, c.Applied()[0].P0);
            At(0.4, 0.05, c.Applied()[1].P0);
        }

        [Fact]
        public void UndoesAndRedoesEachEditAndTakesTheKeyboardShortcuts()
        {
            Action<LayoutSurface> pickTwo = s => { s.ClickAt(0.2, 0.15); s.ClickAt(0.45, 0.2, ctrl: true); };
            // Each entry runs on a fresh surface and must change the Snap. One Undo must restore
            // the Snap from before it and one Redo the Snap from after it, so each entry counts as
            // a single step, even one built from several calls.
            var edits = new Action<LayoutSurface>[]
            {
                s => s.Add(Small),
                s => s.Add(CratePattern),
                s => { pickTwo(s); s.Remove(); },
                s => { pickTwo(s); s.Rotate(90); },
                s => { pickTwo(s); s.Copy(); s.Paste(); },
                s => s.LayoutRotate(),
                s => s.MoveLayoutToCenterOfContainer(),
                s => { pickTwo(s); s.Align(AlignType.Right); },
                s => { pickTwo(s); s.Distribute(true); },
                s => { s.ClickAt(0.2, 0.15); s.SetSelectedOrder(4); },
                s => { pickTwo(s); s.SetSelectedAccepted(false); },
                s => { pickTwo(s); s.SetSelectedItemRotation(45); },
                s => { pickTwo(s); s.SetSelectedItemPosition(300, 300, 10); },
                s => s.Drag(Px(0.2, 0.15), Px(0.3, 0.15)),
            };
            foreach (var edit in edits)
            {
                var c = new LayoutSurface();
                string before = c.Snap();
                edit(c);
                string after = c.Snap();
                Assert.NotEqual(before, after);
                c.Undo();
                Assert.Equal(before, c.Snap());
                c.Redo();
                Assert.Equal(after, c.Snap());
            }

            var k = new LayoutSurface();
            // Ctrl+A selects all four areas and Ctrl+C with Ctrl+V doubles them to eight. Delete
            // brings the count back to four, and Ctrl+Z and Ctrl+Y undo and redo that delete.
            k.Key(Keys.Control | Keys.A);
            Assert.Equal(4, k.SelectCount);
            k.Key(Keys.Control | Keys.C);
            k.Key(Keys.Control | Keys.V);
            Assert.Equal(8, k.ItemCount);
            k.Key(Keys.Delete);
            Assert.Equal(4, k.ItemCount);
            k.Key(Keys.Control | Keys.Z);
            Assert.Equal(8, k.ItemCount);
            k.Key(Keys.Control | Keys.Y);
            Assert.Equal(4, k.ItemCount);
            k.ClickAt(0.2, 0.15);
            // Each Ctrl+arrow nudges the selection by 0.001 m: Right in x and Up in y, so P0 (0.1,
            // 0.1) ends at (0.101, 0.101).
            k.Key(Keys.Control | Keys.Right);
            k.Key(Keys.Control | Keys.Up);
            At(0.101, 0.101, k.Applied()[0].P0);
        }

        [Fact]
        public void EachEditIsOneUndoStepAndANewEditEndsTheRedoHistory()
        {
            // Neither a right click after a drag nor a rubber band over nothing records a step.
            var c = new LayoutSurface();
            string start = c.Snap();
            c.Drag(Px(0.2, 0.15), Px(0.3, 0.15));
            string dragged = c.Snap();
            // Px(0.7, 0.3) and the band from (0.05, 0.85) to (0.1, 0.8) touch no area, so the
            // single Undo takes back the drag.
            c.RightClick(Px(0.7, 0.3));
            c.Drag(Px(0.05, 0.85), Px(0.1, 0.8));
            c.Undo();
            Assert.Equal(start, c.Snap());

            // A new drag after an undo leaves nothing to redo.
            c.Drag(Px(0.2, 0.15), Px(0.2, 0.3));
            string other = c.Snap();
            // Redo has nothing to bring back, so the Snap stays that of the second drag.
            c.Redo();
            Assert.Equal(other, c.Snap());

            // What undo and redo bring back is a copy: a later selection or edit does not rewrite
            // the history.
            c = new LayoutSurface();
            c.Drag(Px(0.2, 0.15), Px(0.3, 0.15));
            c.Undo();
            c.ClickAt(0.2, 0.5);
            c.Redo();
            c.ClickAt(0.45, 0.2);
            c.Rotate(90);
            c.Undo();
            c.Undo();
            // The second Undo returns to the recorded start, which had nothing selected, although
            // the tall box was clicked last. Redo then gives exactly the Snap of the first case's
            // drag.
            Assert.Equal(0, c.SelectCount);
            c.Redo();
            Assert.Equal(dragged, c.Snap());

            // Paste is one step.
            c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            c.ClickAt(0.45, 0.2, ctrl: true);
            c.Copy();
            c.Paste();
            // The first Undo takes back the whole two-area paste; copying and clicking recorded
            // nothing, so the second Undo finds no earlier step.
            c.Undo();
            c.Undo();
            Assert.Equal(4, c.ItemCount);

            // Reading the selection records nothing, so undo takes back the rotation before it.
            c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            c.Rotate(90);
            c.GetSelectedOrder();
            c.GetSelectedAccepted();
            c.GetSelectedItemRotation();
            c.Undo();
            Assert.Equal(start, c.Snap());

            // Each mirror is a step of its own.
            c = new LayoutSurface();
            c.MoveLayoutToCenterOfContainer();
            string centred = c.Snap();
            c.MirrorX();
            string mirrored = c.Snap();
            c.MirrorY();
            c.Undo();
            Assert.Equal(mirrored, c.Snap());
            c.Undo();
            Assert.Equal(centred, c.Snap());
            c.Redo();
            Assert.Equal(mirrored, c.Snap());
        }

        [Fact]
        public void ShapesBroughtBackByUndoDrawLikeTheOriginals()
        {
            var faced = new Item(eItemType.Box) { Name = "faced", Size = new Vector3(0.2, 0.1, 0.1), ItemColor = Color.Orange, FacingData = new Facing { Front = true } };
            var c = new LayoutSurface(Area(faced, 5, 0.1, 0.7));
            // The faced box lies at 0.1..0.3 × 0.7..0.8, and its front mark is looked for at (0.2,
            // 0.71), 0.01 m above the middle of its lower edge. The shows lambda searches the 7 ×
            // 7 px around a point (offsets −3..3) for an exact colour match.
            Func<Bitmap, Color, double, double, bool> shows = (b, colour, x, y) => Enumerable.Range(-3, 7)
                .Any(i => Enumerable.Range(-3, 7).Any(j => b.GetPixel(Px(x, y).X + i, Px(x, y).Y + j).ToArgb() == colour.ToArgb()));
            using (Bitmap b = c.Render())
            {
                Assert.True(shows(b, Color.Green, 0.2, 0.71));
            }

            c.ClickAt(0.2, 0.75);
            c.Rotate(90);
            c.Undo();
            using (Bitmap b = c.Render())
            {
                // The front facing mark and the can's fill are there again.
                Assert.True(shows(b, Color.Green, 0.2, 0.71));
                // (0.2, 0.47) is 0.03 m below the can's centre, inside its 0.05 m radius.
                Assert.True(shows(b, Color.Violet, 0.2, 0.47));
            }

            // The copy that a drag moves is filled too.
            c.Press(Px(0.2, 0.5));
            c.MoveTo(Px(0.35, 0.5));
            // Press and MoveTo without Release leave the drag in progress. The render then shows
            // the can's moving copy 0.15 m to the right, sampled again 0.03 m below its centre.
            using (Bitmap b = c.Render())
            {
                Assert.True(shows(b, Color.Violet, 0.35, 0.47));
            }
        }

        [Fact]
        public void GetsAndSetsOrderAcceptedRotationAndPositionOfTheSelection()
        {
            var c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            Assert.Equal(1, c.GetSelectedOrder());
            // SetSelectedOrder returns the order the area ends with. Moving the small box from 1
            // to 3 shifts the tall box and the can down to 1 and 2.
            Assert.Equal(3, c.SetSelectedOrder(3));
            Assert.Equal(new[] { 3, 1, 2, 4 }, Orders(c));

            Assert.True(c.GetSelectedAccepted());
            c.SetSelectedAccepted(false);
            Assert.False(c.GetSelectedAccepted());

            // 30.9 is expected to read back as 30, the fraction dropped rather than rounded. The
            // stored angle is then −30° in radians, clockwise being negative as for Rotate.
            c.SetSelectedItemRotation(30.9f);
            Assert.Equal(30, c.GetSelectedItemRotation());

            // Positions are in millimetres on the screen's y-down axis, with the height in z.
            c.SetSelectedItemPosition(400, 500, 20);
            float x = 0, y = 0, z = 0;
            // In the 0.9 m base, y 500 mm from the top is 0.4 m in the layout, and x 400 mm is 0.4
            // m. The centre therefore lands at (0.4, 0.4), with z 0.02 m.
            c.GetSelectedItemCenterPoint(ref x, ref y, ref z);
            Assert.Equal(new[] { 400f, 500f, 20f }, new[] { x, y, z });

            var small = c.Applied()[0];
            Assert.False(small.Accepted);
            Assert.Equal(-Helper.ConvertFromAngleToRad(30), small.Rot, 6);
            // Turned by 30 degrees about its centre, (0.4, 0.4).
            At(0.4 - 0.1 * Math.Cos(Math.PI / 6) - 0.05 * Math.Sin(Math.PI / 6), 0.4 + 0.1 * Math.Sin(Math.PI / 6) - 0.05 * Math.Cos(Math.PI / 6), small.P0);
            Assert.Equal(0.02, small.P0.z, 6);
        }

        [Fact]
        public void GivesCoverageFindsOverlapsAndZooms()
        {
            var c = new LayoutSurface();
            // Covered area over the 0.9 × 0.9 = 0.81 m² base: boxes 0.02 + 0.03, can π·0.05² ≈
            // 0.00785 and crate pattern 0.04, so about 0.1208.
            Assert.Equal((0.02 + 0.03 + Math.PI * 0.0025 + 0.04) / 0.81, c.CalCoverage(), 9);
            Assert.False(c.CheckOverlapStatus());
            c.ClickAt(0.2, 0.15);
            // 450 mm and 700 mm put the small box's centre at (0.45, 0.2), the tall box's centre,
            // so the two overlap.
            c.SetSelectedItemPosition(450, 700, 0);
            Assert.True(c.CheckOverlapStatus());
            // Cans that touch do not overlap; cans that overlap do.
            Assert.False(new LayoutSurface(Area(Can, 5, 0.3, 0.5)).CheckOverlapStatus());
            // The first extra can, centred 0.1 m (two radii) from the standard can, just touches
            // it. This one, 0.08 m away, overlaps it by 0.02 m.
            Assert.True(new LayoutSurface(Area(Can, 5, 0.28, 0.5)).CheckOverlapStatus());

            // Zoomed in by 5%, the small box's middle shows at (240.5, 818), and 105 px are 100 mm.
            c = new LayoutSurface();
            c.Wheel(120);
            // The press lands on the small box's middle at the zoomed scale, and the 105 px move
            // shifts P0 by 0.1 m, from (0.1, 0.1) to (0.2, 0.1).
            c.Drag(new Point(241, 818), new Point(346, 818));
            At(0.2, 0.1, c.Applied()[0].P0);
            // Afterwards the test expects the zoom-1 mapping of Px again. The small box's middle
            // is now (0.3, 0.15), and a 50 px drag moves P0 by 0.05 m, to (0.25, 0.1).
            c.RotSelectPlaceGroup(-1);
            c.Drag(Px(0.3, 0.15), Px(0.35, 0.15));
            At(0.25, 0.1, c.Applied()[0].P0);
        }

        [Fact]
        public void AppliesAnUnchangedLayoutAsItWasAndAMoveByTheSameMetres()
        {
            // BoxAlignment.Y lays the 0.2 m side along y, giving 0.6..0.7 × 0.1..0.3. The second
            // area gets an angle and corners rebuilt from P0 and is marked not accepted, and the
            // can carries an angle too.
            ItemArea turned = Area(Small, 5, 0.6, 0.1, BoxAlignment.Y);
            ItemArea rotated = Area(Small, 6, 0.2, 0.7);
            rotated.Rot = 0.3;
            rotated.UpdatePointsByP0();
            rotated.Accepted = false;
            ItemArea can = Area(Can, 7, 0.8, 0.3);
            can.Rot = 0.5;
            var c = new LayoutSurface(turned, rotated, can);
            var given = c.CurrentLayout.ItemAreas.ToList();

            // Applying an unedited layout must keep each area's item object, order, acceptance,
            // angle and corners (to 6 decimals). It also sets Index to the area's list position,
            // and the crate area keeps its pattern link.
            var applied = c.Applied();
            Assert.Equal(given.Count, applied.Count);
            for (int i = 0; i < given.Count; i++)
            {
                Assert.Same(given[i].Item, applied[i].Item);
                Assert.Equal(given[i].Order, applied[i].Order);
                Assert.Equal(given[i].Accepted, applied[i].Accepted);
                Assert.Equal(given[i].Rot, applied[i].Rot, 6);
                Assert.Equal(i, applied[i].Index);
                foreach (var p in new Func<ItemArea, Vector3>[] { a => a.P0, a => a.P1, a => a.P2, a => a.P3 })
                {
                    Assert.Equal(p(given[i]).x, p(applied[i]).x, 6);
                    Assert.Equal(p(given[i]).y, p(applied[i]).y, 6);
                }
            }
            Assert.True(applied[3].IsContainerPatternArea);
            Assert.Equal(CratePattern.ID, applied[3].ContainerPatternId);

            // The drag starts inside the turned box (order 5, list index 4) and moves it by
            // (+0.05, −0.03) m. All four corners shift by exactly that, so P0 goes from (0.6, 0.1)
            // to (0.65, 0.07).
            c.Drag(Px(0.65, 0.15), Px(0.7, 0.12));
            ItemArea moved = c.Applied()[4];
            At(0.65, 0.07, moved.P0);
            At(0.65, 0.27, moved.P1);
            At(0.75, 0.27, moved.P2);
            At(0.75, 0.07, moved.P3);
        }

        [Fact]
        public void AddPlacesBoxesInRowsCansByTheirRadiusAndNestsByTheirCore()
        {
            var box = new Item(eItemType.Box) { Name = "box", Size = new Vector3(0.4, 0.3, 0.1), CoreSize = new Vector3(0.4, 0.3, 0.1) };
            var nest = new Item(eItemType.Nest) { Name = "nest", Size = new Vector3(0.3, 0.3, 0.1), CoreSize = new Vector3(0.2, 0.1, 0.1) };
            var c = new LayoutSurface();
            // The box's core is its full size, 0.4 × 0.3 m; the nest's core is 0.2 × 0.1 m inside
            // a 0.3 × 0.3 m size.
            for (int i = 0; i < 4; i++)
            {
                c.Add(box);
            }
            c.Add(nest);
            c.Add(nest);
            var areas = c.Applied();
            // A row steps on by the core width and wraps once the next step would leave the base.
            At(0, 0, areas[4].P0);
            // The boxes go to x 0, 0.4 and 0.8. The next step, 1.2, passes the 0.9 m base, so the
            // fourth box starts a row at y 0.3, the core height.
            At(0.4, 0, areas[5].P0);
            At(0.8, 0, areas[6].P0);
            At(0, 0.3, areas[7].P0);
            // The nests are placed 0.01 m and then 0.02 m in from the origin, and their outline is
            // the core: P2 = (0.01, 0.01) + (0.2, 0.1).
            At(0.01, 0.01, areas[8].P0);
            At(0.21, 0.11, areas[8].P2);
            At(0.02, 0.02, areas[9].P0);

            // A delete starts the row again at the origin; a can stands in the corner.
            c.Remove();
            // A can's P0 is its centre, so the can standing in the corner is one radius, 0.05 m,
            // in from each edge.
            c.Add(Can);
            At(0.05, 0.05, c.Applied().Last().P0);
        }

        [Fact]
        public void SetSelectedOrderShiftsTheOthersEitherWayAndRefusesWhatItCannotDo()
        {
            var c = new LayoutSurface();
            // Moving the can from order 3 to 1 shifts the small and tall boxes to 2 and 3. Orders
            // 0 and 5 lie outside 1..4, so those calls leave it at 1 and return 1.
            c.ClickAt(0.2, 0.5);
            Assert.Equal(1, c.SetSelectedOrder(1));
            Assert.Equal(new[] { 2, 3, 1, 4 }, Orders(c));
            Assert.Equal(1, c.SetSelectedOrder(0));
            Assert.Equal(1, c.SetSelectedOrder(5));
            // With two areas selected, the call returns the requested 4 but changes no order.
            c.ClickAt(0.2, 0.15, ctrl: true);
            Assert.Equal(4, c.SetSelectedOrder(4));
            Assert.Equal(new[] { 2, 3, 1, 4 }, Orders(c));
        }

        [Fact]
        public void EditsWithoutWhatTheyNeedChangeNothingAndRecordNoUndoStep()
        {
            var c = new LayoutSurface();
            string before = c.Snap();
            // With an empty history, Undo and Redo change nothing.
            c.Undo();
            c.Redo();
            Assert.Equal(before, c.Snap());

            c.ClickAt(0.2, 0.15);
            c.Rotate(90);
            string rotated = c.Snap();
            // Each of these lacks what it needs: a nudge with nothing selected, align and
            // distribute with one shape, and Ctrl+Q. The Snap stays as after the rotation, and one
            // Undo reaches the start, so none of them recorded a step.
            c.SelectAll(false);
            c.Key(Keys.Control | Keys.Right);
            c.ClickAt(0.2, 0.15);
            c.Align(AlignType.Left);
            c.Distribute(true);
            c.Key(Keys.Control | Keys.Q);
            Assert.Equal(rotated, c.Snap());
            c.Undo();
            Assert.Equal(before, c.Snap());
        }

        [Fact]
        public void APressOnAShapeDragsWithoutARubberBandAndOneWithinTwoPixelsIsAClick()
        {
            var c = new LayoutSurface();
            c.ClickAt(0.2, 0.15);
            c.Rotate(90);
            string rotated = c.Snap();
            Point p = Px(0.2, 0.15);
            // A press, a move of one pixel each way and a release count as a click, which moves
            // nothing.
            c.Press(p);
            c.MoveTo(new Point(p.X + 1, p.Y + 1));
            c.Release(new Point(p.X + 1, p.Y + 1));
            Assert.Equal(rotated, c.Snap());
            // The click left no undo step, so Undo takes back the rotation.
            c.Undo();
            Assert.Equal(0, c.Applied()[0].Rot);

            c = new LayoutSurface();
            // Pressing on the small box and dragging onto the tall box's centre moves only the
            // small box, by (0.25, 0.05) m, so P0 goes to (0.35, 0.15).
            c.Drag(Px(0.2, 0.15), Px(0.45, 0.2));
            Assert.Equal(1, c.SelectCount);
            At(0.35, 0.15, c.Applied()[0].P0);
        }

        [Fact]
        public void MouseEventsMapAlikeWhenNoPaintComesBetween()
        {
            var c = new LayoutSurface();
            c.Render().Dispose();
            // After one paint, the mouse events come with no paint between them, and the band from
            // the selection test still selects two. A plain click on the tall box then replaces
            // the selection, so the order read is 2.
            c.PaintFirst = false;
            c.Drag(new Point(100, 520), new Point(560, 880));
            Assert.Equal(2, c.SelectCount);
            c.ClickAt(0.2, 0.15);
            c.ClickAt(0.45, 0.2);
            Assert.Equal(2, c.GetSelectedOrder());
        }

        [Fact]
        public void ReadOnlyIgnoresTheMouseAndTheContextMenuEnablesWhatTheSelectionAllows()
        {
            var c = new LayoutSurface { ReadOnly = true };
            // A read-only surface has no context menu and ignores the click.
            Assert.Null(c.ContextMenuStrip);
            c.ClickAt(0.2, 0.15);
            Assert.Equal(0, c.SelectCount);

            c.ReadOnly = false;
            var menu = c.ContextMenuStrip;
            // Showing and closing the menu lets it set its entries' Enabled state, and the lambda
            // reads entries 1 to 4 and 6. With nothing selected or copied, all are off. One
            // copied, selected area enables 1 to 4, and a second selected area enables entry 6,
            // the align submenu.
            Func<bool[]> enabled = () =>
            {
                menu.Show(c, Point.Empty);
                menu.Close();
                return new[] { 1, 2, 3, 4, 6 }.Select(i => menu.Items[i].Enabled).ToArray();
            };
            Assert.Equal(new[] { false, false, false, false, false }, enabled());
            c.ClickAt(0.2, 0.15);
            c.Copy();
            Assert.Equal(new[] { true, true, true, true, false }, enabled());
            c.ClickAt(0.45, 0.2, ctrl: true);
            Assert.Equal(new[] { true, true, true, true, true }, enabled());

            // The align entries share one handler that tells them apart by their text.
            ((ToolStripMenuItem)menu.Items[6]).DropDownItems[1].PerformClick();
            // The second align entry gives P0 (0.35, 0.1), the same result as AlignType.Center in
            // the align test.
            At(0.35, 0.1, c.Applied()[0].P0);
        }

        [Fact]
        public void LeavesOutAnAreaOfAnUnknownPatternAndWritesAPatternWithoutContainerAsItsBase()
        {
            ItemArea lost = Area(Crate, 5, 0.1, 0.6);
            lost.ContainerPatternId = "unknown";
            // The extra area names a pattern id that no pattern has, and it is left out: four
            // areas remain.
            var c = new LayoutSurface(lost);
            Assert.Equal(4, c.ItemCount);

            var bare = new ContainerPattern { ID = Guid.NewGuid().ToString(), Name = "bare", PatternBase = new Vector3(0.3, 0.2, 0.1) };
            // The pattern has no container, so it is written as a Container item of its base size,
            // 0.3 × 0.2 m. It adds 0.06 m² to the coverage and is placed from (0.01, 0.01) to
            // (0.31, 0.21).
            c.Add(bare);
            Assert.Equal((0.02 + 0.03 + Math.PI * 0.0025 + 0.04 + 0.06) / 0.81, c.CalCoverage(), 9);
            ItemArea written = c.Applied()[4];
            Assert.Equal(eItemType.Container, written.Item.ItemType);
            Assert.Equal(0.3, written.Item.Size.x);
            Assert.True(written.IsContainerPatternArea);
            Assert.Equal(bare.ID, written.ContainerPatternId);
            At(0.31, 0.21, written.P2);
        }
    }
}
