using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
    /// <summary>
    /// Code-behind for a job; StartJob and StopJob run only when Enabled changes while the
    /// simulation is started or paused.
    /// </summary>
    public class PMJob : SmartComponentCodeBehind
    {   
        public const string TypeName = "PMJob";

        /// <summary>
        /// Unlike GetItemGenerators this keeps generators at any depth, not just direct children of
        /// the job.
        /// </summary>
        public static SmartComponent[] GetConfigurations(SmartComponent scJob)
        {
            return ComponentHelper.FindSmartComponentByType(scJob, "PMItemGenerator");
        }

        /// <summary>
        /// The parameter is named scProject but these accessors read the job's own Password,
        /// Project and UserName properties, and the cast throws if the value is not a string.
        /// </summary>
        public static string GetPassword(SmartComponent scProject)
        {
            return (string)scProject.Properties["Password"].Value;
        }
        public static string GetProject(SmartComponent scProject)
        {
            return (string)scProject.Properties["Project"].Value;
        }

        public static string GetUserName(SmartComponent scProject)
        {
            return (string)scProject.Properties["UserName"].Value;
        }

        public static void SetPassword(SmartComponent scProject, string password)
        {
            scProject.Properties["Password"].Value = password;
        }

        public static void SetProject(SmartComponent scProject, string projectPath)
        {
            scProject.Properties["Project"].Value = projectPath;
        }

        public static void SetUserName(SmartComponent scProject, string userName)
        {
            scProject.Properties["UserName"].Value = userName;
        }

        public override void OnPropertyValueChanged(ABB.Robotics.RobotStudio.Stations.SmartComponent scProject, ABB.Robotics.RobotStudio.Stations.DynamicProperty changedProperty, object oldValue)
        {
            // Other property changes are ignored; while the simulation is stopped, toggling
            // Enabled starts or stops nothing.
            if (changedProperty.Name == "Enabled")
            {
                if (Simulator.State == SimulationState.Started
                    || Simulator.State == SimulationState.Paused)
                {
                    if ((bool)changedProperty.Value)
                    {
                        StartJob(scProject);
                    }
                    else
                    {
                        StopJob(scProject);
                    }
                }
            }
        }

        public override SimulationActorState QuerySimulationState(SmartComponent scProject)
        {
            if (!GetEnabled(scProject))
            {
                return SimulationActorState.NoRefresh;
            }

            return SimulationActorState.Runnable;
        }

        //INTERNAL

        internal static bool GetEnabled(SmartComponent scProject)
        {
            return (bool)scProject.Properties["Enabled"].Value;
        }

        internal static SmartComponent[] GetItemGenerators(SmartComponent scJob)
        {
            return ComponentHelper.FindSmartComponentByType(scJob, "PMItemGenerator")
                .Where(c => c.Parent == scJob)
                .ToArray();
        }

        static void StartJob(SmartComponent scProject)
        {
        }

        static void StopJob(SmartComponent scProject)
        {
        }
    }
}
