using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
    /// <summary>
    /// Code-behind class for PMPattern smart component.
    /// </summary>
    public class PMPattern : SmartComponentCodeBehind
    {
        #region Definitions

        #region SmartComponent

        /// <summary>
        /// Name of the SmartComponent
        /// </summary>
        public const string TypeName = "PMPattern";

        #endregion
        #endregion
        
        #region Overrides

        #region SmartComponentCodeBehind Members

        /// <summary>
        /// Clearing the cache forces Positions to be reparsed from the property on first access in
        /// each run.
        /// </summary>
        public override void OnSimulationStart(SmartComponent scPattern)
        {
            ResetStateCache(scPattern);
        }

        #endregion
        #endregion

        #region Public Methods

        #region Get/Set Properties      
        public static string GetId(SmartComponent scPattern)
        {
            return (string)scPattern.Properties["Id"].Value;
        }
        
        /// <summary>
        /// Returns the list of placement positions for the pattern.
        /// </summary>
        /// <param name="scPattern">Pattern SC.</param>
        /// <returns></returns>
        public static List<PatternPosition> GetPositions(SmartComponent scPattern)
        {
            // Parsed lazily and cached, so later changes to the Positions property are not seen
            // until the cache is cleared.
            if (!scPattern.StateCache.ContainsKey("Positions"))
            {
                UpdatePositionCache(scPattern);
            }

          
            return (List<PatternPosition>)scPattern.StateCache["Positions"];
        }

        public static void SetId(SmartComponent scPattern, string id)
        {
            scPattern.Properties["Id"].Value = id;
        }

        public static void SetPositions(SmartComponent scPattern, List<PatternPosition> positions)
        {
            // Writes only the property; the cached list stays as it was until the next simulation
            // start.
            scPattern.Properties["Positions"].Value = ConvertToString(positions);
        }
        #endregion 

        #endregion
        #region Private Methods

        /// <summary>
        /// Converts a array of positions to a position string that code-behind is able to understand. 
        /// </summary>
        /// <param name="positions">Positions to convert.</param>
        /// <returns>String in format as specified in definition of Properties/Positions of PMPattern.</returns>
        private static string ConvertToString(List<PatternPosition> positions)
        {
            string str = string.Empty;
                        
            foreach (PatternPosition position in positions)
            {
                // Each position ends with ';', so the pieces simply concatenate.
                str += position.ToString(); 
            }

            return str;
        }

        private static void ResetStateCache(SmartComponent scPattern)
        {
            scPattern.StateCache.Clear();
        }

        /// <summary>
        /// Converts in string with positions to a array with PatternPosition objects.
        /// </summary>
        /// <param name="scPattern">SC reference.</param>
        private static void UpdatePositionCache(SmartComponent scPattern)
        {

            if (!scPattern.StateCache.ContainsKey("Positions"))
            {
                // The empty list is added first so that GetPositions still returns a list when
                // parsing fails.
                scPattern.StateCache.Add("Positions", new List<PatternPosition>());
            }
            
            string[] positions =
                ((string)scPattern.Properties["Positions"].Value).Split(PatternPosition.PositionSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            try
            {
                scPattern.StateCache["Positions"] =
                    positions.Select(p => new PatternPosition(p)).ToList();

            }
            catch
            {
                // If any entry is malformed, the whole list stays empty rather than partly filled.
                ComponentHelper.LogError("Wrong format of position string for '{0}'!", scPattern.DisplayName);
            }
        }

        #endregion
    }
}
