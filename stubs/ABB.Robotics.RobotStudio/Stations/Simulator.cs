// Stand-in of the simulation host's API: the simulation clock that drives every code-behind of a station.
namespace ABB.Robotics.RobotStudio.Stations
{
    using System.Collections.Generic;
    using System.Linq;

    public enum SimulationState
    {
        Started,
        Paused,
        Stopped
    }

    /// <summary>
    /// Start calls OnSimulationStart on every smart component of the station, Step advances the
    /// time (milliseconds) and calls OnSimulationStep on each one whose QuerySimulationState is
    /// not NoRefresh, Stop calls OnSimulationStop.
    /// </summary>
    public static class Simulator
    {
        private static Station station;

        static Simulator()
        {
            State = SimulationState.Stopped;
        }

        /// <summary>Simulation time in milliseconds.</summary>
        public static double CurrentTime { get; private set; }

        public static SimulationState State { get; private set; }

        public static bool RecordingEnabled { get; set; }

        public static void Start(Station simulated)
        {
            station = simulated;
            CurrentTime = 0;
            State = SimulationState.Started;
            foreach (var sc in Components())
                sc.CodeBehind.OnSimulationStart(sc);
        }

        /// <summary>Advances the time by milliseconds and steps the components.</summary>
        public static void Step(double milliseconds)
        {
            var previous = CurrentTime;
            CurrentTime += milliseconds;
            foreach (var sc in Components())
                if (sc.CodeBehind.QuerySimulationState(sc) != SimulationActorState.NoRefresh)
                    sc.CodeBehind.OnSimulationStep(sc, CurrentTime, previous);
        }

        public static void Stop()
        {
            foreach (var sc in Components())
                sc.CodeBehind.OnSimulationStop(sc);
            State = SimulationState.Stopped;
        }

        /// <summary>The smart components with a code-behind, parents before children, taken before any is called.</summary>
        private static List<SmartComponent> Components()
        {
            var all = new List<SmartComponent>();
            Collect(station, all);
            return all;
        }

        private static void Collect(IHasGraphicComponents owner, List<SmartComponent> all)
        {
            foreach (var gc in owner.GraphicComponents)
            {
                var sc = gc as SmartComponent;
                if (sc != null && sc.CodeBehind != null)
                    all.Add(sc);
                if (gc is IHasGraphicComponents)
                    Collect((IHasGraphicComponents)gc, all);
            }
        }
    }
}
