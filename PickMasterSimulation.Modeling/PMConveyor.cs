/*
 * Drives a simulated conveyor smart component. At start it empties and realigns its motion
 * container, marks the position as uninitialised with -1, and starts the linear mover child by
 * setting its Execute signal. On every simulation step it derives the conveyor position from how
 * far the motion container has moved along X. It then passes that position to each direct
 * work-area child and ramps the current speed toward the programmed speed or toward zero. The
 * conveyor may run only once every work area reports pickware started and the start/stop input is
 * nonzero. Per-run values live in the component's StateCache, which is cleared at both start and
 * stop.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
	/// <summary>
	/// Smart component for the RapidAct conveyor.
	/// </summary>
	public class PMConveyor : PMWorkAreaGroupBase
	{
		#region Constants

		public const string TypeName = "PMConveyor";

		/// <summary>
		/// Sentinel written to Position at start; UpdatePosition compares against it exactly and
		/// treats a match as not yet initialised.
		/// </summary>
		private const double InitValue = -1.0;

		public const string CnvStartStopIn = "CnvStartStopIn";
		public const string CnvStartStopOut = "CnvStartStopOut";

		public const string MoverExecute = "Execute";

		public const string Position = "Position";
		public const string ProgrammedSpeed = "Speed";
		public const string CurrentSpeed = "CurrentSpeed";
		public const string CurrentNullSpeed = "CnvNullSpeed";
		public const string ProgrammedAcc = "Acc";
		public const string ProgrammedDec = "Dec";

		#endregion

		#region Methods

		#region SmartComponentCodeBehind overrides

		public override void OnSimulationStart(SmartComponent scConveyor)
		{
			// Clearing first means the Add calls below start from an empty cache rather than from
			// values left by an earlier run.
			ResetStateCache(scConveyor);

			// Requires a direct child group named MotionContainer; with none, the null result
			// would throw on the next line.
			GraphicComponentGroup motionContainer = (GraphicComponentGroup)GetMotionContainer(scConveyor);
			// Make sure the motion container is clean
			motionContainer.GraphicComponents.Clear();
			// Force the motion container to the location of the smart component
			motionContainer.Transform.GlobalMatrix = scConveyor.Transform.GlobalMatrix;

			// Negative because this is filled in the first simulation step
			SetPosition(scConveyor, InitValue);

			// These keys must exist before the first step, because OnSimulationStep,
			// UpdatePosition and QuerySimulationState read them by key.
			scConveyor.StateCache.Add("Running", true);
			scConveyor.StateCache.Add("MoverLastPosition", 0.0);
			scConveyor.StateCache.Add("PickwareStarted", false);

			// Start mover
			GetMover(scConveyor).IOSignals[MoverExecute].Value = 1;
		}

		public override void OnSimulationStep(SmartComponent scConveyor, double simulationTime, double previousTime)
		{
			// Position is updated before it is reported, so work areas receive this step's value
			// rather than the previous one.
			UpdatePosition(scConveyor);
			ReportPositionToWorkAreas(scConveyor);

			// Check if the PickwareStarted signal has been asserted in all
			// work areas. This signal is not allowed to start the conveyor
			// before all work areas are ready (i.e. pickware is started).
			if ((bool)scConveyor.StateCache["PickwareStarted"] == false)
			{
				// Works as a latch: once every work area has reported started, the flag stays true
				// for the rest of the run and this loop is skipped. With no work areas the loop
				// body never runs and the flag is set at once.
				bool pickwareStarted = true;
				
				foreach (SmartComponent child in GetWorkAreas(scConveyor))
				{
					if (PMConveyorWorkArea.PickwareStarted(child) == false)
					{
						pickwareStarted = false;
						break;
					}
				}

				if (pickwareStarted == true)
					scConveyor.StateCache["PickwareStarted"] = true;
			}

			// Running needs both the pickware latch and a nonzero CnvStartStopIn; otherwise
			// ExecuteMotion ramps the speed down to zero.
			bool start = false;
			if ((bool)scConveyor.StateCache["PickwareStarted"] &&
				GetCnvStartStop(scConveyor))
			{
				start = true;
			}

			// ExecuteMotion only changes the speed; the position comes from the motion container
			// in UpdatePosition.
			ExecuteMotion(scConveyor, start, simulationTime, previousTime);
		}

		public override void OnSimulationStop(SmartComponent scConveyor)
		{
			ResetStateCache(scConveyor);
		}

		public override void OnIOSignalValueChanged(SmartComponent scConveyor, IOSignal changedSignal)
		{

		}

		public override SimulationActorState QuerySimulationState(SmartComponent scConveyor)
		{
			// Running is set to true at start, so after OnSimulationStart this reports Active
			// unless that entry is changed to false.
			if ((bool)scConveyor.StateCache["Running"] == false)
				return SimulationActorState.Idle;

			return SimulationActorState.Active;
		}

		#endregion

		#region Public properties

		public static SmartComponent[] GetWorkAreas(SmartComponent scConveyor)
		{
			// Only direct children count; work areas nested deeper are ignored.
			return ComponentHelper.FindSmartComponentByType(scConveyor, "PMConveyorWorkArea").Where(
				 m => m.Parent == scConveyor).ToArray();
		}

		public static void SetExitHandlerPosition(SmartComponent scConveyor, double pos)
		{
			scConveyor.Properties["Exit"].Value = pos;
		}

		public static void SetExitAxis1(SmartComponent scConveyor, Vector3 axis1)
		{
			scConveyor.Properties["ExitAxis1"].Value = axis1;
		}

		public static void SetExitAxis2(SmartComponent scConveyor, Vector3 axis2)
		{
			scConveyor.Properties["ExitAxis2"].Value = axis2;
		}

		public static void SetExitOrigin(SmartComponent scConveyor, Vector3 origin)
		{
			scConveyor.Properties["ExitOrigin"].Value = origin;
		}

		#endregion

		#region Private properties

		internal static IHasGraphicComponents GetMotionContainer(SmartComponent scConfiguration)
		{
			// Returns null when no direct child group is named MotionContainer.
			return scConfiguration.Children.OfType<GraphicComponentGroup>().FirstOrDefault(
				g => g.Name == "MotionContainer");
		}

		internal static SmartComponent GetMover(SmartComponent scConveyor)
		{
			// Matches only a direct child LinearMover named Mover; with none it returns null and
			// OnSimulationStart would throw when setting Execute.
			return ComponentHelper.FindSmartComponentByType(scConveyor,
				"RobotStudio.Services.Modeling.BuiltIn.LinearMover").FirstOrDefault(
				m => m.Parent == scConveyor && m.Name == "Mover");
		}

		internal static double GetPosition(SmartComponent scConveyor)
		{
			return (double)scConveyor.Properties[Position].Value;
		}


		internal static void SetPosition(SmartComponent scConveyor, double currentPosition)
		{
			scConveyor.Properties[Position].Value = currentPosition;
		}

		internal static void SetCurrentSpeed(SmartComponent scConveyor, double speed)
		{
			scConveyor.Properties[CurrentSpeed].Value = speed;
			
			// Any magnitude under 0.0001 counts as stopped; e.g. 0.00005 or -0.00005 set
			// CnvNullSpeed to 1, while 0.001 sets it to 0.
			if (Math.Abs(speed) < 0.0001)
				scConveyor.IOSignals[CurrentNullSpeed].Value = 1;
			else
				scConveyor.IOSignals[CurrentNullSpeed].Value = 0;
		}

		internal static bool GetCnvStartStop(SmartComponent scConveyor)
		{
			// Any nonzero input value counts as start.
			return (int)scConveyor.IOSignals[CnvStartStopIn].Value != 0;
		}

		internal static double GetProgrammedSpeed(SmartComponent scConveyor)
		{
			// An empty SpeedSignal property selects the fixed Speed property; any other text
			// switches to the value of the CnvSpeed input signal, whatever name SpeedSignal holds.
			if (String.IsNullOrEmpty(scConveyor.Properties["SpeedSignal"].Value.ToString()) == true)
				return (double)scConveyor.Properties[ProgrammedSpeed].Value;

			return (double)scConveyor.IOSignals["CnvSpeed"].Value;
		}

		internal static double GetAcc(SmartComponent scConveyor)
		{
			return (double)scConveyor.Properties[ProgrammedAcc].Value;
		}

		internal static double GetDec(SmartComponent scConveyor)
		{
			return (double)scConveyor.Properties[ProgrammedDec].Value;
		}

		internal static double GetCurrentSpeed(SmartComponent scConveyor)
		{
			return (double)scConveyor.Properties[CurrentSpeed].Value;
		}

		#endregion

		#region Utility methods

		private static void ReportPositionToWorkAreas(SmartComponent scConveyor)
		{
			foreach (SmartComponent child in GetWorkAreas(scConveyor))
			{
				PMConveyorWorkArea.ReportPosition(child, GetPosition(scConveyor));
			}
		}

		private static void ExecuteMotion(SmartComponent scConveyor, bool start, double simulationTime, double previousTime)
		{
			// Speed changes by rate × 0.001 × elapsed time on each step and is clamped so it never
			// overshoots its target; e.g. speed 0, programmed 100, acc 200 and a step of 10 give 0
			// + 200 × 0.001 × 10 = 2.
			double currentSpeed = GetCurrentSpeed(scConveyor);
			double programmedSpeed = GetProgrammedSpeed(scConveyor);
			double acc = GetAcc(scConveyor);
			double dec = GetDec(scConveyor);


			if (start)
			{
				// At or above the programmed speed, including exactly equal, the decelerate branch
				// runs, and the Max clamp then leaves the speed at the target.
				if (currentSpeed < programmedSpeed)
				{
					// Accelerate up to programmed speed
					currentSpeed += acc * 0.001 * (simulationTime - previousTime);

					// Don't exceed programmed speed
					currentSpeed = Math.Min(currentSpeed, programmedSpeed);
				}
				else
				{
					// Decelerate down to programmed speed
					currentSpeed -= dec * 0.001 * (simulationTime - previousTime);

					// Don't go below programmed speed
					currentSpeed = Math.Max(currentSpeed, programmedSpeed);
				}
			}
			else
			{
				// Decelerate down to speed 0
				if (currentSpeed > 0)
				{
					// A positive speed ramps down by dec; e.g. speed 1, dec 200 and a step of 10
					// would reach -1, so the clamp stops it at 0. A zero or negative speed is set
					// straight to 0.
					currentSpeed -= dec * 0.001 * (simulationTime - previousTime);

					// Don't go negative
					currentSpeed = Math.Max(currentSpeed, 0);
				}
				else
					currentSpeed = 0;
			}

			// This also raises or clears CnvNullSpeed from the new speed.
			SetCurrentSpeed(scConveyor, currentSpeed);
		}

		private static void ResetWorkAreaReferencePositions(SmartComponent scConveyor, double newPosition)
		{
			foreach (SmartComponent child in GetWorkAreas(scConveyor))
			{
				// Every direct work area gets the same new reference and has it reported at once,
				// so their positions restart together.
				PMConveyorWorkArea.ResetReferencePosition(child, newPosition);
				PMConveyorWorkArea.ReportPosition(child, newPosition);
			}
		}

		private void ResetStateCache(SmartComponent scConveyor)
		{
			scConveyor.StateCache.Clear();
		}

		private static void UpdatePosition(SmartComponent scConveyor)
		{
			GraphicComponentGroup motionContainer = (GraphicComponentGroup)GetMotionContainer(scConveyor);

			double position = GetPosition(scConveyor);
			
			double lastPos = (double)scConveyor.StateCache["MoverLastPosition"];

			// Reset/initialize position
			if (position == InitValue)
			{
				// On the first step after start, the position restarts at 0 and the baseline
				// becomes the container's current X, so the delta below is 0 and no earlier
				// movement is counted.
				position = 0.0;
				lastPos = motionContainer.Transform.X;

				ResetWorkAreaReferencePositions(scConveyor, position);
			}

			// Position accumulates the container's X movement since the last step; e.g. position
			// 0.3 with X going from 1.0 to 1.2 gives 0.5.
			double newPosition = position + (motionContainer.Transform.X - lastPos);

			SetPosition(scConveyor, newPosition);
			// Stores this X as the baseline for the next step's delta.
			scConveyor.StateCache["MoverLastPosition"] = motionContainer.Transform.X;
		}

		#endregion

		#endregion

	}
}
