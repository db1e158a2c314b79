// Stand-in of the simulation host's API: property bindings and I/O connections between components.
namespace ABB.Robotics.RobotStudio.Stations
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Passes a property's value to another property whenever it is set.</summary>
    public class PropertyBinding
    {
        public PropertyBinding(ProjectObject sourceObject, string sourceProperty, ProjectObject targetObject, string targetProperty)
        {
            SourceObject = sourceObject;
            SourceProperty = sourceProperty;
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public ProjectObject SourceObject { get; private set; }

        public string SourceProperty { get; private set; }

        public ProjectObject TargetObject { get; private set; }

        public string TargetProperty { get; private set; }

        /// <summary>The owner of the collection the binding is in.</summary>
        public ProjectObject Parent { get; internal set; }
    }

    /// <summary>Passes a signal's value to another signal whenever it is set.</summary>
    public class IOConnection
    {
        public IOConnection(ProjectObject sourceObject, string sourceSignal, ProjectObject targetObject, string targetSignal)
        {
            SourceObject = sourceObject;
            SourceSignal = sourceSignal;
            TargetObject = targetObject;
            TargetSignal = targetSignal;
        }

        public ProjectObject SourceObject { get; private set; }

        public string SourceSignal { get; private set; }

        public ProjectObject TargetObject { get; private set; }

        public string TargetSignal { get; private set; }

        /// <summary>The owner of the collection the connection is in.</summary>
        public ProjectObject Parent { get; internal set; }
    }

    public interface IHasPropertyBindings
    {
        PropertyBindingCollection Bindings { get; }
    }

    public interface IHasIOConnections
    {
        IOConnectionCollection Connections { get; }
    }

    public class PropertyBindingCollection : LinkCollection<PropertyBinding>
    {
        internal PropertyBindingCollection(ProjectObject owner)
            : base(owner, b => new object[] { b.SourceObject, b.SourceProperty, b.TargetObject, b.TargetProperty },
                   (b, parent) => b.Parent = parent, b => ((SmartComponent)b.SourceObject).OutgoingBindings)
        {
        }
    }

    public class IOConnectionCollection : LinkCollection<IOConnection>
    {
        internal IOConnectionCollection(ProjectObject owner)
            : base(owner, c => new object[] { c.SourceObject, c.SourceSignal, c.TargetObject, c.TargetSignal },
                   (c, parent) => c.Parent = parent, c => ((SmartComponent)c.SourceObject).OutgoingConnections)
        {
        }
    }

    /// <summary>
    /// The bindings or connections that one object owns; each is also listed at its source
    /// component, which passes values along it.
    /// </summary>
    public class LinkCollection<T> : IEnumerable<T>
    {
        private readonly ProjectObject owner;
        private readonly Func<T, object[]> ends;
        private readonly Action<T, ProjectObject> setParent;
        private readonly Func<T, List<T>> outgoing;
        private readonly List<T> items = new List<T>();

        internal LinkCollection(ProjectObject owner, Func<T, object[]> ends, Action<T, ProjectObject> setParent, Func<T, List<T>> outgoing)
        {
            this.owner = owner;
            this.ends = ends;
            this.setParent = setParent;
            this.outgoing = outgoing;
        }

        /// <summary>Adds the link; one between the same ends already present throws ArgumentException.</summary>
        public void Add(T link)
        {
            if (items.Any(i => ends(i).SequenceEqual(ends(link))))
                throw new ArgumentException("A link between the same ends exists already");
            items.Add(link);
            setParent(link, owner);
            outgoing(link).Add(link);
        }

        public void Remove(T link)
        {
            if (!items.Remove(link))
                return;
            setParent(link, null);
            outgoing(link).Remove(link);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
