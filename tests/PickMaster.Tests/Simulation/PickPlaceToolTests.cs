/*
 * Checks how a PMPickPlaceTool held by a robot grips items from pick work areas and releases them
 * on place targets. Build ties the tool to a robot whose task runs on a controller with a system
 * id, and work areas of another system or of neither Pick nor Place type are not used. Grip takes
 * the nearest item within the pick limit from a pick conveyor's belt or, with none there, from the
 * nearest indexed pick area; Release puts the held item on a place conveyor's belt, into the
 * nearest free container slot, or else under the tool's parent. Grip and Release pulse signals,
 * and ToolTo moves the tool by its attach point.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Linq;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;
    using PickMasterSimulation.Modeling;
    using Xunit;

    public class PickPlaceToolTests : Cell
    {
        const int Digits = 9;
        /// <summary>
        /// System id shared by the controller and the work areas unless a test passes another.
        /// </summary>
        const string System = "SYS1";

        SmartComponent line, tool;

        /// <summary>A line with a tool held by a robot whose task runs on the controller of that system.</summary>
        void Build(string systemId = System)
        {
            line = Add(Station, "PMLine");
            tool = Add(line, "PMPickPlaceTool");
            // The attach point is 0.2 below the tool's origin, which ToolTo relies on.
            Set(tool, "AttachLocation", new Vector3(0, 0, -0.2));
            // The tool reaches its system through robot, task and controller; the last test breaks
            // each link in turn.
            var controller = new RsIrc5Controller { SystemId = systemId };
            var task = new RsTask();
            controller.AddTask(task);
            var robot = new Mechanism { Name = "Robot", Task = task };
            Station.GraphicComponents.Add(robot);
            // The attachment is how the tool finds its robot.
            Station.Attachments.Add(new Attachment { AttachmentParent = robot, AttachmentChild = tool });
        }

        /// <summary>A conveyor at the place with a work area of that type and system.</summary>
        SmartComponent Conveyor(Vector3 at, string type, string system = System)
        {
            var conveyor = Add(line, "PMConveyor", type + "Conveyor");
            conveyor.Transform.Matrix = new Matrix4(at);
            // Speed 1 with Acc 1000: full speed from the first step.
            Set(conveyor, "Speed", 1.0);
            Set(conveyor, "Acc", 1000.0);
            var area = Add(conveyor, "PMConveyorWorkArea");
            Set(area, "WorkAreaType", type);
            Set(area, "SystemId", system);
            return conveyor;
        }

        SmartComponent IndexedArea(Vector3 at, string type)
        {
            var area = Add(line, "PMIndexedWorkArea", type + "Area");
            area.Transform.Matrix = new Matrix4(at);
            Set(area, "WorkAreaType", type);
            Set(area, "SystemId", System);
            return area;
        }

        static GraphicComponentGroup Belt(SmartComponent conveyor)
        {
            // The belt group items must be in to be found on the conveyor and moved by it.
            return (GraphicComponentGroup)conveyor.Children.Single(c => c.Name == "MotionContainer");
        }

        static SmartComponent Item(IHasGraphicComponents on, string name, Matrix4 world)
        {
            var item = Add(on, "PMItem", name);
            // The world pose is set after adding, whatever the parent's frame.
            item.Transform.GlobalMatrix = world;
            return item;
        }

        /// <summary>Moves the tool so that its attach point is at the place.</summary>
        void ToolTo(Vector3 attachPoint)
        {
            // Adds 0.2 in z to cancel AttachLocation (0, 0, -0.2); the tool stays unturned.
            tool.Transform.GlobalMatrix = new Matrix4(attachPoint + new Vector3(0, 0, 0.2));
        }

        void Grip()
        {
            // Setting GripIn and clearing it again gives each call a fresh pulse.
            Signal(tool, "GripIn", 1);
            Signal(tool, "GripIn", 0);
        }

        void Release()
        {
            Signal(tool, "ReleaseIn", 1);
            Signal(tool, "ReleaseIn", 0);
        }

        static void Same(Matrix4 expected, Matrix4 actual)
        {
            foreach (var pair in new[] { expected.Translation, expected.EulerXYZ }.Zip(new[] { actual.Translation, actual.EulerXYZ }, (e, a) => new[] { e, a }))
            {
                Assert.Equal(pair[0].x, pair[1].x, Digits);
                Assert.Equal(pair[0].y, pair[1].y, Digits);
                Assert.Equal(pair[0].z, pair[1].z, Digits);
            }
        }

        /// <summary>A container with two layers (0 and 0.1 high), each with a pattern of slots at x 0 and x 0.1.</summary>
        SmartComponent Container(IHasGraphicComponents on, Matrix4 world)
        {
            var container = Add(on, "PMContainer");
            container.Transform.GlobalMatrix = world;
            for (int i = 0; i < 2; i++)
            {
                var pattern = Add(line, "PMPattern", "Pattern" + i);
                // Two slots 0.1 apart in x, 0.05 above the layer; the patterns sit in the line,
                // not in the container.
                Set(pattern, "Positions", "0 0 0.05 0 0 0 0;0.1 0 0.05 0 0 0 0;");
                var layer = Add(container, "PMLayer", "Layer" + i);
                // The second layer is 0.1 higher, so its slots are at z 0.15 in the container.
                layer.Transform.Matrix = new Matrix4(new Vector3(0, 0, 0.1 * i));
                Set(layer, "Pattern", pattern);
            }
            return container;
        }

        [Fact]
        public void GripTakesTheClosestItemOnThePickConveyorWithinTheLimitAndHoldsOnlyOne()
        {
            Build();
            var conveyor = Conveyor(new Vector3(0, 0, 0), "Pick");
            Simulator.Start(Station);
            // Turned 0.7 about z so the grip can be shown to keep the world pose.
            var turned = new Matrix4(new Vector3(0.5, 0, 0), new Vector3(0, 0, 0.7));
            var near = Item(Belt(conveyor), "near", turned);
            var other = Item(Belt(conveyor), "other", new Matrix4(new Vector3(0.53, 0, 0)));

            // 0 from near, 0.03 from other: near is taken.
            ToolTo(new Vector3(0.5, 0, 0));
            Grip();
            Assert.Same(tool, near.Parent);
            Same(turned, near.Transform.GlobalMatrix);
            // A gripped item is not placed.
            Assert.False(PMItemBase.IsPlaced(near));

            // It goes where the tool goes; a second grip while holding takes nothing.
            ToolTo(new Vector3(0.53, 0, 0));
            // It follows the tool's 0.03 move in x and keeps its turn.
            Same(new Matrix4(new Vector3(0.53, 0, 0), new Vector3(0, 0, 0.7)), near.Transform.GlobalMatrix);
            Grip();
            Assert.Same(Belt(conveyor), other.Parent);
        }

        [Fact]
        public void WithNothingWithinThePickLimitGripLogsAndAttachesNothing()
        {
            Build();
            var conveyor = Conveyor(new Vector3(0, 0, 0), "Pick");
            Simulator.Start(Station);
            var item = Item(Belt(conveyor), "item", new Matrix4(new Vector3(0.5, 0, 0)));

            // 0.06 sideways from the only item is beyond the pick limit in effect here.
            ToolTo(new Vector3(0.5, 0.06, 0));
            var log = Log(Grip);
            Assert.Contains("Error [Pickmaster Simulation] Failed to grip item by tool 'PMPickPlaceTool'. Ignoring...", log);
            Assert.Same(Belt(conveyor), item.Parent);

            // Nothing held, nothing to release.
            Release();
            Assert.Same(Belt(conveyor), item.Parent);
            Assert.False(PMItemBase.IsPlaced(item));
        }

        [Fact]
        public void WithoutItemsOnThePickConveyorTheClosestIndexedPickAreaIsSearchedByGripPoint()
        {
            Build();
            Conveyor(new Vector3(0, 0, 0), "Pick");
            var far = IndexedArea(new Vector3(1, 1, 0), "Pick");
            var close = IndexedArea(new Vector3(1, 0, 0), "Pick");
            Simulator.Start(Station);
            // The pick belt stays empty, so the search turns to the indexed areas and takes the
            // one at (1, 0, 0), nearer to the attach point.
            Item(far, "far", new Matrix4(new Vector3(1, 0.9, 0)));
            var item = Item(close, "item", new Matrix4(new Vector3(1.1, 0, 0)));
            // Grip point 0.05 above the item's origin.
            Set(item, "GripLocation", new Vector3(0, 0, 0.05));

            // The attach point is on the item's grip point; the item keeps its offset to the tool.
            ToolTo(new Vector3(1.1, 0, 0.05));
            Grip();
            Assert.Same(tool, item.Parent);
            // Gripping keeps the item's world pose.
            Same(new Matrix4(new Vector3(1.1, 0, 0)), item.Transform.GlobalMatrix);
        }

        [Fact]
        public void ReleasePutsTheItemOnThePlaceConveyorsBeltWhereItMovesOn()
        {
            Build();
            var pick = Conveyor(new Vector3(0, 0, 0), "Pick");
            var place = Conveyor(new Vector3(0, 2, 0), "Place");
            Simulator.Start(Station);
            var item = Item(Belt(pick), "item", new Matrix4(new Vector3(0.5, 0, 0)));
            ToolTo(new Vector3(0.5, 0, 0));
            Grip();

            // (0.4, 2.1) lies on the place conveyor at (0, 2, 0).
            ToolTo(new Vector3(0.4, 2.1, 0.05));
            Release();
            Assert.Same(Belt(place), item.Parent);
            // On the belt the item keeps the pose it had under the tool.
            Same(new Matrix4(new Vector3(0.4, 2.1, 0.05)), item.Transform.GlobalMatrix);
            Assert.True(PMItemBase.IsPlaced(item));

            Signal(place, "CnvStartStopIn", 1);
            Steps(2, 100);
            // Two 100 ms steps at Speed 1 carry it 0.2 along x, from 0.4 to 0.6.
            Assert.Equal(0.6, item.Transform.GlobalMatrix.Translation.x, Digits);
        }

        [Fact]
        public void ReleasePutsTheItemInTheNearestFreeSlotOfAContainerOnAnIndexedPlaceArea()
        {
            // The area's bounds (0.4 x 0.3 x 0.2) reach from its origin back along x and y.
            Build();
            var pick = Conveyor(new Vector3(0, 0, 0), "Pick");
            // So the area spans x 2.0 to 2.4 and y 0 to 0.3, around the container at (2.1, 0.1).
            var area = IndexedArea(new Vector3(2.4, 0.3, 0), "Place");
            // A slot must be within 0.1 of the release point.
            Set(tool, "PlaceLimit", 0.1);
            Simulator.Start(Station);
            // World slots: x 2.1 and 2.2 at y 0.1, at z 0.05 and 0.15.
            var container = Container(area, new Matrix4(new Vector3(2.1, 0.1, 0)));
            var first = Item(Belt(pick), "first", new Matrix4(new Vector3(0.5, 0, 0)));
            var second = Item(Belt(pick), "second", new Matrix4(new Vector3(0.7, 0, 0), new Vector3(0, 0, 0.4)));

            ToolTo(new Vector3(0.5, 0, 0));
            Grip();
            ToolTo(new Vector3(2.14, 0.1, 0.05));
            Release();
            Assert.Same(container, first.Parent);
            // Released at x 2.14, 0.04 from the slot at 2.1: the item snaps onto that slot.
            Same(new Matrix4(new Vector3(2.1, 0.1, 0.05)), first.Transform.GlobalMatrix);
            Assert.True(PMItemBase.IsPlaced(first));

            // The slot is taken: the next one at the same place goes to the nearest free slot, turned as it was held.
            ToolTo(new Vector3(0.7, 0, 0));
            Grip();
            ToolTo(new Vector3(2.14, 0.1, 0.05));
            Release();
            Assert.Same(container, second.Parent);
            // The slot at 2.2, 0.06 away, wins over the upper one at 2.1, about 0.108 away, and
            // the held 0.4 turn is kept.
            Same(new Matrix4(new Vector3(2.2, 0.1, 0.05), new Vector3(0, 0, 0.4)), second.Transform.GlobalMatrix);

            // An item with a pattern of its own goes to the free slot nearest to its pattern position, which is then taken.
            var third = Item(Belt(pick), "third", new Matrix4(new Vector3(0.9, 0, 0)));
            // A PMPattern inside the item gives it one pattern position, at its origin.
            Set(Add(third, "PMPattern", "Valves"), "Positions", "0 0 0 0 0 0 0;");
            ToolTo(new Vector3(0.9, 0, 0));
            Grip();
            ToolTo(new Vector3(2.14, 0.1, 0.09));
            Release();
            Assert.Same(container, third.Parent);
            Same(new Matrix4(new Vector3(2.1, 0.1, 0.15)), third.Transform.GlobalMatrix);
            // Each release into the container records a position there: three in all.
            Assert.Equal(3, PMContainer.GetPlacedPositions(container).Count);
        }

        [Fact]
        public void AContainerFillsItsLowerLayerFirstUnlessAHigherSlotIsClearlyNearerSideways()
        {
            Build();
            var pick = Conveyor(new Vector3(0, 0, 0), "Pick");
            var place = Conveyor(new Vector3(0, 2, 0), "Place");
            Set(tool, "PlaceLimit", 0.2);
            Simulator.Start(Station);
            // On the unstarted place belt at (0.5, 2): world slots at x 0.5 and 0.6, z 0.05 and
            // 0.15.
            Container(Belt(place), new Matrix4(new Vector3(0.5, 2, 0)));
            var items = Enumerable.Range(0, 2).Select(i => Item(Belt(pick), "item" + i, new Matrix4(new Vector3(0.5 + 0.2 * i, 0, 0)))).ToArray();

            // Between the first slots of both layers, nearer the upper one: the lower one gets the
            // first item; then the lower free slot is 0.1 sideways, the upper one is not: the upper one.
            foreach (var item in items)
            {
                ToolTo(item.Transform.GlobalMatrix.Translation);
                Grip();
                // Released at z 0.12: 0.07 above the lower first slot, 0.03 below the upper one.
                ToolTo(new Vector3(0.5, 2, 0.12));
                Release();
            }
            // The lower slot takes the first item though the upper is nearer; then the lower free
            // slot is 0.1 sideways, about 0.12 away, and the upper 0 sideways, so the upper wins.
            // Both poses are local to the container.
            Same(new Matrix4(new Vector3(0, 0, 0.05)), items[0].Transform.Matrix);
            Same(new Matrix4(new Vector3(0, 0, 0.15)), items[1].Transform.Matrix);
        }

        [Fact]
        public void WithNoPlaceTargetTheItemStaysWhereItIsUnderTheToolsParent()
        {
            Build();
            var pick = Conveyor(new Vector3(0, 0, 0), "Pick");
            Conveyor(new Vector3(0, 2, 0), "Place");
            Simulator.Start(Station);
            var item = Item(Belt(pick), "item", new Matrix4(new Vector3(0.5, 0, 0)));
            ToolTo(new Vector3(0.5, 0, 0));
            Grip();

            // Beside the place belt (wider than its half width of 0.25).
            ToolTo(new Vector3(0.5, 2.3, 0));
            Release();
            // The line is the tool's parent, so the item ends there with its pose unchanged and
            // counts as placed.
            Assert.Same(line, item.Parent);
            Same(new Matrix4(new Vector3(0.5, 2.3, 0)), item.Transform.GlobalMatrix);
            Assert.True(PMItemBase.IsPlaced(item));

            // A tool moved out of its line into the station drops the item into the station.
            var next = Item(Belt(pick), "next", new Matrix4(new Vector3(0.7, 0, 0)));
            ToolTo(new Vector3(0.7, 0, 0));
            Grip();
            // With the tool moved under the station before the release, the station is where the
            // item drops.
            line.GraphicComponents.Remove(tool);
            Station.GraphicComponents.Add(tool);
            Release();
            Assert.Same(Station, next.Parent);
            Same(new Matrix4(new Vector3(0.7, 0, 0)), next.Transform.GlobalMatrix);
        }

        [Fact]
        public void AWorkAreaOfNeitherTypeIsLoggedAndNotUsed()
        {
            Build();
            // Buffer is neither Pick nor Place.
            var conveyor = Conveyor(new Vector3(0, 0, 0), "Buffer");
            // The type error is logged when the simulation starts.
            var log = Log(() => Simulator.Start(Station));
            Assert.Contains("Error [Pickmaster Simulation] The type for workarea 'PMConveyorWorkArea' is invalid", log);
            var item = Item(Belt(conveyor), "item", new Matrix4(new Vector3(0.5, 0, 0)));

            ToolTo(new Vector3(0.5, 0, 0));
            Assert.Contains("Failed to grip item", Log(Grip));
            Assert.Same(Belt(conveyor), item.Parent);
        }

        [Fact]
        public void ToolUsesOnlyTheWorkAreasOfItsRobotsSystemAndLogsWhyItHasNone()
        {
            // Work areas of another system.
            Build("OTHER");
            // The area's SYS1 does not match the controller's OTHER, so the tool has no pick area.
            var conveyor = Conveyor(new Vector3(0, 0, 0), "Pick");
            Simulator.Start(Station);
            var item = Item(Belt(conveyor), "item", new Matrix4(new Vector3(0.5, 0, 0)));
            ToolTo(new Vector3(0.5, 0, 0));
            Assert.Contains("Failed to grip item", Log(Grip));
            Assert.Same(Belt(conveyor), item.Parent);
            // Each setup case below is logged at start, so the simulator is stopped and restarted
            // for each.
            Simulator.Stop();

            // A robot whose task is on no controller, a tool without a robot, a tool outside a line.
            var loose = new RsTask();
            ((Mechanism)Station.Attachments.Single().AttachmentParent).Task = loose;
            Assert.Contains("Couldn't setup PickPlaceTool 'PMPickPlaceTool'. Controller not found", Log(() => Simulator.Start(Station)));
            Simulator.Stop();
            // A second tool in the line with nothing attached to it.
            var spare = Add(line, "PMPickPlaceTool", "Spare");
            Assert.Contains("There is no attachment for PickPlaceTool 'Spare'", Log(() => Simulator.Start(Station)));
            Simulator.Stop();
            // A tool added straight to the station, outside any line.
            Add(Station, "PMPickPlaceTool", "Alone");
            Assert.Contains("PickPlaceTool 'Alone' is not part of a Line", Log(() => Simulator.Start(Station)));
        }
    }
}
