using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// Smart component for use when modeling indexed cells.
	/// </summary>
	public class PMIndexedWorkAreaGroup : PMWorkAreaGroupBase
	{
		#region Constants

		public const string TypeName = "PMIndexedWorkAreaGroup";

		#endregion

		#region Methods

		#region Public properties
		
		/// <summary>
		/// Direct children of the given type only.
		/// </summary>
		public static SmartComponent[] GetWorkAreas(SmartComponent scWorkAreaGroup)
		{
			return ComponentHelper.FindSmartComponentByType(
				scWorkAreaGroup, PMIndexedWorkArea.TypeName).Where(m => m.Parent == scWorkAreaGroup).ToArray();
		}

		/// <summary>
		/// Full extents of an indexed work area in metres.
		/// </summary>
		public static Vector3 GetBounds(SmartComponent scWorkArea)
		{
			return (Vector3)scWorkArea.Properties["Bounds"].Value;
		}

		#endregion

		#endregion
	}
}
