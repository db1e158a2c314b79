/*
 * Checks PMLine's static lookups over a line's components, the simulation state PMLine and PMJob
 * report, and PMJob's search for item generator configurations. Components of each kind go both
 * into a line and into a nested line, plus a conveyor inside a group, so the lookups can be shown
 * to return only the given line's direct children.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Linq;
    using ABB.Robotics.RobotStudio.Stations;
    using PickMasterSimulation.Modeling;
    using Xunit;

    public class LineTests : Cell
    {
        static string[] Names(SmartComponent[] found)
        {
            // Names in result order, so the assertions also check the order of each lookup.
            return found.Select(c => c.Name).ToArray();
        }

        [Fact]
        public void LineFindsItsDirectChildrenAndLinesAndJobsRunOnlyWhenEnabled()
        {
            var line = Add(Station, "PMLine");
            var inner = Add(line, "PMLine", "inner");
            foreach (var parent in new[] { line, inner })
            {
                var prefix = parent == line ? "" : "inner ";
                foreach (var definition in new[] { "PMPredefined", "PMVision", "PMConveyor", "PMIndexedWorkArea", "PMJob", "PMPattern", "PMItem", "PMContainer" })
                    Add(parent, definition, prefix + definition);
            }
            var group = new GraphicComponentGroup();
            line.GraphicComponents.Add(group);
            // A conveyor one level down in a group, which GetConveyors leaves out.
            Add(group, "PMConveyor", "grouped PMConveyor");

            // PMVision comes before PMPredefined though it was added after it, and only PMVision
            // counts as a camera.
            Assert.Equal(new[] { "PMVision", "PMPredefined" }, Names(PMLine.GetPositionSources(line)));
            Assert.Equal(new[] { "PMVision" }, Names(PMLine.GetCameras(line)));
            Assert.Equal(new[] { "PMConveyor" }, Names(PMLine.GetConveyors(line)));
            Assert.Equal(new[] { "PMIndexedWorkArea" }, Names(PMLine.GetIndexedWorkAreas(line)));
            Assert.Equal(new[] { "PMJob" }, Names(PMLine.GetJobs(line)));
            Assert.Equal(new[] { "PMPattern" }, Names(PMLine.GetPatterns(line)));
            Assert.Equal(new[] { "PMItem" }, Names(PMLine.GetItems(line)));
            Assert.Equal(new[] { "PMContainer" }, Names(PMLine.GetContainers(line)));

            var job = PMLine.GetJobs(line)[0];
            // Fresh PMLine and PMJob instances answer Runnable while Enabled is left as added and
            // NoRefresh once it is false.
            Assert.Equal(SimulationActorState.Runnable, new PMLine().QuerySimulationState(line));
            Assert.Equal(SimulationActorState.Runnable, new PMJob().QuerySimulationState(job));
            Set(line, "Enabled", false);
            Set(job, "Enabled", false);
            Assert.Equal(SimulationActorState.NoRefresh, new PMLine().QuerySimulationState(line));
            Assert.Equal(SimulationActorState.NoRefresh, new PMJob().QuerySimulationState(job));
        }

        [Fact]
        public void JobConfigurationsAreFoundAtAnyDepth()
        {
            var job = Add(Station, "PMJob");
            Add(job, "PMItemGenerator", "direct");
            var group = new GraphicComponentGroup();
            job.GraphicComponents.Add(group);
            Add(group, "PMItemGenerator", "grouped");

            // Unlike the line lookups, this one also finds the generator inside the group.
            Assert.Equal(new[] { "direct", "grouped" }, Names(PMJob.GetConfigurations(job)));
        }
    }
}
