using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

using PickMasterPP.Common;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// Simulation behavior that takes Vision System Simluation.
	/// </summary>
	public class PMVision : PMPositionSourceBase
	{
		#region  Constants
		/// <summary>
		/// the type name of <see cref="PMVision"/>
		/// </summary>
		public const string TypeName = "PMVision";
		/// <summary>
		/// the signal names of input from PLC
		/// </summary>
		public const string TrigVision = "TrigVisionIn";
		#endregion

		#region Overrides
		/// <summary>
		/// Called when the simulation is started.
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		public override void OnSimulationStart( SmartComponent scVision )
		{
			base.OnSimulationStart(scVision);
			// The -1.0 entries mean "not pending"; the step handler only acts on times greater
			// than zero, so a trigger at exactly time 0 is never timed out.
			scVision.StateCache.Add( "PictureTakenTime", -1.0 );
			scVision.StateCache.Add( "SpotLightTime", -1.0 );
			scVision.StateCache.Add("SensorTime", -1.0);
			// OriginalColor is cached only when a PlaneSensor is set, and every later restore
			// reads it under the same check.
			if (scVision.Properties["PlaneSensor"].Value != null)
				scVision.StateCache.Add("OriginalColor", (scVision.Properties["PlaneSensor"].Value as SmartComponent).Color);
		}

		/// <summary>
		/// Called when the simulation is stopped.
		/// </summary>
		public override void OnSimulationStop(SmartComponent scVision)
		{
			// Restores the lamp and plate so a run that stops within the 100 time-unit flash does
			// not leave them green.
			base.OnSimulationStop(scVision);
			if (scVision.Properties["SpotLight"].Value != null)
				((Light)(scVision.Properties["SpotLight"].Value)).Color = Color.White;
			if (scVision.Properties["PlaneSensor"].Value != null)
				(scVision.Properties["PlaneSensor"].Value as SmartComponent).Color = (Color)scVision.StateCache["OriginalColor"];
		}

		/// <summary>
		/// Called when the simulation's status is changed.
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="simulationTime"></param>
		public override async void OnSimulationStep(SmartComponent scVision, double simulationTime, double previousTime)
		{
			// Each flash lasts just over 100 time units after its trigger and is then cleared back
			// to -1.0 so it is restored only once.
			double spotLightTime = (double)scVision.StateCache["SpotLightTime"];
			if (spotLightTime > 0 && (simulationTime - spotLightTime) > SpotLightBlinkTime && scVision.Properties["SpotLight"].Value != null)
			{
				((Light)(scVision.Properties["SpotLight"].Value)).Color = Color.White;
				scVision.StateCache["SpotLightTime"] = -1.0;
			}

			double sensorTime = (double)scVision.StateCache["SensorTime"];
			if (sensorTime > 0 && (simulationTime - sensorTime) > PlaneSensorBlinkTime && scVision.Properties["PlaneSensor"].Value != null)
			{
				(scVision.Properties["PlaneSensor"].Value as SmartComponent).Color = (Color)scVision.StateCache["OriginalColor"];
				scVision.StateCache["SensorTime"] = -1.0;
			}

			// A negative PictureTakenTime means no picture is waiting for its positions.
			double picTime = (double)scVision.StateCache["PictureTakenTime"];
			if (picTime < 0)
				return;

			// Positions go out once PositionDelay has passed since the picture, e.g. delay 50 and
			// picture at 200 sends on the first step at or after 250.
			if (GetPositionDelay(scVision) > (simulationTime - picTime))
				return;

			// This handler is async void, so the step returns at the first await; SendPositions
			// handles a failed send itself.
			await SendPositions(scVision, simulationTime, picTime);
		}
		/// <summary>
		/// Calls when the value of property's IO signal is changed
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="changedSignal"></param>
		public override async void OnIOSignalValueChanged(SmartComponent scVision, IOSignal changedSignal)
		{
			// Both signals are checked in one pass, so this component reacts to TrigVisionIn and
			// PosGenIn alike.
			base.OnIOSignalValueChanged(scVision, changedSignal);
			if (changedSignal.Name == TrigVision)
			{
				// check if the signal is set
				if (Convert.ToInt32(changedSignal.Value) > 0)
				{
					// take the picture
					if (scVision.StateCache.Count == 0)
						return;

					// Both the picture and lamp timers start from the same trigger time.
					double timer = Simulator.CurrentTime;
					scVision.StateCache["PictureTakenTime"] = timer;
					scVision.StateCache["SpotLightTime"] = timer;

					// record and queue products in vision window
					List<SmartComponent> productsInView = new List<SmartComponent>(ComponentHelper.RegisterVisionItems(scVision));
					((Queue)scVision.StateCache[ItemQueue]).Enqueue(productsInView.ToArray());
					// for debugging:
					int inView = productsInView.Count;

					// The lamp turns green for the flash and is set back to white by the step
					// handler or at stop.
					if (scVision.Properties["SpotLight"].Value != null)
						((Light)(scVision.Properties["SpotLight"].Value)).Color = Color.Green;

					// With no delay the positions go out at once instead of waiting for the next
					// step.
					if (GetPositionDelay(scVision) == 0.0)
						await SendPositions(scVision, timer, timer);
				}
			}
			if (changedSignal.Name == "PosGenIn") 
			{
				// check if the signal is set
				if (Convert.ToInt32(changedSignal.Value) > 0)
				{
					// An empty StateCache means OnSimulationStart has not filled it, so the timers
					// it would index are absent.
					if (scVision.StateCache.Count == 0)
						return;

					scVision.StateCache["SensorTime"] = Simulator.CurrentTime;
					if (scVision.Properties["PlaneSensor"].Value != null)
						(scVision.Properties["PlaneSensor"].Value as SmartComponent).Color = Color.Green;
				}
			}
		}

		/// <summary>
		/// Gets the delay time between the spot light and the signal sending time
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <returns>
		/// the delay time
		/// </returns>
		public static double GetPositionDelay( SmartComponent scVision )
		{
			// These getters cast the stored property values directly, so each property must hold a
			// value of the cast type.
			return (double)scVision.Properties["PositionDelay"].Value;
		}

		/// <summary>
		/// Gets the end position of the Vision Window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <returns>
		/// the end position
		/// </returns>
		public static double GetWindowEnd( SmartComponent scVision )
		{
			return (double)scVision.Properties["Exit"].Value;
		}

		/// <summary>
		/// Gets the start position of the Vision window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <returns>
		/// the start position
		/// </returns>
		public static double GetWindowStart( SmartComponent scVision )
		{
			return (double)scVision.Properties["Entry"].Value;
		}

		/// <summary>
		/// Gets the left position of Vision Window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <returns>
		/// the left position
		/// </returns>
		public static double GetWindowLeft(SmartComponent scVision)
		{
			return (double)scVision.Properties["Left"].Value;
		}

		/// <summary>
		/// Gets tht right position of Vision window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <returns>
		/// the right position
		/// </returns>
		public static double GetWindowRight(SmartComponent scVision)
		{
			return (double)scVision.Properties["Right"].Value;
		}


		/// <summary>
		/// Whether need to limit visiion width
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <returns>
		/// the LimitVisionWidth properties value
		/// </returns>
		public static bool LimitVisionWidth(SmartComponent scVision)
		{
			return (bool)scVision.Properties["LimitVisionWidth"].Value;
		}

		/// <summary>
		/// Sets the delay time of spot light
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="delayTime"></param>
		public static void SetPositionDelay( SmartComponent scVision, double delayTime )
		{
			scVision.Properties["PositionDelay"].Value = delayTime;
		}

		/// <summary>
		/// Sets the end offset position of the vision window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="endOffset"></param>
		public static void SetWindowEnd( SmartComponent scVision, double endOffset )
		{
			scVision.Properties["Exit"].Value = endOffset;
		}

		/// <summary>
		/// Sets the start offset position of the vision window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="startOffset"></param>
		public static void SetWindowStart( SmartComponent scVision, double startOffset )
		{
			scVision.Properties["Entry"].Value = startOffset;
		}

		/// <summary>
		/// Sets the left position of Vision Window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="leftOffset"></param>
		public static void SetWindowLeft(SmartComponent scVision, double leftOffset)
		{
			scVision.Properties["Left"].Value = leftOffset;
		}

		/// <summary>
		/// Sets the right position of Vision Window
		/// </summary>
		/// <param name="scVision">
		/// the instance of <see cref="PMVision"/>
		/// </param>
		/// <param name="rightOffset"></param>
		public static void SetWindowRight(SmartComponent scVision, double rightOffset)
		{
			scVision.Properties["Right"].Value = rightOffset;
		}
		#endregion
		#region Private_Methods
		/// <summary>
		/// Each call takes one queued scene, oldest first, so every trigger yields one send in
		/// trigger order; the picture timer stays set while scenes wait.
		/// </summary>
		private static async Task SendPositions( SmartComponent scVision, double simulationTime, double picTime )
		{
			// retrieving the subscene from the Queue
			Queue sceneQueue = (Queue)scVision.StateCache[ItemQueue];
			if (sceneQueue.Count == 0)
				return;
			// An entry that is not a SmartComponent array is dropped without sending, but the
			// picture timer stays set.
			SmartComponent[] subScene = sceneQueue.Dequeue() as SmartComponent[];
			if (subScene == null)
				return;

			// send signals; a failed send is logged by PMHelper and the simulation goes on
			try
			{
				await ComponentHelper.SendScene(scVision, subScene);
			}
			catch (WebException)
			{
			}

			// reset timer once no scene waits; a scene queued behind this one goes on the next step
			if (sceneQueue.Count == 0)
				scVision.StateCache["PictureTakenTime"] = -1.0;
		}
		#endregion
	}
}
