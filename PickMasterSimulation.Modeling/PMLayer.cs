/*
 * Reads and writes two properties of a layer component: the pattern component it uses and a
 * running count of placed positions. All methods are static and take the layer component, so the
 * state lives in its Properties, not in the code-behind instance.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace PickMasterSimulation.Modeling
{
    public class PMLayer : SmartComponentCodeBehind
    {
        #region Definitions

        #region SmartComponent

        /// <summary>
        /// Name of the SmartComponent
        /// </summary>
        public const string TypeName = "PMLayer";
        #endregion
        #endregion

        #region Overrides
        #endregion

        #region Public Methods

        #region Get/Set Properties

        public static SmartComponent GetPattern(SmartComponent scLayer)
        {
            // The as cast yields null when the property holds no SmartComponent.
            return scLayer.Properties["Pattern"].Value as SmartComponent;
        }


        public static void SetPattern(SmartComponent scLayer, SmartComponent scPattern)
        {
            scLayer.Properties["Pattern"].Value = scPattern;
        }


        public static int GetPlacedPositions(SmartComponent scLayer)
        {
            return (int)scLayer.Properties["PlacedPositions"].Value;
        }

        #endregion

        #region Placed Positions

        public static void AddPlacedPosition(SmartComponent scLayer)
        {
            // Adds one by reading and then writing the property back; nothing in this class resets
            // the count, so it grows with every call until other code sets it.
            scLayer.Properties["PlacedPositions"].Value = (int)scLayer.Properties["PlacedPositions"].Value + 1;
        }

        #endregion

        #endregion
    }
}
