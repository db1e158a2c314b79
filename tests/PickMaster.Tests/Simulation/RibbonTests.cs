/*
 * Checks ComponentHelper's station queries and connection editing. It finds conveyors at any
 * depth, except inside another conveyor, and returns the selection only when it is a single
 * component of the asked type. It adds each I/O connection once on a line and removes connections
 * by the component's role. Selection is global, so the constructor clears it before every test.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Linq;
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Stations;
    using PickMasterSimulation.Modeling;
    using Xunit;

    public class RibbonTests : Cell
    {
        public RibbonTests()
        {
            // Objects left selected by an earlier test would change what GetSelection returns.
            Selection.SelectedObjects.Clear();
        }

        [Fact]
        public void ConveyorsOfAStationAreFoundAtAnyDepthButNotInsideAnotherConveyor()
        {
            var line = Add(Station, "PMLine");
            var group = new GraphicComponentGroup();
            line.GraphicComponents.Add(group);
            var top = Add(Station, "PMConveyor", "top");
            // A conveyor nested in a plain group is still found, even though it is not a direct
            // child.
            Add(group, "PMConveyor", "grouped");
            // A conveyor added under another conveyor is skipped, so only two names come back, in
            // station order.
            Add(top, "PMConveyor", "inside top");

            Assert.Equal(new[] { "top", "grouped" }, ComponentHelper.GetConveyors(Station).Select(c => c.Name));
        }

        [Fact]
        public void SelectionIsReturnedOnlyWhenItIsOneComponentOfTheType()
        {
            var conveyor = Add(Station, "PMConveyor");
            var line = Add(Station, "PMLine");

            Assert.Null(ComponentHelper.GetSelection("PMConveyor"));
            Selection.SelectedObjects.Add(conveyor);
            Assert.Same(conveyor, ComponentHelper.GetSelection("PMConveyor"));
            Assert.Null(ComponentHelper.GetSelection("PMLine"));
            Selection.SelectedObjects.Add(line);
            // With two objects selected nothing is returned, even though one of them is a
            // conveyor.
            Assert.Null(ComponentHelper.GetSelection("PMConveyor"));

            // A selected object that is no smart component has no type: it is never returned.
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(new Part());
            Assert.Null(ComponentHelper.GetSelection("PMConveyor"));
        }

        [Fact]
        public void ConnectionsAreAddedOnceAndRemovedBySourceOrTarget()
        {
            var line = Add(Station, "PMLine");
            var camera = Add(line, "PMPredefined", "Camera");
            var conveyor = Add(line, "PMConveyor");
            var area = Add(conveyor, "PMConveyorWorkArea");
            Simulator.Start(Station);

            var log = Log(() =>
            {
                ComponentHelper.AddConnection(line, area, "NewObjStrobeOut", camera, "PosGenIn");
                // The duplicate adds nothing; it only logs the warning asserted below, which
                // leaves two connections.
                ComponentHelper.AddConnection(line, area, "NewObjStrobeOut", camera, "PosGenIn");
                ComponentHelper.AddConnection(line, camera, "PosGenOut", area, "SyncCnvIn");
            });
            Assert.Contains("Information [Pickmaster Simulation] PMLine: Added connection PMConveyorWorkArea/NewObjStrobeOut - Camera/PosGenIn", log);
            Assert.Contains("Warning [Pickmaster Simulation] <No Parent!>: Failed to connect PMConveyorWorkArea/NewObjStrobeOut - Camera/PosGenIn. Connection exists already?", log);
            Assert.Equal(2, line.Connections.Count());

            // The connection carries the signal: a sync raises the strobe, which flashes the sensor plate.
            Signal(area, "SyncCnvIn", 1);
            Assert.Equal(System.Drawing.Color.Green, ((SmartComponent)Get(camera, "PlaneSensor")).Color);

            // With false, the connection into the camera's PosGenIn goes and the one it is the
            // source of stays. With true, that remaining one goes too.
            ComponentHelper.RemoveConnections(line, camera, false);
            Assert.Equal(new[] { "PosGenOut" }, line.Connections.Select(c => c.SourceSignal));
            ComponentHelper.RemoveConnections(line, camera, true);
            Assert.Empty(line.Connections);
        }
    }
}
