using System;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;
using System.Drawing;

using PickMasterPP.Common;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// Simulation behavior that sends series of predefined positions of products at physical position.
	/// </summary>
	public class PMPredefined : PMPositionSourceBase
	{
		#region Constants
		/// <summary>
		/// the type name of <see cref="PMPredefined"/>
		/// </summary>
		public const string TypeName = "PMPredefined";

		/// <summary>
		/// the signal name from PLC
		/// </summary>
		public const string PosGenIn = "PosGenIn";
		#endregion

		#region Overrides
		/// <summary>
		/// Called when the simulation is started.
		/// </summary>
		public override void OnSimulationStart( SmartComponent scPredefined )
		{
			// SensorTime of -1.0 means no flash is pending; OriginalColor is cached only when a
			// PlaneSensor is set.
			base.OnSimulationStart(scPredefined);
			scPredefined.StateCache.Add( "SensorTime", -1.0 );
			if (scPredefined.Properties["PlaneSensor"].Value != null)
				scPredefined.StateCache.Add("OriginalColor", (scPredefined.Properties["PlaneSensor"].Value as SmartComponent).Color);
		}

		/// <summary>
		/// Called when the simulation is stopped.
		/// </summary>
		public override void OnSimulationStop(SmartComponent scPredefined)
		{
			// Restores the sensor plate color in case the run stops during the 100 time-unit
			// flash.
			base.OnSimulationStop(scPredefined);
			if (scPredefined.Properties["PlaneSensor"].Value != null)
				(scPredefined.Properties["PlaneSensor"].Value as SmartComponent).Color = (Color)scPredefined.StateCache["OriginalColor"];
		}

		/// <summary>
		/// Called when the simulation's status is changed.
		/// </summary>
		/// <param name="scPredefined">
		/// the instance of <see cref="PMPredefined"/>
		/// </param>
		/// <param name="simulationTime"></param>
		/// <seealso cref="PMPredefined"/>
		public override void OnSimulationStep(SmartComponent scPredefined, double simulationTime, double previousTime)
		{
			// The flash ends on the first step more than 100 time units after PosGenIn rose, and
			// the timer is then reset so it is restored only once.
			double sensorTime = (double)scPredefined.StateCache["SensorTime"];
			if (sensorTime > 0 && (simulationTime - sensorTime) > PlaneSensorBlinkTime && scPredefined.Properties["PlaneSensor"].Value != null)
			{
				(scPredefined.Properties["PlaneSensor"].Value as SmartComponent).Color = (Color)scPredefined.StateCache["OriginalColor"];
				scPredefined.StateCache["SensorTime"] = -1.0;
			}
		}

		/// <summary>
		/// Calls when the value of I/O value is chanaged
		/// </summary>
		/// <param name="scPredefined">
		/// the instance of <see cref="PMPredefined"/>
		/// </param>
		/// <param name="changedSignal"></param>
		public override void OnIOSignalValueChanged(SmartComponent scPredefined, IOSignal changedSignal)
		{
			base.OnIOSignalValueChanged(scPredefined, changedSignal);
			// Only a rising, non-zero PosGenIn starts a flash; a falling signal leaves the timer
			// alone.
			if (changedSignal.Name == PosGenIn)
			{
				// check if the signal is set
				if (Convert.ToInt32(changedSignal.Value) > 0)
				{
					// An empty StateCache means OnSimulationStart has not run, so the SensorTime
					// entry does not exist yet.
					if (scPredefined.StateCache.Count == 0)
						return;

					scPredefined.StateCache["SensorTime"] = Simulator.CurrentTime;
					if (scPredefined.Properties["PlaneSensor"].Value != null)
						(scPredefined.Properties["PlaneSensor"].Value as SmartComponent).Color = Color.Green;
				}
			}
		}
		#endregion
	}
}
