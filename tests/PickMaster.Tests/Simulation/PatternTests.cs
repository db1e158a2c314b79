/*
 * Checks how a PMPattern's Positions text is read into positions and written back, how a layer
 * counts placed positions and a container records them, and when these are reset. The tests show
 * the text is read once per simulation run and that a new run empties what a container recorded.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Linq;
    using ABB.Robotics.RobotStudio.Stations;
    using PickMasterSimulation.Modeling;
    using Xunit;

    public class PatternTests : Cell
    {
        /// <summary>
        /// Two entries, each location x y z, orientation x y z, then RotPosZ, ended by a semicolon.
        /// </summary>
        const string Text = "0.1 0.25 0 0 0 1.5708 90;-0.1 0.25 0.05 0 0 0 0;";

        [Fact]
        public void PositionsRoundTripAndPlacedPositionsCountUp()
        {
            var container = Add(Station, "PMContainer");
            var layer = Add(container, "PMLayer");
            var pattern = Add(Station, "PMPattern");
            Set(layer, "Pattern", pattern);
            Set(pattern, "Positions", Text);
            Simulator.Start(Station);

            var positions = PMPattern.GetPositions(PMLayer.GetPattern(layer));
            Assert.Equal(2, positions.Count);
            Assert.Equal(0.25, positions[0].Location.y);
            Assert.Equal(1.5708, positions[0].Orientation.z);
            Assert.Equal(90, positions[0].RotPosZ);
            Assert.Equal(0.05, positions[1].Location.z);
            // Writing the read positions back gives the same text, trailing semicolon included.
            PMPattern.SetPositions(pattern, positions);
            Assert.Equal(Text, Get(pattern, "Positions"));

            PMLayer.AddPlacedPosition(layer);
            PMLayer.AddPlacedPosition(layer);
            PMContainer.SetPlacedPosition(container, positions[1]);
            // Each AddPlacedPosition adds one to the layer's count, while the container keeps the
            // positions themselves.
            Assert.Equal(2, PMLayer.GetPlacedPositions(layer));
            Assert.Equal(new[] { positions[1] }, PMContainer.GetPlacedPositions(container));
        }

        [Fact]
        public void MalformedPositionsLogAnErrorAndGiveNoPositionsAtAll()
        {
            var pattern = Add(Station, "PMPattern", "Tray pattern");
            // The second entry has three numbers, not seven.
            Set(pattern, "Positions", "0.1 0.25 0 0 0 0 0;0.2 0.25 0;");
            Simulator.Start(Station);

            // One bad entry gives an empty list, not the entries before it, and the error names
            // the pattern.
            var log = Log(() => Assert.Empty(PMPattern.GetPositions(pattern)));

            Assert.Contains("Error", log);
            Assert.Contains("Wrong format of position string for 'Tray pattern'!", log);
        }

        [Fact]
        public void PositionsAreReadOncePerRunAndPlacedPositionsStartEmpty()
        {
            var container = Add(Station, "PMContainer");
            var pattern = Add(Station, "PMPattern");
            Set(pattern, "Positions", "0 0 0 0 0 0 0;");
            Simulator.Start(Station);
            PMContainer.SetPlacedPosition(container, PMPattern.GetPositions(pattern)[0]);

            Set(pattern, "Positions", Text);
            // Text changed mid-run is not read again: still one position.
            Assert.Single(PMPattern.GetPositions(pattern));

            Simulator.Stop();
            Simulator.Start(Station);
            Assert.Equal(2, PMPattern.GetPositions(pattern).Count);
            // After a restart the new text is read and the container's placed positions are gone.
            Assert.Empty(PMContainer.GetPlacedPositions(container));
        }
    }
}
