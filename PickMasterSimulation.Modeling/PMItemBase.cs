/*
 * Base code-behind for items. It clears the component's state cache at each simulation start and
 * always reports itself runnable. Static helpers read and write the item's properties with typed
 * casts. A placed flag lives in the state cache and is created as false on first access, so every
 * item reads as unplaced at the start of a run.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
    public abstract class PMItemBase : SmartComponentCodeBehind
    {
        public override void OnSimulationStart(ABB.Robotics.RobotStudio.Stations.SmartComponent scItemBase)
        {
            ResetStateCache(scItemBase);
        }

        /// <summary>
        /// Runnable is returned whatever the item's properties hold.
        /// </summary>
        public override SimulationActorState QuerySimulationState(SmartComponent scItemBase)
        {
            return SimulationActorState.Runnable;
        }

        //PROPERTY API

        public static Vector3 GetGripLocation(SmartComponent scItemBase)
        {
            // Each property getter casts directly, so a property holding another type throws
            // InvalidCastException.
            return (Vector3)scItemBase.Properties["GripLocation"].Value;
        }

        public static Vector3 GetGripOrientation(SmartComponent scItemBase)
        {
            return (Vector3)scItemBase.Properties["GripOrientation"].Value;
        }

        public static string GetId(SmartComponent scItemBase)
        {
            return (string)scItemBase.Properties["Id"].Value;
        }

        /// <summary>
        /// Detect, Assembled and IgnoreOrientation have getters only here; of the flags, only
        /// Accepted has a setter.
        /// </summary>
        public static bool Detect(SmartComponent scItemBase)
        {
            return (bool)scItemBase.Properties["Detect"].Value;
        }

        public static bool Assembled(SmartComponent scItemBase)
        {
            return (bool)scItemBase.Properties["Assembled"].Value;
        }

        public static bool IgnoreOrientation(SmartComponent scItemBase)
        {
            return (bool)scItemBase.Properties["IgnoreOrientation"].Value;
        }

        public static bool Accepted(SmartComponent scItemBase)
        {
            return (bool)scItemBase.Properties["Accepted"].Value;
        }

        public static void SetAccepted(SmartComponent scItemBase, bool accepted)
        {
            scItemBase.Properties["Accepted"].Value = accepted;
        }

        public static void SetGripLocation(SmartComponent scItemBase, Vector3 location)
        {
            scItemBase.Properties["GripLocation"].Value = location;
        }

        public static void SetGripOrientation(SmartComponent scItemBase, Vector3 orientation)
        {
            scItemBase.Properties["GripOrientation"].Value = orientation;
        }

        public static void SetId(SmartComponent scItemBase, string id)
        {
            scItemBase.Properties["Id"].Value = id;
        }

        public static bool IsPlaced(SmartComponent scItemBase)
        {
            // A missing entry is created as false, so reading before any SetPlaced gives false.
            if (!scItemBase.StateCache.ContainsKey("IsPlaced"))
            {
                scItemBase.StateCache.Add("IsPlaced", false);
            }
            return (bool)scItemBase.StateCache["IsPlaced"];
        }

        public static void SetPlaced(SmartComponent scItemBase, bool isPlaced)
        {
            // Creates the entry first, just as IsPlaced does, before the indexer write.
            if (!scItemBase.StateCache.ContainsKey("IsPlaced"))
            {
                scItemBase.StateCache.Add("IsPlaced", false);
            }
            scItemBase.StateCache["IsPlaced"] = isPlaced;
        }

        //PRIVATE

        private static void ResetStateCache(SmartComponent scItemBase)
        {
            // Removes every entry, including IsPlaced and any other key stored on this item.
            scItemBase.StateCache.Clear();
        }
    }
}
