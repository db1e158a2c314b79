/*
 * Job component that holds credentials and a project path as properties and finds PMItemGenerator
 * components below it. Its Enabled property controls the simulation: a disabled job reports
 * NoRefresh. Toggling Enabled while the simulation is started or paused routes to StartJob or
 * StopJob.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
    public class PMJob : SmartComponentCodeBehind
    {   
        public const string TypeName = "PMJob";

        /// <summary>
        /// GetItemGenerators keeps only direct children, but no Parent filter is applied here, so
        /// every result of the type search is returned.
        /// </summary>
        public static SmartComponent[] GetConfigurations(SmartComponent scJob)
        {
            return ComponentHelper.FindSmartComponentByType(scJob, "PMItemGenerator");
        }

        /// <summary>
        /// These accessors read the job's own Password, Project and UserName properties, and the
        /// cast throws if the value is not a string.
        /// </summary>
        public static string GetPassword(SmartComponent scJob)
        {
            return (string)scJob.Properties["Password"].Value;
        }
        public static string GetProject(SmartComponent scJob)
        {
            return (string)scJob.Properties["Project"].Value;
        }

        public static string GetUserName(SmartComponent scJob)
        {
            return (string)scJob.Properties["UserName"].Value;
        }

        public static void SetPassword(SmartComponent scJob, string password)
        {
            scJob.Properties["Password"].Value = password;
        }

        public static void SetProject(SmartComponent scJob, string projectPath)
        {
            scJob.Properties["Project"].Value = projectPath;
        }

        public static void SetUserName(SmartComponent scJob, string userName)
        {
            scJob.Properties["UserName"].Value = userName;
        }

        /// <summary>
        /// Only the Enabled property triggers any action. Changes made while stopped are only
        /// stored, and they take effect through QuerySimulationState.
        /// </summary>
        public override void OnPropertyValueChanged(ABB.Robotics.RobotStudio.Stations.SmartComponent scJob, ABB.Robotics.RobotStudio.Stations.DynamicProperty changedProperty, object oldValue)
        {
            if (changedProperty.Name == "Enabled")
            {
                // Paused counts as running, so enabling a job while paused also starts it.
                if (Simulator.State == SimulationState.Started
                    || Simulator.State == SimulationState.Paused)
                {
                    if ((bool)changedProperty.Value)
                    {
                        StartJob(scJob);
                    }
                    else
                    {
                        StopJob(scJob);
                    }
                }
            }
        }

        public override SimulationActorState QuerySimulationState(SmartComponent scJob)
        {
            // The Enabled cast throws if the property does not hold a bool.
            if (!GetEnabled(scJob))
            {
                return SimulationActorState.NoRefresh;
            }

            return SimulationActorState.Runnable;
        }

        //INTERNAL

        internal static bool GetEnabled(SmartComponent scJob)
        {
            return (bool)scJob.Properties["Enabled"].Value;
        }

        /// <summary>
        /// The Parent check limits the result to generators whose parent is the job itself.
        /// </summary>
        internal static SmartComponent[] GetItemGenerators(SmartComponent scJob)
        {
            return ComponentHelper.FindSmartComponentByType(scJob, "PMItemGenerator")
                .Where(c => c.Parent == scJob)
                .ToArray();
        }

        static void StartJob(SmartComponent scJob)
        {
        }

        static void StopJob(SmartComponent scJob)
        {
        }
    }
}
