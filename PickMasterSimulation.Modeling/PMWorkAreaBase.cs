/*
 * Abstract base for work areas. It clears the component's state cache when a simulation starts and
 * when it stops, and it drives NewObjStrobeOut to 0 at start. It always reports itself runnable.
 * Static helpers read and write string properties and map the WorkAreaType text to an enum. A
 * derived class that stores state must call base.OnSimulationStart before adding cache entries, as
 * PMConveyorWorkArea does.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace PickMasterSimulation.Modeling
{
    public abstract class PMWorkAreaBase : SmartComponentCodeBehind
    {
        /// <summary>
        /// Invalid is the first member, so default(WorkAreaType) is Invalid.
        /// </summary>
        public enum WorkAreaType
        {
            Invalid,
            Pick,
            Place
        }

        /// <summary>
        /// Signal names shared with derived work areas; PMConveyorWorkArea drives NewObjStrobeOut
        /// from SyncCnvIn.
        /// </summary>
        public const string NewObjStrobe = "NewObjStrobeOut";
        public const string SyncCnv = "SyncCnvIn";

        public override void OnSimulationStart(ABB.Robotics.RobotStudio.Stations.SmartComponent scWorkAreaBase)
        {
            ResetStateCache(scWorkAreaBase);
            // Starts every run with the strobe low.
            scWorkAreaBase.IOSignals[NewObjStrobe].Value = 0;
        }

        public override void OnSimulationStop(ABB.Robotics.RobotStudio.Stations.SmartComponent scWorkAreaBase)
        {
            // Clearing on stop drops all values from the run, so nothing stored then is visible
            // when the next run begins.
            ResetStateCache(scWorkAreaBase);
        }

        public override SimulationActorState QuerySimulationState(SmartComponent scWorkAreaBase)
        {
            return SimulationActorState.Runnable;
        }

        //PROPERTY API

        public static string GetPositionGeneratorSignal(SmartComponent scWorkAreaBase)
        {
            return (string)scWorkAreaBase.Properties["PositionGeneratorSignal"].Value;
        }

        public static string GetPositionSource(SmartComponent scWorkAreaBase)
        {
            return (string)scWorkAreaBase.Properties["PositionSource"].Value;
        }

        public static string GetSystemId(SmartComponent scWorkAreaBase)
        {
            return (string)scWorkAreaBase.Properties["SystemId"].Value;
        }

        public static string GetTrigVisionSignal(SmartComponent scWorkAreaBase)
        {
            return (string)scWorkAreaBase.Properties["TrigVisionSignal"].Value;
        }

        public static WorkAreaType GetWorkAreaType(SmartComponent scWorkAreaBase)
        {
            // The match is exact and case-sensitive. Any other text, including null, maps to
            // Invalid.
            switch ((string)scWorkAreaBase.Properties["WorkAreaType"].Value)
            {
                case "Pick":
                    return WorkAreaType.Pick;
                case "Place":
                    return WorkAreaType.Place;
                default:
                    return WorkAreaType.Invalid;
            }
        }

        public static void SetPositionGeneratorSignal(SmartComponent scWorkAreaBase, string signalName)
        {
            scWorkAreaBase.Properties["PositionGeneratorSignal"].Value = signalName;
        }

        public static void SetPositionSource(SmartComponent scWorkAreaBase, string positionSource)
        {
            scWorkAreaBase.Properties["PositionSource"].Value = positionSource;
        }

        public static void SetSystemId(SmartComponent scWorkAreaBase, string systemId)
        {
            scWorkAreaBase.Properties["SystemId"].Value = systemId;
        }

        public static void SetTrigVisionSignal(SmartComponent scWorkAreaBase, string signalName)
        {
            scWorkAreaBase.Properties["TrigVisionSignal"].Value = signalName;
        }

        public static void SetWorkAreaType(SmartComponent scWorkAreaBase, WorkAreaType waType)
        {
            // Writes the enum name, so Pick and Place read back unchanged. Invalid writes
            // "Invalid", which GetWorkAreaType maps back to Invalid.
            scWorkAreaBase.Properties["WorkAreaType"].Value = waType.ToString();
        }

        //PRIVATE

        private void ResetStateCache(SmartComponent scWorkAreaBase)
        {
            // Unlike the static helpers, this is an instance method, so only this class's
            // overrides call it.
            scWorkAreaBase.StateCache.Clear();
        }

    }
}
