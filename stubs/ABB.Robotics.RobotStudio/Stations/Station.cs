// Stand-in of the simulation host's API: the station, robots with their controllers, attachments and distance queries.
namespace ABB.Robotics.RobotStudio.Stations
{
    using System.Collections;
    using System.Collections.Generic;
    using ABB.Robotics.Math;

    /// <summary>The root of a cell: its components, station-level bindings and connections, and attachments.</summary>
    public class Station : ProjectObject, IHasGraphicComponents, IHasPropertyBindings, IHasIOConnections
    {
        public Station()
        {
            GraphicComponents = new GraphicComponentCollection(this);
            Bindings = new PropertyBindingCollection(this);
            Connections = new IOConnectionCollection(this);
            Attachments = new AttachmentCollection();
        }

        public GraphicComponentCollection GraphicComponents { get; private set; }

        public PropertyBindingCollection Bindings { get; private set; }

        public IOConnectionCollection Connections { get; private set; }

        public AttachmentCollection Attachments { get; private set; }
    }

    /// <summary>Records that a child (a tool) is attached to a parent (a robot or a part of it).</summary>
    public class Attachment
    {
        public ProjectObject AttachmentParent { get; set; }

        public ProjectObject AttachmentChild { get; set; }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> items = new List<Attachment>();

        public void Add(Attachment attachment)
        {
            items.Add(attachment);
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A robot; its task runs on a controller.</summary>
    public class Mechanism : GraphicComponent
    {
        public RsTask Task { get; set; }

        internal override GraphicComponent NewEmpty()
        {
            return new Mechanism { Task = Task };
        }
    }

    /// <summary>A program task; its parent is the controller that runs it.</summary>
    public class RsTask : ProjectObject
    {
    }

    /// <summary>A robot controller, known by its system id.</summary>
    public class RsIrc5Controller : ProjectObject
    {
        public string SystemId { get; set; }

        /// <summary>Puts the task on this controller.</summary>
        public void AddTask(RsTask task)
        {
            task.Parent = this;
        }
    }

    public static class CollisionDetector
    {
        /// <summary>
        /// The distance from the point to the component; here the component's global origin
        /// stands for its geometry, which is returned as the closest point (closestPart is left as it is).
        /// </summary>
        public static double PointDistance(Vector3 point, SmartComponent component, ref Vector3 closestPoint, ref Part closestPart)
        {
            closestPoint = component.Transform.GlobalMatrix.Translation;
            return (point - closestPoint).Length();
        }
    }
}
