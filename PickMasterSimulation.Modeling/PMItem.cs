/*
 * Concrete item type; all behavior comes from PMItemBase.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace PickMasterSimulation.Modeling
{
    public class PMItem : PMItemBase
    {  
        
        public const string TypeName = "PMItem";
    }
}
