/*
 * Pairs a smart component with an offset matrix; pick-place code treats a null Item as no match.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace PickMasterSimulation.Modeling
{
    internal struct ItemPositionInfo
    {
        #region Properties

        public SmartComponent Item { get; set; }

        public Matrix4 OffsetPosition { get; set; }

        #endregion
    }
}
