/*
 * Drives a PMConveyor and its work areas through the simulator and checks the belt's speed ramp,
 * when a work area holds the belt back, and how a work area turns the belt's position into encoder
 * counts and references. The tests pulse I/O signals and step simulated time, so every asserted
 * number follows from the Acc, Dec and step lengths set in the test.
 */
namespace PickMaster.Tests.Simulation
{
    using ABB.Robotics.RobotStudio.Stations;
    using Xunit;

    public class ConveyorTests : Cell
    {
        /// <summary>
        /// Decimal places used to compare doubles, so rounding in the summed speeds and positions
        /// does not fail an assertion.
        /// </summary>
        const int Digits = 9;

        [Fact]
        public void ConveyorRunsOnceStartedAndItsWorkAreaTracksTheEncoder()
        {
            // The work area sits directly under the conveyor, and the queue signal named on it
            // gives the belt a queue to wait for.
            var line = Add(Station, "PMLine");
            var conveyor = Add(line, "PMConveyor");
            var area = Add(conveyor, "PMConveyorWorkArea");
            // With 100 ms steps these give a ramp of 0.1 m/s per step up and 0.2 m/s per step
            // down.
            Set(conveyor, "Acc", 1.0);
            Set(conveyor, "Dec", 2.0);
            Set(area, "QueueIdleSignal", "doQueueIdle");
            // Another area's ConnectedOut drives this one's WaitWobjIn: a start does not connect it.
            var other = Add(Add(line, "PMConveyor", "Other"), "PMConveyorWorkArea", "OtherArea");
            line.Connections.Add(new IOConnection(other, "ConnectedOut", area, "WaitWobjIn"));
            Simulator.Start(Station);
            Assert.Equal(0, Signal(area, "ConnectedOut"));
            Signal(conveyor, "CnvStartStopIn", 1);

            // Started but the controller's queue has not gone idle yet: the belt stays.
            Steps(3, 100);
            Assert.Equal(0.0, Get(conveyor, "CurrentSpeed"));
            // CnvNullSpeed reads 1 while the belt stands.
            Assert.Equal(1, Signal(conveyor, "CnvNullSpeed"));

            // Accelerates by Acc x 0.1 s per step up to Speed; the mover moves by the speed of the step before.
            Signal(area, "QueueIdleIn", 1);
            Steps(4, 100);
            // Trace: the speed goes 0.1, 0.2, 0.2, 0.2, so it stops at 0.2, the Speed in effect
            // since none is set; the position gains 0, 0.01, 0.02 and 0.02.
            Assert.Equal(0.2, (double)Get(conveyor, "CurrentSpeed"), Digits);
            Assert.Equal(0.01 + 0.02 + 0.02, (double)Get(conveyor, "Position"), Digits);
            Assert.Equal(0.05, (double)Signal(area, "PositionOut"), Digits);

            // A sync latches the count, a written count becomes the new reference.
            Signal(area, "SyncCnvIn", 1);
            // At 0.05 m the latched count is 500, that is 10000 counts per metre here.
            Assert.Equal(500, Signal(area, "Cnt1FromEncOut"));
            Assert.Equal(1, Signal(area, "NewObjStrobeOut"));
            Signal(area, "Cnt1ToEncIn", 300);
            // Writing 300 counts (0.03 m) as the reference leaves 0.05 - 0.03 = 0.02 as the area's
            // position.
            Assert.Equal(0.02, (double)Signal(area, "PositionOut"), Digits);

            Signal(area, "WaitWobjIn", 1);
            // WaitWobjIn connects the area and DropWobjIn disconnects it, as ConnectedOut shows.
            Assert.Equal(1, Signal(area, "ConnectedOut"));
            Signal(area, "DropWobjIn", 1);
            Assert.Equal(0, Signal(area, "ConnectedOut"));

            // Stopped: decelerates by Dec x 0.1 s per step to standstill.
            Signal(conveyor, "CnvStartStopIn", 0);
            Simulator.Step(50);
            // Half a step (50 ms) at Dec 2 takes 0.1 off the 0.2 m/s.
            Assert.Equal(0.1, (double)Get(conveyor, "CurrentSpeed"), Digits);
            Simulator.Step(100);
            // A full step would take 0.2 off the remaining 0.1; the speed stops at 0 rather than
            // going below it.
            Assert.Equal(0.0, Get(conveyor, "CurrentSpeed"));
            Assert.Equal(1, Signal(conveyor, "CnvNullSpeed"));
        }

        [Fact]
        public void NamedSpeedSignalSetsTheSpeedAndALowerSpeedIsReachedByDecelerating()
        {
            // No work area to wait for: the belt starts at once.
            var conveyor = Add(Station, "PMConveyor");
            Set(conveyor, "SpeedSignal", "aoCnvSpeed");
            // Acc 1000 reaches these speeds within one 10 ms step, while Dec 1 takes only 0.01 m/s
            // off per 10 ms.
            Set(conveyor, "Acc", 1000.0);
            Set(conveyor, "Dec", 1.0);
            Simulator.Start(Station);
            Signal(conveyor, "CnvStartStopIn", 1);
            Signal(conveyor, "CnvSpeed", 0.3);
            Simulator.Step(10);
            Assert.Equal(0.3, (double)Get(conveyor, "CurrentSpeed"), Digits);

            Signal(conveyor, "CnvSpeed", 0.25);
            Simulator.Step(30);
            // 30 ms at Dec 1 takes 0.03 off: 0.3 - 0.03 = 0.27.
            Assert.Equal(0.27, (double)Get(conveyor, "CurrentSpeed"), Digits);
            Simulator.Step(30);
            // Another 0.03 would give 0.24; the ramp stops at the new target 0.25 instead.
            Assert.Equal(0.25, (double)Get(conveyor, "CurrentSpeed"), Digits);
            Assert.Equal(0, Signal(conveyor, "CnvNullSpeed"));
        }

        [Fact]
        public void OnlyDirectWorkAreasHoldTheBeltAndGetItsPosition()
        {
            var conveyor = Add(Station, "PMConveyor");
            var group = new GraphicComponentGroup();
            conveyor.GraphicComponents.Add(group);
            // Under a plain group rather than directly under the conveyor, so the conveyor does
            // not treat it as its work area.
            var nested = Add(group, "PMConveyorWorkArea");
            // This queue signal would hold the belt for a direct area; here the belt moves anyway.
            Set(nested, "QueueIdleSignal", "doQueueIdle");
            Set(conveyor, "Acc", 1000.0);
            Simulator.Start(Station);
            Signal(conveyor, "CnvStartStopIn", 1);

            Steps(2, 100);
            // The first step moves by the speed before it (0), the second by the capped 0.2 m/s
            // for 0.1 s: 0.02.
            Assert.Equal(0.02, (double)Get(conveyor, "Position"), Digits);
            Assert.Equal(0.0, Signal(nested, "PositionOut"));
        }

        [Fact]
        public void ZeroOnTheEncoderInputsOnlyPassesTheStrobeAndARestartCountsFromZero()
        {
            var conveyor = Add(Station, "PMConveyor");
            var area = Add(conveyor, "PMConveyorWorkArea");
            Set(conveyor, "Acc", 1000.0);
            Simulator.Start(Station);
            Signal(conveyor, "CnvStartStopIn", 1);
            // Positions 0, 0.02, 0.04 give a latched 400 counts, then a reference of 200 counts
            // (0.02 m) is written.
            Steps(3, 100);
            Signal(area, "SyncCnvIn", 1);
            Signal(area, "Cnt1ToEncIn", 200);

            Signal(area, "SyncCnvIn", 0);
            // Zeroes on both inputs drop the strobe, but neither the latched count nor the
            // reference is cleared.
            Signal(area, "Cnt1ToEncIn", 0);
            Assert.Equal(0, Signal(area, "NewObjStrobeOut"));
            Assert.Equal(400, Signal(area, "Cnt1FromEncOut"));
            // 0.04 - 0.02 = 0.02, so the 200-count reference still holds.
            Assert.Equal(0.02, (double)Signal(area, "PositionOut"), Digits);

            Simulator.Stop();
            Simulator.Start(Station);
            Simulator.Step(100);
            // After a restart the position starts from zero, and the reference is gone too, or
            // PositionOut would read -0.02 here.
            Assert.Equal(0.0, Get(conveyor, "Position"));
            Assert.Equal(0.0, Signal(area, "PositionOut"));
        }
    }
}
