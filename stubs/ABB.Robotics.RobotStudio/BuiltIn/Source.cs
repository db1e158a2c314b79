// Stand-in of the simulation host's API: its built-in component that makes copies of a graphic component.
namespace RobotStudio.Services.Modeling.BuiltIn
{
    using System;
    using ABB.Robotics.RobotStudio.Stations;

    /// <summary>
    /// On each Execute of 1, copies its Source component into its Parent property's container
    /// (or beside the source when that is empty) at the source's world place, sets Copy to the
    /// copy and pulses Executed.
    /// </summary>
    public class Source : SmartComponentCodeBehind
    {
        public override void OnIOSignalValueChanged(SmartComponent component, IOSignal changedSignal)
        {
            if (changedSignal.Name != "Execute" || Convert.ToInt32(changedSignal.Value) != 1)
                return;
            var source = component.Properties["Source"].Value as GraphicComponent;
            if (source == null)
                return;
            var into = component.Properties["Parent"].Value as IHasGraphicComponents ?? source.Parent as IHasGraphicComponents;
            var copy = SmartComponent.CopyTree(source);
            into.GraphicComponents.Add(copy);
            copy.Transform.GlobalMatrix = source.Transform.GlobalMatrix;
            component.Properties["Copy"].Value = copy;
            component.IOSignals["Executed"].Pulse();
        }
    }
}
