/*
 * Gives simulation tests a fresh Station per instance plus static helpers that create smart
 * components from library definitions, read and write their properties and I/O signals, advance
 * the shared Simulator by fixed steps and capture console output. Dispose stops the Simulator if a
 * test left it running, so the next test starts from a stopped simulation.
 */
namespace PickMaster.Tests.Simulation
{
    using System;
    using System.IO;
    using ABB.Robotics.RobotStudio.Stations;

    /// <summary>Builds stations from the component definitions and stops the simulator after each test.</summary>
    public abstract class Cell : IDisposable
    {
        protected readonly Station Station = new Station();

        /// <summary>
        /// Names the component after its definition when no name is given, then attaches it under
        /// the parent before returning it.
        /// </summary>
        protected static SmartComponent Add(IHasGraphicComponents parent, string definition, string name = null)
        {
            var sc = ComponentLibrary.Create(definition);
            sc.Name = name ?? definition;
            parent.GraphicComponents.Add(sc);
            return sc;
        }

        protected static void Set(SmartComponent sc, string property, object value)
        {
            sc.Properties[property].Value = value;
        }

        protected static object Get(SmartComponent sc, string property)
        {
            return sc.Properties[property].Value;
        }

        protected static object Signal(SmartComponent sc, string signal)
        {
            return sc.IOSignals[signal].Value;
        }

        protected static void Signal(SmartComponent sc, string signal, object value)
        {
            sc.IOSignals[signal].Value = value;
        }

        /// <summary>
        /// Advances the simulation count times by the given milliseconds each; a count of zero or
        /// less does nothing.
        /// </summary>
        protected static void Steps(int count, double milliseconds)
        {
            for (int i = 0; i < count; i++)
                Simulator.Step(milliseconds);
        }

        /// <summary>What the host's logger printed while the action ran.</summary>
        protected static string Log(Action action)
        {
            // Console.Out is restored in finally, so an exception from the action still leaves the
            // console as it was; the captured text is returned only when the action completes.
            var was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(was);
            }
            return log.ToString();
        }

        public void Dispose()
        {
            if (Simulator.State != SimulationState.Stopped)
                Simulator.Stop();
        }
    }
}
