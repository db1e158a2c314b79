/*
 * Simulates a conveyor work area that tracks a conveyor position in meters and talks to a
 * controller through IO signals. Other code reports the absolute position through ReportPosition.
 * A reference position, set from the Cnt1ToEncIn count, is subtracted from it, and the result is
 * published on PositionOut. A nonzero SyncCnvIn converts the absolute position into encoder counts
 * on Cnt1FromEncOut. OnSimulationStart must run before any signal handling or internal call,
 * because it creates the state-cache entries those paths read.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace PickMasterSimulation.Modeling
{
    public class PMConveyorWorkArea : PMWorkAreaBase
    {
        public const string TypeName = "PMConveyorWorkArea";
        public const string CntToEncStrobe = "CntToEncStrobeIn";
        public const string Cnt1ToEnc = "Cnt1ToEncIn";
        public const string Cnt1FromEnc = "Cnt1FromEncOut";
        public const string Connected = "ConnectedOut";
        public const string Position = "PositionOut";
        public const string WaitWobjIn = "WaitWobjIn";
        public const string DropWobjIn = "DropWobjIn";
        public const string QueueIdleIn = "QueueIdleIn";

        public override void OnIOSignalValueChanged(SmartComponent scWorkArea, IOSignal changedSignal)
        {
            switch (changedSignal.Name)
            {
                case SyncCnv:
                    // Only a nonzero SyncCnvIn commits a count. The new-object strobe still copies
                    // every value, so it rises and falls with SyncCnvIn.
                    if (System.Convert.ToInt32(changedSignal.Value) != 0)
                    {
                        CommitCount(scWorkArea);
                    }
                    scWorkArea.IOSignals[PMWorkAreaBase.NewObjStrobe].Value = changedSignal.Value;
                    break;
                case Cnt1ToEnc:
                    if (System.Convert.ToInt32(changedSignal.Value) != 0)
                    {
                        // The reference must be updated before the commit so the published
                        // position is measured from the new reference. Example: with the conveyor
                        // at 0.8 m, Cnt1ToEncIn at 1000 and 2000 counts per meter, the reference
                        // becomes 0.5 and PositionOut becomes 0.3.
                        UpdateReferencePosition(scWorkArea);
                        CommitPosition(scWorkArea);
                    }
                    break;
                case WaitWobjIn:
                    if (System.Convert.ToInt32(changedSignal.Value) != 0)
                    {
                        scWorkArea.IOSignals[Connected].Value = 1;
                    }
                    break;
                case DropWobjIn:
                    if (System.Convert.ToInt32(changedSignal.Value) != 0)
                    {
                        scWorkArea.IOSignals[Connected].Value = 0;
                    }
                    break;
                case QueueIdleIn:
                    // Only a value of exactly 1 sets the flag. Nothing here sets it back to false;
                    // only the cache clear at start or stop removes it.
                    if (System.Convert.ToInt32(changedSignal.Value) == 1 && (bool)scWorkArea.StateCache["PickwareStarted"] == false)
                    {
                        scWorkArea.StateCache["PickwareStarted"] = true;
                    }
                    break;
            }
        }

        public override void OnSimulationStart(SmartComponent scWorkArea)
        {
            // The base call clears the state cache first, so the Add calls below start from an
            // empty cache.
            base.OnSimulationStart(scWorkArea);
            scWorkArea.StateCache.Add("ConveyorPosition", 0.0);
            scWorkArea.StateCache.Add("ReferencePosition", 0.0);
            scWorkArea.StateCache.Add("PickwareStarted", false);
            scWorkArea.IOSignals[Connected].Value = 0;
            scWorkArea.IOSignals[Position].Value = 0.0;
            // An empty signal name means there is no queue-idle signal to wait for, so the flag
            // starts true. A null value does not take this path.
            if (GetQueueIdleSignal(scWorkArea) == string.Empty)
            {
                scWorkArea.StateCache["PickwareStarted"] = true;
            }
        }

        //PROPERTY API

        public static string GetQueueIdleSignal(SmartComponent scWorkArea)
        {
            return (string)scWorkArea.Properties["QueueIdleSignal"].Value;
        }

        public static string GetCnvStartStopSignal(SmartComponent scWorkArea)
        {
            return (string)scWorkArea.Properties["CnvStartStopSignal"].Value;
        }

        /// <summary>
        /// Convert.ToUInt32 throws OverflowException if the property holds a negative number.
        /// </summary>
        public static uint GetCountsPerMeter(SmartComponent scWorkArea)
        {
            return System.Convert.ToUInt32(scWorkArea.Properties["CountsPerMeter"].Value);
        }

        public static string GetMechUnit(SmartComponent scWorkArea)
        {
            return (string)scWorkArea.Properties["ControllerMechUnit"].Value;
        }

        public static void SetQueueIdleSignal(SmartComponent scWorkArea, string signalName)
        {
            scWorkArea.Properties["QueueIdleSignal"].Value = signalName;
        }

        public static void SetCnvStartStopSignal(SmartComponent scWorkArea, string signalName)
        {
            scWorkArea.Properties["CnvStartStopSignal"].Value = signalName;
        }

        public static void SetCountsPerMeter(SmartComponent scWorkArea, uint countsPerMeter)
        {
            // The value is stored as an int, so counts above int.MaxValue make Convert.ToInt32
            // throw OverflowException.
            scWorkArea.Properties["CountsPerMeter"].Value = System.Convert.ToInt32(countsPerMeter);
        }

        public static void SetMechUnit(SmartComponent scWorkArea, string controllerMechUnit)
        {
            scWorkArea.Properties["ControllerMechUnit"].Value = controllerMechUnit;
        }

        // INTERNAL

        internal static bool PickwareStarted(SmartComponent scWorkArea)
        {
            return (bool)scWorkArea.StateCache["PickwareStarted"];
        }

        /// <summary>
        /// Stores the absolute position and republishes PositionOut at once, relative to the
        /// current reference.
        /// </summary>
        internal static void ReportPosition(SmartComponent scWorkArea, double conveyorPosition)
        {
            scWorkArea.StateCache["ConveyorPosition"] = conveyorPosition;
            CommitPosition(scWorkArea);
        }

        /// <summary>
        /// Does not republish PositionOut; the new reference only shows after the next
        /// CommitPosition.
        /// </summary>
        internal static void ResetReferencePosition(SmartComponent scWorkArea, double newPosition)
        {
            scWorkArea.StateCache["ReferencePosition"] = newPosition;
        }

        // PRIVATE

        private static void CalculateCount(SmartComponent scWorkArea, double position, out uint count)
        {
            // Example: 1.25 m at 2000 counts per meter gives 2500. Convert.ToUInt32 rounds to the
            // nearest integer, with halves going to even. It throws for results below zero or
            // above uint.MaxValue.
            double _count = position * GetCountsPerMeter(scWorkArea);
            count = System.Convert.ToUInt32(_count);
        }

        private static double CalculatePosition(SmartComponent scWorkArea)
        {
            // Turns the Cnt1ToEncIn count back into meters. With CountsPerMeter at 0 the double
            // division gives infinity or NaN instead of throwing.
            return System.Convert.ToUInt32(scWorkArea.IOSignals[Cnt1ToEnc].Value) / (double)GetCountsPerMeter(scWorkArea);
        }

        private static void CommitPosition(SmartComponent scWorkArea)
        {
            double newPosition = (double)scWorkArea.StateCache["ConveyorPosition"]
                            - (double)scWorkArea.StateCache["ReferencePosition"];
            scWorkArea.IOSignals[Position].Value = newPosition;
        }

        private static void CommitCount(SmartComponent scWorkArea)
        {
            uint count;
            CalculateCount(scWorkArea, (double)scWorkArea.StateCache["ConveyorPosition"], out count);
            scWorkArea.IOSignals[Cnt1FromEnc].Value = System.Convert.ToInt32(count);
        }

        private static void UpdateReferencePosition(SmartComponent scWorkArea)
        {
            double position = CalculatePosition(scWorkArea);
            ResetReferencePosition(scWorkArea, position);
        }
    } 
}
