/*
 * Code-behind for a line component that acts as the parent of the other PickMaster components.
 * Each getter runs a type search from the line and keeps only the results whose parent is the line
 * itself. The Enabled property decides between NoRefresh and Runnable. GetPositionSources joins
 * two such searches into one array.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Collections.Generic;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
    public class PMLine : SmartComponentCodeBehind
    {   
        public const string TypeName = "PMLine";
        

        public override void OnIOSignalValueChanged(ABB.Robotics.RobotStudio.Stations.SmartComponent scLine, ABB.Robotics.RobotStudio.Stations.IOSignal changedSignal)
        {
        }

        public override SimulationActorState QuerySimulationState(SmartComponent scLine)
        {
            // A disabled line reports NoRefresh; otherwise it is Runnable.
            if (!GetEnabled(scLine))
            {
                return SimulationActorState.NoRefresh;
            }

            return SimulationActorState.Runnable;
        }

        public static SmartComponent[] GetCameras(SmartComponent scLine)
        {
            return ComponentHelper.FindSmartComponentByType(scLine, "PMVision")
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetContainers(SmartComponent scLine)
        {
            // Containers, items and jobs are searched by their classes' TypeName constants. The
            // other kinds are searched by literal type strings.
            return ComponentHelper.FindSmartComponentByType(scLine, PMContainer.TypeName)
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetConveyors(SmartComponent scLine)
        {
            return ComponentHelper.FindSmartComponentByType(scLine, "PMConveyor")
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetIndexedWorkAreas(SmartComponent scLine)
        {
            return ComponentHelper.FindSmartComponentByType(scLine, "PMIndexedWorkArea")
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetItems(SmartComponent scLine)
        {
            return ComponentHelper.FindSmartComponentByType(scLine, PMItem.TypeName)
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetJobs(SmartComponent scLine)
        {
            return ComponentHelper.FindSmartComponentByType(scLine, PMJob.TypeName)
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetPatterns(SmartComponent scLine)
        {
            return ComponentHelper.FindSmartComponentByType(scLine, "PMPattern")
                .Where(c => c.Parent == scLine)
                .ToArray();
        }

        public static SmartComponent[] GetPositionSources(SmartComponent scLine)
        {
            // Vision components come first, followed by PMPredefined ones. Each group keeps the
            // order its search returned.
            List<SmartComponent> vPos = new List<SmartComponent>(ComponentHelper.FindSmartComponentByType(scLine, "PMVision")
                            .Where(c => c.Parent == scLine)
                            .ToArray());

            vPos.AddRange(ComponentHelper.FindSmartComponentByType(scLine, "PMPredefined")
                .Where(c => c.Parent == scLine)
                .ToArray());

            return vPos.ToArray();
        }

        /// <summary>
        /// The cast throws if Enabled does not hold a bool.
        /// </summary>
        static bool GetEnabled(SmartComponent scLine)
        {
            return (bool)scLine.Properties["Enabled"].Value;
        }
    }
}
