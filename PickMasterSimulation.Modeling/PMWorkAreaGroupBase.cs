/*
 * Shared static accessors for work-area group components, reading the calibration location and
 * orientation stored as Vector3 properties named CalibrationLocation and CalibrationOrientation.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// Base class for the work area groups.
	/// </summary>
	public abstract class PMWorkAreaGroupBase : SmartComponentCodeBehind
	{
		#region Methods

		public static Vector3 GetCalibrationLocation(SmartComponent scWorkAreaGroup)
		{
			return (Vector3)scWorkAreaGroup.Properties["CalibrationLocation"].Value;
		}

		public static Vector3 GetCalibrationOrientation(SmartComponent scWorkAreaGroup)
		{
			return (Vector3)scWorkAreaGroup.Properties["CalibrationOrientation"].Value;
		}

		#endregion
	}
}
