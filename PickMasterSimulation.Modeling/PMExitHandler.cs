/*
 * On a positive Execute signal, asks ComponentHelper to delete conveyor items for this handler and
 * its parent component, then raises the Count property by one. Count is set back to zero at each
 * simulation start, so it counts executions in the current run, not the number of items removed.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;

namespace PickMasterSimulation.Modeling
{
    public class PMExitHandler : SmartComponentCodeBehind
    {
        #region Definitions

        #region SmartComponent

        /// <summary>
        /// Name of the SmartComponent
        /// </summary>
        public const string TypeName = "PMExitHandler";

        #region IOSignals

        /// <summary>
        /// Name of IO signal that commands removal of conveyor items
        /// </summary>
        public const string Execute = "Execute";

        #endregion

        #endregion
        #endregion

        #region Overrides

        public override void OnIOSignalValueChanged(SmartComponent scExitHandler, IOSignal changedSignal)
        {
            // Only a change to a value above zero acts, so returning the signal to 0 does nothing
            // and each rising pulse counts once.
            if (changedSignal.Name == Execute && Convert.ToInt32(changedSignal.Value) > 0)
            {
                // The cast throws InvalidCastException if the handler's parent is not a
                // SmartComponent.
                ComponentHelper.DeleteConveyorItems(scExitHandler, (SmartComponent)scExitHandler.Parent);
                scExitHandler.Properties["Count"].Value = (int)scExitHandler.Properties["Count"].Value + 1;
            }
        }

        public override void OnSimulationStart(SmartComponent scExitHandler)
        {
            SetCount(scExitHandler, 0);
        }

        #endregion

        #region Public Methods

        #region Get/Set Properties

        public static int GetCount(SmartComponent scExitHandler)
        {
            return (int)scExitHandler.Properties["Count"].Value;
        }

        public static ProjectObject GetSensedObject(SmartComponent scExitHandler)
        {
            // The as cast yields null when the property holds anything other than a ProjectObject.
            return scExitHandler.Properties["SensedObject"].Value as ProjectObject;
        }

        public static void SetCount(SmartComponent scExitHandler, int value)
        {
            scExitHandler.Properties["Count"].Value = value;
        }

        #endregion
        #endregion
    }
}
