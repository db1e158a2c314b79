/*
 * Checks two components that work on items. An indexed work area asks a generator for items
 * through GenerateItemsOut on queue idle, and again FlowDelay after its position is freed. An exit
 * handler on a turned belt removes only the items that have passed it. Items counts the direct
 * PMItem children of an owner.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Linq;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;
    using PickMasterSimulation.Modeling;
    using Xunit;

    public class WorkAreaTests : Cell
    {
        static int Items(IHasGraphicComponents owner)
        {
            // Only direct children that are smart components of type PMItem are counted, not items
            // nested deeper.
            return owner.GraphicComponents.OfType<SmartComponent>().Count(i => ComponentHelper.GetTypeName(i) == "PMItem");
        }

        [Fact]
        public void IndexedWorkAreaAsksForItemsOnQueueIdleAndAgainAfterItsPositionIsFreed()
        {
            // GenerateItemsOut drives a generator that puts one item on the work area per request.
            var line = Add(Station, "PMLine");
            var template = Add(Station, "PMItem");
            var camera = Add(line, "PMPredefined", "Camera");
            var area = Add(line, "PMIndexedWorkArea");
            var generator = Add(line, "PMItemGenerator");
            Set(area, "PositionSource", "Camera");
            // 300 ms: two 100 ms steps after the area is freed still show nothing, and the third
            // shows the new item.
            Set(area, "FlowDelay", 300.0);
            Set(generator, "PositionSource", camera);
            Set(generator, "ItemSource", template);
            Set(generator, "ItemContainer", area);
            Set(generator, "Repeat", true);
            Set(generator, "ProductInfos", "1 True 0.1 0 0 0 0 0;");
            line.Connections.Add(new IOConnection(area, "GenerateItemsOut", generator, "GenerateMultipleItemsIn"));
            Simulator.Start(Station);

            // Without QueueIdleIn the area asks for nothing.
            Steps(2, 100);
            Assert.Equal(0, Items(area));
            Signal(area, "QueueIdleIn", 1);
            Simulator.Step(100);
            Assert.Equal(1, Items(area));

            // Only the first queue-idle asks.
            Signal(area, "QueueIdleIn", 0);
            Signal(area, "QueueIdleIn", 1);
            Simulator.Step(100);
            Assert.Equal(1, Items(area));

            // PosAvailIn falling clears the area; new items come FlowDelay later.
            Signal(area, "PosAvailIn", 1);
            // The clear happens on the falling edge, so the items are already gone before any
            // step.
            Signal(area, "PosAvailIn", 0);
            Assert.Equal(0, Items(area));
            Steps(2, 100);
            Assert.Equal(0, Items(area));
            Simulator.Step(100);
            Assert.Equal(1, Items(area));
        }

        [Fact]
        public void ExitHandlerRemovesOnlyTheItemsThatPassedIt()
        {
            // The belt runs along world y (turned 90 degrees), from (2, 1); the handler sits 1 m along it.
            var line = Add(Station, "PMLine");
            var conveyor = Add(line, "PMConveyor");
            // The belt's x axis runs along world y from (2, 1), so the handler 1 m along sits at
            // world y 2.
            conveyor.Transform.Matrix = new Matrix4(new Vector3(2, 1, 0), new Vector3(0, 0, System.Math.PI / 2));
            Set(conveyor, "Speed", 1.0);
            Set(conveyor, "Acc", 1000.0);
            var handler = Add(conveyor, "PMExitHandler");
            handler.Transform.Matrix = new Matrix4(new Vector3(1, 0, 0));
            Simulator.Start(Station);
            var belt = (GraphicComponentGroup)conveyor.Children.Single(c => c.Name == "MotionContainer");
            SmartComponent near = Add(belt, "PMItem", "near"), past = Add(belt, "PMItem", "past"), box = Add(belt, "PMContainer");
            near.Transform.GlobalMatrix = new Matrix4(new Vector3(2.1, 1.95, 0));
            past.Transform.GlobalMatrix = new Matrix4(new Vector3(1.9, 2.2, 0));
            // The near item at y 1.95 has not reached the handler, while past at 2.2 and the box
            // at 2.05 are beyond it.
            box.Transform.GlobalMatrix = new Matrix4(new Vector3(2, 2.05, 0));

            Signal(handler, "Execute", 1);
            Assert.Equal(new[] { "near" }, belt.GraphicComponents.Select(i => i.Name));
            Assert.Null(past.Parent);
            // The box is removed with the past item, yet Count rises by one only.
            Assert.Equal(1, Get(handler, "Count"));

            // The belt carries the near one past the handler (0.01 m per 10 ms step).
            Signal(handler, "Execute", 0);
            Signal(conveyor, "CnvStartStopIn", 1);
            Steps(10, 10);
            // Ten 10 ms steps at 1 m/s move the item 0.1 m, from y 1.95 to 2.05, past the handler.
            Assert.Equal(2.05, near.Transform.GlobalMatrix.t.y, 9);
            Signal(handler, "Execute", 1);
            Assert.Empty(belt.GraphicComponents);
            Assert.Equal(2, Get(handler, "Count"));
        }
    }
}
