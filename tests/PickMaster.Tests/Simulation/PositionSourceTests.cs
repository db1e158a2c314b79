/*
 * Checks a position source component on a belt. Its PosGenOut strobe rises each trigger distance
 * of belt travel and falls 50 ms later, and its sensor plate flashes green when PosGenIn is
 * raised. Neither happens before the simulation starts. SourceOnBelt wires the conveyor's Position
 * into the source's ConveyorPosition, then starts the simulator and the belt, so every strobe
 * follows belt travel alone.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Collections.Generic;
    using System.Drawing;
    using ABB.Robotics.RobotStudio.Stations;
    using Xunit;

    public class PositionSourceTests : Cell
    {
        /// <summary>A running belt at 1 m/s, its Position bound to the source's ConveyorPosition.</summary>
        SmartComponent SourceOnBelt(string definition, bool afterConveyor = false)
        {
            var line = Add(Station, "PMLine");
            // With afterConveyor the conveyor is added before the source. Otherwise this stays
            // null and the conveyor is added after the source, so the theory covers both orders.
            var conveyor = afterConveyor ? Add(line, "PMConveyor") : null;
            var source = Add(line, definition);
            conveyor = conveyor ?? Add(line, "PMConveyor");
            Set(conveyor, "Speed", 1.0);
            // The acceleration is large enough that the expectations below count 0.01 m of travel
            // per 10 ms step from the first step.
            Set(conveyor, "Acc", 1000.0);
            line.Bindings.Add(new PropertyBinding(conveyor, "Position", source, "ConveyorPosition"));
            // The belt reads in 0.01 m steps, so 0.095 m is first passed when it reads 0.1 m. That
            // matches the expected rise at 110 ms.
            Set(source, "TriggerDistance", 0.095);
            Simulator.Start(Station);
            Signal(conveyor, "CnvStartStopIn", 1);
            return source;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // started after the conveyor, it reads the conveyor's -1 "not yet set" first
        public void StrobeRisesEachTriggerDistanceAndFallsFiftyMillisecondsLater(bool afterConveyor)
        {
            var source = SourceOnBelt("PMPredefined", afterConveyor);
            var changes = new List<string>();
            // The strobe starts low, so only transitions away from 0 and back are recorded.
            object last = 0;
            // 27 steps of 10 ms reach 270 ms, just past the second fall expected at 260 ms.
            for (int i = 0; i < 27; i++)
            {
                Simulator.Step(10);
                var now = Signal(source, "PosGenOut");
                if (!now.Equals(last))
                    changes.Add(Simulator.CurrentTime + ":" + now);
                last = now;
            }

            // The belt moves 0.01 m per step from the first one: 0.1 m after 110 ms, 0.2 m after 210 ms.
            Assert.Equal(new[] { "110:1", "160:0", "210:1", "260:0" }, changes);
        }

        [Fact]
        public void PredefinedSensorPlateFlashesGreenOnPosGenIn()
        {
            var source = SourceOnBelt("PMPredefined");
            var plate = (SmartComponent)Get(source, "PlaneSensor");
            var original = plate.Color;
            Simulator.Step(10);
            Signal(source, "PosGenIn", 1);
            Assert.Equal(Color.Green, plate.Color);
            // The flash is still on after these steps; the next step ends it.
            Steps(10, 10);
            Assert.Equal(Color.Green, plate.Color);
            Simulator.Step(10);
            Assert.Equal(original, plate.Color);

            // A flash still on when the simulation stops is undone.
            Signal(source, "PosGenIn", 0);
            // Lowering and raising PosGenIn starts a fresh flash, which Stop must then reset.
            Signal(source, "PosGenIn", 1);
            Simulator.Stop();
            Assert.Equal(original, plate.Color);
        }

        [Fact]
        public void NothingFiresBeforeTheSimulationStarts()
        {
            var line = Add(Station, "PMLine");
            var source = Add(line, "PMPredefined");
            var plate = (SmartComponent)Get(source, "PlaneSensor");
            var original = plate.Color;

            // Both inputs are driven before Simulator.Start, and the asserts require that neither
            // has any effect.
            Set(source, "ConveyorPosition", 5.0);
            Signal(source, "PosGenIn", 1);

            Assert.Equal(0, Signal(source, "PosGenOut"));
            Assert.Equal(original, plate.Color);
        }
    }
}
