namespace LayoutEditor
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using ABB.Robotics.Math;
    using PickMasterPP.DataLayer;
    using PickMasterPP.GraphicDraw;
    using PickMasterPP.LayoutCalculator;

    /// <summary>
    /// The example for the layout calculator and the layout control: computes the layouts of one
    /// item on a pallet, shows the chosen one for editing and prints it as applied when the
    /// window closes.
    /// Arguments (metres): [box|cylinder] [size x (a cylinder: radius)] [size y] [pallet x]
    /// [pallet y] [layout name]; by default a 0.4 x 0.3 box on a 1.2 x 0.8 pallet, largest layout.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Func<int, string, string> arg = (i, byDefault) => args.Length > i ? args[i] : byDefault;
            Func<int, string, double> number = (i, byDefault) => double.Parse(arg(i, byDefault), CultureInfo.InvariantCulture);
            bool cylinder = arg(0, "box") == "cylinder";
            double x = number(1, cylinder ? "0.1" : "0.4"), y = number(2, cylinder ? "0.1" : "0.3");
            double palletX = number(3, "1.2"), palletY = number(4, "0.8");

            Item item = new Item(cylinder ? eItemType.Cylinder : eItemType.Box)
            {
                Name = arg(0, "box"),
                Size = new Vector3(x, y, 0.2),
                CoreSize = new Vector3(x, y, 0.2),
            };
            // A cylinder takes its diameter on the pallet.
            ItemArea shape = new ItemArea(item, 0) { Size = cylinder ? new Vector3(2 * x, 2 * x, 0.2) : item.Size };
            var layouts = new LayoutCalculateFactory().GetAllLayout(shape, new Vector2(palletX, palletY), new Vector2(0, 0), new Vector2(0, 0));
            string name = arg(5, layouts.OrderByDescending(l => l.Value.Count).First().Key);
            ItemAreaCollection areas = layouts[name];
            foreach (ItemArea area in areas)
            {
                area.Item = item;
                if (cylinder)
                {
                    // The calculator gives the corner of a cylinder's square; the layout keeps its centre.
                    area.P0 = area.P0 + new Vector3(x, x, 0);
                }
            }
            Console.WriteLine(FormattableString.Invariant(
                $"Layout {name}: {areas.Count} items of {item.Name} {x} x {y} m on a {palletX} x {palletY} m pallet"));

            ContainerLayout layout = new ContainerLayout
            {
                ItemAreas = areas,
                PatternBase = new Vector3(palletX, palletY, 0),
                Size = new Vector3(palletX, palletY, 0),
            };
            TwoDDrawingControl control = new TwoDDrawingControl { Dock = DockStyle.Fill, CurrentLayout = layout, ReadOnly = false, SelectedObject = item };
            Form form = new Form { Text = "Layout " + name, ClientSize = new Size(800, 600) };
            form.Controls.Add(control);
            form.Shown += (sender, e) => { control.UpdateView(false); control.Focus(); };
            Application.Run(form);

            control.ApplyPatternLayoutChanges();
            Console.WriteLine("Applied layout:");
            foreach (ItemArea area in layout.ItemAreas)
            {
                Console.WriteLine(FormattableString.Invariant($"order {area.Order}  accepted {area.Accepted}  P0 ({area.P0.x:F4}, {area.P0.y:F4}) m  rotation {area.Rot:F4} rad"));
            }
        }
    }
}
