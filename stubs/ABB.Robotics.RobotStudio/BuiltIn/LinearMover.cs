// Stand-in of the simulation host's API: its built-in component that moves an object along a line.
namespace RobotStudio.Services.Modeling.BuiltIn
{
    using System;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;

    /// <summary>
    /// While Execute is 1, moves its Object along Direction (in the object's parent frame) by
    /// Speed (metres per second) times the step time.
    /// </summary>
    public class LinearMover : SmartComponentCodeBehind
    {
        public override void OnSimulationStep(SmartComponent component, double simulationTime, double previousTime)
        {
            var target = component.Properties["Object"].Value as GraphicComponent;
            if (target == null || Convert.ToInt32(component.IOSignals["Execute"].Value) != 1)
                return;
            var direction = (Vector3)component.Properties["Direction"].Value;
            var length = direction.Length();
            if (length == 0)
                return;
            var distance = (double)component.Properties["Speed"].Value * (simulationTime - previousTime) * 0.001;
            var m = target.Transform.Matrix;
            m.Translation = m.Translation + direction * (distance / length);
            target.Transform.Matrix = m;
        }

        public override SimulationActorState QuerySimulationState(SmartComponent component)
        {
            return SimulationActorState.Active;
        }
    }
}
