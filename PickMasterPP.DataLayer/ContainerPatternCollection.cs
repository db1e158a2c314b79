namespace PickMasterPP.DataLayer
{
    using System.Collections.Generic;

    /// <summary>The container patterns of a project.</summary>
    public class ContainerPatternCollection : List<ContainerPattern>
    {
        /// <summary>The pattern with the given id, or null when there is none.</summary>
        public ContainerPattern this[string id]
        {
            get { return Find(p => p.ID == id); }
        }
    }
}
