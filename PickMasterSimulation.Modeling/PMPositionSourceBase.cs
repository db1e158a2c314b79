using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// Base class for position source smart components.
	/// </summary>
	public abstract class PMPositionSourceBase:SmartComponentCodeBehind
	{
		#region Constants

		public const string StrobePosGen = "PosGenOut";
		public const string Strobe = "StrobeOut";
		public const string ConveyorPosition = "ConveyorPosition";
		protected const string ItemQueue = "ItemQueue";

		/// <summary>
		/// The minimum pulse time requirement for the strobe in milliseconds.
		/// </summary>
		private const double SignalPulseTime = 50;

		protected const double SpotLightBlinkTime = 100;
		protected const double PlaneSensorBlinkTime = 100;

		#endregion

		#region Enums

		public enum TriggerType
		{
			Invalid,
			IO, // Generate based on IO signals
			Distance // Generate based a conveyor distance trigger
		}

		#endregion

		#region Methods

		#region SmartComponentCodeBehind overrides

		/// <summary>
		/// Occurs when an I/O signal value has been changed.
		/// </summary>
		/// <param name="scPositionSource">The smart component.</param>
		/// <param name="changedSignal">The changed I/O signal.</param>
		public override void OnIOSignalValueChanged(SmartComponent scPositionSource, IOSignal changedSignal)
		{

		}

		/// <summary>
		/// Occurs when a property value has been changed.
		/// </summary>
		/// <param name="scPositionSource">The smart component.</param>
		/// <param name="changedProperty">The changed property.</param>
		/// <param name="oldValue">The old value of the property.</param>
		public override void OnPropertyValueChanged(SmartComponent scPositionSource, DynamicProperty changedProperty, Object oldValue)
		{
			// An empty cache means the simulation has not started; property edits made in design
			// time must not pulse signals.
			if (scPositionSource.StateCache.Count == 0)
				return;

			if (changedProperty.Name == ConveyorPosition)
			{
				double currentPos = (double)changedProperty.Value;
				double lastPos = (double)scPositionSource.StateCache["LastConveyorPosition"];

				// The first reading after the conveyor's -1 sentinel is the baseline; it triggers nothing
				if (lastPos < 0.0)
				{
					scPositionSource.StateCache["LastConveyorPosition"] = currentPos;
					return;
				}

				// Check that the conveyor has moved past the trigger distance
				if ((currentPos - lastPos) < GetTriggerDistance(scPositionSource))
				{
					if (Simulator.CurrentTime - (double)scPositionSource.StateCache["PulseTime"] >= SignalPulseTime)
						scPositionSource.IOSignals[StrobePosGen].Value = 0;
					return;
				}

				// On reaching the distance the strobe is raised and the baseline moves to the
				// current position. Example: distance 200 from 0 triggers at 200 or more, then
				// next at 400 or more.
				scPositionSource.IOSignals[StrobePosGen].Value = 1;
				scPositionSource.StateCache["PulseTime"] = Simulator.CurrentTime;

				scPositionSource.StateCache["LastConveyorPosition"] = currentPos;
			}
		}

		/// <summary>
		/// Occurs when the simulation starts.
		/// </summary>
		/// <param name="scPositionSource">The smart component.</param>
		public override void OnSimulationStart(SmartComponent scPositionSource)
		{
			ResetStateCache(scPositionSource);

			// Reads the conveyor position when the run starts, which may still be the conveyor's
			// -1 sentinel.
			scPositionSource.StateCache.Add("LastConveyorPosition", GetConveyorPosition(scPositionSource));
			scPositionSource.StateCache.Add("PulseTime", 0.0);

			// Reset output signals
			scPositionSource.IOSignals[StrobePosGen].Value = 0;
			scPositionSource.IOSignals[Strobe].Value = 0;

			scPositionSource.StateCache.Add(ItemQueue, new System.Collections.Queue());
		}


		public override SimulationActorState QuerySimulationState(SmartComponent scPositionSource)
		{
			return SimulationActorState.Active;
		}

		#endregion

		#region Public properties

		public static string GetId(SmartComponent scPositionSource)
		{
			return (string)scPositionSource.Properties["Id"].Value;
		}

		public static double GetTriggerDistance(SmartComponent scPositionSource)
		{
			return (double)scPositionSource.Properties["TriggerDistance"].Value;
		}

		public static TriggerType GetTriggerType(SmartComponent scPositionSource)
		{
			// Any unmatched string, including the Invalid name written by SetTriggerType, maps to
			// Invalid.
			switch ((string)scPositionSource.Properties["TriggerType"].Value)
			{
				case "IO":
					return TriggerType.IO;

				case "Distance":
					return TriggerType.Distance;
			}

			return TriggerType.Invalid;
		}

		public static void SetId(SmartComponent scPositionSource, string id)
		{
			scPositionSource.Properties["Id"].Value = id;
		}

		public static void SetTriggerDistance(SmartComponent scPositionSource, double distance)
		{
			scPositionSource.Properties["TriggerDistance"].Value = distance;
		}

		public static void SetTriggerType(SmartComponent scPositionSource, TriggerType type)
		{
			scPositionSource.Properties["TriggerType"].Value = type.ToString();
		}

		#endregion

		#region Utility methods

		private double GetConveyorPosition(SmartComponent scPositionSource)
		{
			return (double)scPositionSource.Properties[ConveyorPosition].Value;
		}

		private static void ResetStateCache(SmartComponent scPositionSource)
		{
			scPositionSource.StateCache.Clear();
		}

		#endregion

		#endregion
	}
}
