/*
 * Controls when indexed work items are generated for a work area. OnSimulationStart clears the
 * component's graphics and seeds three StateCache entries, and input signal changes then arm
 * generation. The first time QueueIdleIn goes to 1, generation is scheduled for the current time.
 * Each time PosAvailIn goes to 0, the indexed items are deleted and the next generation is
 * scheduled FlowDelay later. Each simulation step pulses GenerateItemsOut once an armed time has
 * been reached, then disarms; the static accessors read and write signal and work object names
 * kept as string properties.
 */
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// SmartComponent that generates and removes indexed work items.
	/// </summary>
	public class PMIndexedWorkArea : PMWorkAreaBase
	{
		#region Constants

		public const string TypeName = "PMIndexedWorkArea";
		public const string QueueIdleIn = "QueueIdleIn";
		public const string PosAvailIn = "PosAvailIn";
		public const string GenerateItemsIn = "GenerateItemsIn";
		public const string GenerateItemsOut = "GenerateItemsOut";
		public const string FlowDelayProperty = "FlowDelay";

		#endregion

		#region Methods

		public override void OnSimulationStart(SmartComponent scWorkAreaBase)
		{
			// Make sure the graphical component group is empty
			// in case the user accidentally modeled in this group.
			base.OnSimulationStart(scWorkAreaBase);

			scWorkAreaBase.GraphicComponents.Clear();

			// NextItemTime of -1 with GenerateActivated false means nothing is generated until an
			// input signal arms it.
			scWorkAreaBase.StateCache.Add("NextItemTime", -1.0);
			scWorkAreaBase.StateCache.Add("GenerateActivated", false);
			scWorkAreaBase.StateCache.Add("FirstGenerated", false);
		}

		public override void OnIOSignalValueChanged(SmartComponent scWorkArea, IOSignal changedSignal)
		{
			switch (changedSignal.Name)
			{
				case QueueIdleIn:
					// FirstGenerated makes this one-shot, so later QueueIdleIn rises are ignored
					// for the rest of the run.
					if (Convert.ToInt32(changedSignal.Value) == 1 && // Queue Idle start
						((bool)scWorkArea.StateCache["FirstGenerated"] == false)) // Only generate the first one
					{
						scWorkArea.StateCache["FirstGenerated"] = true;
						scWorkArea.StateCache["GenerateActivated"] = true;
						scWorkArea.StateCache["NextItemTime"] = Simulator.CurrentTime;
					}
					break;

				case PosAvailIn:
					if (Convert.ToInt32(changedSignal.Value) == 0) // Position no longer available
					{
						ComponentHelper.DeleteIndexedItems(scWorkArea);

						scWorkArea.StateCache["GenerateActivated"] = true;
						// FlowDelay is parsed from its string form; e.g. current time 2.0 and
						// FlowDelay 0.5 schedule generation at 2.5.
						scWorkArea.StateCache["NextItemTime"] =
							Simulator.CurrentTime + Double.Parse(scWorkArea.Properties[FlowDelayProperty].Value.ToString());
					}
					break;
			}
		}

		public override void OnSimulationStep(SmartComponent scWorkArea, double simulationTime, double previousTime)
		{
			bool generateActivated = (bool)scWorkArea.StateCache["GenerateActivated"];
			double nextGenTime = (double)scWorkArea.StateCache["NextItemTime"];

			// The pulse fires on the first step at or after the scheduled time, and clearing
			// GenerateActivated limits it to one pulse per arming.
			if (generateActivated && nextGenTime <= Simulator.CurrentTime)
			{
				scWorkArea.StateCache["GenerateActivated"] = false;
				scWorkArea.IOSignals[GenerateItemsOut].Pulse();
			}
		}

		public static string GetQueueIdleSignal(SmartComponent scWorkArea)
		{
			return (string)scWorkArea.Properties["QueueIdleSignal"].Value;
		}

		public static string GetPosAvailSignal(SmartComponent scWorkArea)
		{
			return (string)scWorkArea.Properties["PosAvailSignal"].Value;
		}

		public static string GetStrobeSignal(SmartComponent scWorkArea)
		{
			return (string)scWorkArea.Properties["StrobeSignal"].Value;
		}

		public static string GetWorkObject(SmartComponent scWorkArea)
		{
			return (string)scWorkArea.Properties["WorkObject"].Value;
		}

		public static void SetQueueIdleSignal(SmartComponent scWorkArea, string signalName)
		{
			scWorkArea.Properties["QueueIdleSignal"].Value = signalName;
		}

		public static void SetPosAvailSignal(SmartComponent scWorkArea, string signalName)
		{
			scWorkArea.Properties["PosAvailSignal"].Value = signalName;
		}

		public static void SetStrobeSignal(SmartComponent scWorkArea, string signalName)
		{
			scWorkArea.Properties["StrobeSignal"].Value = signalName;
		}

		public static void SetWorkObject(SmartComponent scWorkArea, string workObject)
		{
			scWorkArea.Properties["WorkObject"].Value = workObject;
		}

		#endregion
	}
}
