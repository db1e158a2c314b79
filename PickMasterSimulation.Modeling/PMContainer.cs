/*
 * Code-behind for a container smart component. It finds the PMLayer components that sit directly
 * under a container. It also keeps a list of placed pattern positions in the container's state
 * cache for the current run. Both position methods create the empty list on first use, so either
 * one can be called first.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Linq;
using System.Collections.Generic;

namespace PickMasterSimulation.Modeling
{
    public class PMContainer : PMItemBase
    {

        public const string TypeName = "PMContainer";

        public static SmartComponent[] GetLayers(SmartComponent scContainer)
        {
            // The Parent check keeps only layers whose parent is this container itself.
            return ComponentHelper.FindSmartComponentByType(scContainer, "PMLayer")
                .Where(c => c.Parent == scContainer)
                .ToArray();
        }

        public static List<PatternPosition> GetPlacedPositions(SmartComponent scContainer)
        {
            if (!scContainer.StateCache.ContainsKey("PlacedPositions"))
            {
                scContainer.StateCache.Add("PlacedPositions", new List<PatternPosition>());
            }
            // The stored list itself is returned, so callers that add to it change the cached
            // state.
            return (List<PatternPosition>)scContainer.StateCache["PlacedPositions"];
        }

        public static void SetPlacedPosition(SmartComponent scContainer, PatternPosition position)
        {
            if (!scContainer.StateCache.ContainsKey("PlacedPositions"))
            {
                scContainer.StateCache.Add("PlacedPositions", new List<PatternPosition>());
            }
            ((List<PatternPosition>)scContainer.StateCache["PlacedPositions"]).Add(position);
        }
    }
}
