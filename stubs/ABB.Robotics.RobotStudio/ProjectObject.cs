// Stand-in of the simulation host's API: the base of every object in a station, and the selection.
namespace ABB.Robotics.RobotStudio
{
    using System.Collections.Generic;
    using ABB.Robotics.RobotStudio.Stations;

    public abstract class ProjectObject
    {
        private string displayName;

        public string Name { get; set; }

        /// <summary>The name shown to the user; the Name unless set.</summary>
        public string DisplayName
        {
            get { return displayName ?? Name; }
            set { displayName = value; }
        }

        public ProjectObject Parent { get; internal set; }

        /// <summary>Takes the object out of the station: it leaves its parent's collection.</summary>
        public virtual void Delete()
        {
            var owner = Parent as IHasGraphicComponents;
            var gc = this as GraphicComponent;
            if (owner != null && gc != null)
                owner.GraphicComponents.Remove(gc);
        }
    }

    /// <summary>The objects the user has selected.</summary>
    public static class Selection
    {
        private static readonly SelectionCollection selected = new SelectionCollection();

        public static SelectionCollection SelectedObjects
        {
            get { return selected; }
        }
    }

    public class SelectionCollection
    {
        private readonly List<ProjectObject> items = new List<ProjectObject>();

        public void Add(ProjectObject obj)
        {
            if (!items.Contains(obj))
                items.Add(obj);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>The selected object when exactly one is selected, else null.</summary>
        public ProjectObject SingleSelectedObject
        {
            get { return items.Count == 1 ? items[0] : null; }
        }
    }
}
