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

    public class PropertyBindingCollection : IEnumerable<PropertyBinding>
    {
        private readonly ProjectObject owner;
        private readonly List<PropertyBinding> items = new List<PropertyBinding>();

        internal PropertyBindingCollection(ProjectObject owner)
        {
            this.owner = owner;
        }

        /// <summary>Adds the binding; one between the same ends already present throws ArgumentException.</summary>
        public void Add(PropertyBinding binding)
        {
            if (items.Any(b => b.SourceObject == binding.SourceObject && b.SourceProperty == binding.SourceProperty
                               && b.TargetObject == binding.TargetObject && b.TargetProperty == binding.TargetProperty))
                throw new ArgumentException("The binding exists already");
            items.Add(binding);
            binding.Parent = owner;
            ((SmartComponent)binding.SourceObject).OutgoingBindings.Add(binding);
        }

        public void Remove(PropertyBinding binding)
        {
            if (!items.Remove(binding))
                return;
            binding.Parent = null;
            ((SmartComponent)binding.SourceObject).OutgoingBindings.Remove(binding);
        }

        public IEnumerator<PropertyBinding> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class IOConnectionCollection : IEnumerable<IOConnection>
    {
        private readonly ProjectObject owner;
        private readonly List<IOConnection> items = new List<IOConnection>();

        internal IOConnectionCollection(ProjectObject owner)
        {
            this.owner = owner;
        }

        /// <summary>Adds the connection; one between the same ends already present throws ArgumentException.</summary>
        public void Add(IOConnection connection)
        {
            if (items.Any(c => c.SourceObject == connection.SourceObject && c.SourceSignal == connection.SourceSignal
                               && c.TargetObject == connection.TargetObject && c.TargetSignal == connection.TargetSignal))
                throw new ArgumentException("The connection exists already");
            items.Add(connection);
            connection.Parent = owner;
            ((SmartComponent)connection.SourceObject).OutgoingConnections.Add(connection);
        }

        public void Remove(IOConnection connection)
        {
            if (!items.Remove(connection))
                return;
            connection.Parent = null;
            ((SmartComponent)connection.SourceObject).OutgoingConnections.Remove(connection);
        }

        public IEnumerator<IOConnection> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
