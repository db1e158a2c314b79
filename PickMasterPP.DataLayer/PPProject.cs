namespace PickMasterPP.DataLayer
{
    /// <summary>
    /// The open project: its container patterns and the last editing settings.
    /// </summary>
    public class PPProject
    {
        public static PPProject Project { get; set; } = new PPProject();

        public ContainerPatternCollection Patterns { get; } = new ContainerPatternCollection();

        public LastEditedInfo LastEditedInfo { get; } = new LastEditedInfo();
    }
}
