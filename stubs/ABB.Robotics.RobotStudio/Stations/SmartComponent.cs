// Stand-in of the simulation host's API: smart components, their properties, signals and code-behind.
namespace ABB.Robotics.RobotStudio.Stations
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public enum SimulationActorState
    {
        Idle,
        Active,
        Runnable,
        Driving,
        NoRefresh
    }

    /// <summary>The behaviour the host calls on a smart component; every member does nothing unless overridden.</summary>
    public class SmartComponentCodeBehind
    {
        public virtual void OnSimulationStart(SmartComponent component)
        {
        }

        public virtual void OnSimulationStep(SmartComponent component, double simulationTime, double previousTime)
        {
        }

        public virtual void OnSimulationStop(SmartComponent component)
        {
        }

        public virtual void OnIOSignalValueChanged(SmartComponent component, IOSignal changedSignal)
        {
        }

        public virtual void OnPropertyValueChanged(SmartComponent component, DynamicProperty changedProperty, object oldValue)
        {
        }

        public virtual SimulationActorState QuerySimulationState(SmartComponent component)
        {
            return SimulationActorState.Idle;
        }
    }

    public interface IHasDynamicProperties
    {
        DynamicPropertyCollection Properties { get; }
    }

    /// <summary>
    /// A component made from a definition (see ComponentLibrary): properties, I/O signals, child
    /// components, internal bindings and connections, and the code-behind named by
    /// CodeBehindLocation ("Namespace.Type, Assembly").
    /// </summary>
    public class SmartComponent : GraphicComponent, IHasGraphicComponents, IHasDynamicProperties, IHasPropertyBindings, IHasIOConnections
    {
        internal readonly List<PropertyBinding> OutgoingBindings = new List<PropertyBinding>();
        internal readonly List<IOConnection> OutgoingConnections = new List<IOConnection>();

        internal SmartComponent()
        {
            CodeBehindLocation = string.Empty;
            GraphicComponents = new GraphicComponentCollection(this);
            Properties = new DynamicPropertyCollection();
            IOSignals = new IOSignalCollection();
            StateCache = new Dictionary<string, object>();
            Bindings = new PropertyBindingCollection(this);
            Connections = new IOConnectionCollection(this);
        }

        public string CodeBehindLocation { get; internal set; }

        internal SmartComponentCodeBehind CodeBehind { get; set; }

        public GraphicComponentCollection GraphicComponents { get; private set; }

        /// <summary>The objects in the component (its graphic components, groups among them).</summary>
        public IEnumerable<ProjectObject> Children
        {
            get { return GraphicComponents.Cast<ProjectObject>(); }
        }

        public DynamicPropertyCollection Properties { get; private set; }

        public IOSignalCollection IOSignals { get; private set; }

        /// <summary>Run-time data of the code-behind.</summary>
        public Dictionary<string, object> StateCache { get; private set; }

        public PropertyBindingCollection Bindings { get; private set; }

        public IOConnectionCollection Connections { get; private set; }

        internal static SmartComponentCodeBehind CreateCodeBehind(string location)
        {
            if (string.IsNullOrEmpty(location))
                return null;
            var parts = location.Split(',');
            string typeName = parts[0].Trim(), assemblyName = parts.Length > 1 ? parts[1].Trim() : null;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                ?? System.Reflection.Assembly.Load(assemblyName);
            var type = assembly.GetType(typeName, true);
            return (SmartComponentCodeBehind)Activator.CreateInstance(type);
        }

        internal override GraphicComponent NewEmpty()
        {
            return new SmartComponent();
        }

        internal override void CopyContents(GraphicComponent copy, Dictionary<ProjectObject, ProjectObject> map)
        {
            var sc = (SmartComponent)copy;
            sc.CodeBehindLocation = CodeBehindLocation;
            sc.CodeBehind = CreateCodeBehind(CodeBehindLocation);
            foreach (var p in Properties)
                sc.Properties.Add(new DynamicProperty(sc, p.Name, p.Type, p.Value));
            foreach (var s in IOSignals)
                sc.IOSignals.Add(new IOSignal(sc, s.Name, s.Type, s.Value));
            base.CopyContents(copy, map);
        }

        /// <summary>After a copy: references inside the copied tree point to the copies; bindings and connections are remade.</summary>
        internal void RemapCopy(SmartComponent original, Dictionary<ProjectObject, ProjectObject> map)
        {
            Func<ProjectObject, ProjectObject> m = o => o != null && map.ContainsKey(o) ? map[o] : o;
            foreach (var p in Properties)
            {
                var o = p.Value as ProjectObject;
                if (o != null)
                    p.Store(m(o));
            }
            foreach (var b in original.Bindings)
                Bindings.Add(new PropertyBinding(m(b.SourceObject), b.SourceProperty, m(b.TargetObject), b.TargetProperty));
            foreach (var c in original.Connections)
                Connections.Add(new IOConnection(m(c.SourceObject), c.SourceSignal, m(c.TargetObject), c.TargetSignal));
        }

        /// <summary>A copy of the component and all in it, wired among the copies as the original is.</summary>
        internal static GraphicComponent CopyTree(GraphicComponent original)
        {
            var map = new Dictionary<ProjectObject, ProjectObject>();
            var copy = original.Copy(map);
            foreach (var pair in map.Where(p => p.Key is SmartComponent).ToArray())
                ((SmartComponent)pair.Value).RemapCopy((SmartComponent)pair.Key, map);
            return copy;
        }

        internal void PropertyChanged(DynamicProperty property, object oldValue)
        {
            if (CodeBehind != null)
                CodeBehind.OnPropertyValueChanged(this, property, oldValue);
            foreach (var b in OutgoingBindings.Where(b => b.SourceProperty == property.Name).ToArray())
                ((SmartComponent)b.TargetObject).Properties[b.TargetProperty].Value = property.Value;
        }

        internal void SignalChanged(IOSignal signal)
        {
            if (CodeBehind != null)
                CodeBehind.OnIOSignalValueChanged(this, signal);
            foreach (var c in OutgoingConnections.Where(c => c.SourceSignal == signal.Name).ToArray())
                ((SmartComponent)c.TargetObject).IOSignals[c.TargetSignal].Value = signal.Value;
        }

        /// <summary>Values given to a property or signal are kept as its own type, as the host converts them.</summary>
        internal static object ConvertTo(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value) || !(value is IConvertible) || !typeof(IConvertible).IsAssignableFrom(type))
                return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A named value of a fixed type; setting it calls the code-behind, then passes it along bindings.</summary>
    public class DynamicProperty
    {
        private readonly SmartComponent owner;
        private object value;

        internal DynamicProperty(SmartComponent owner, string name, Type type, object value)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            this.value = value;
        }

        public string Name { get; private set; }

        internal Type Type { get; private set; }

        public object Value
        {
            get { return value; }
            set
            {
                var old = this.value;
                this.value = SmartComponent.ConvertTo(Type, value);
                owner.PropertyChanged(this, old);
            }
        }

        /// <summary>Sets the value without calling anyone (building and copying components).</summary>
        internal void Store(object newValue)
        {
            value = newValue;
        }
    }

    public class DynamicPropertyCollection : IEnumerable<DynamicProperty>
    {
        private readonly List<DynamicProperty> items = new List<DynamicProperty>();

        /// <summary>The property of that name; an unknown name throws KeyNotFoundException.</summary>
        public DynamicProperty this[string name]
        {
            get
            {
                var p = items.FirstOrDefault(i => i.Name == name);
                if (p == null)
                    throw new KeyNotFoundException("No property '" + name + "'");
                return p;
            }
        }

        internal void Add(DynamicProperty property)
        {
            items.Add(property);
        }

        public IEnumerator<DynamicProperty> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum IOSignalType
    {
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput,
        DigitalGroupInput,
        DigitalGroupOutput
    }

    /// <summary>
    /// An I/O signal: digital and group signals hold an int, analog ones a double. Every
    /// assignment calls the code-behind, then passes the value along connections.
    /// </summary>
    public class IOSignal
    {
        private readonly SmartComponent owner;
        private object value;

        internal IOSignal(SmartComponent owner, string name, IOSignalType type, object value)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            this.value = value ?? SmartComponent.ConvertTo(ValueType, 0);
        }

        public string Name { get; private set; }

        internal IOSignalType Type { get; private set; }

        private Type ValueType
        {
            get { return Type == IOSignalType.AnalogInput || Type == IOSignalType.AnalogOutput ? typeof(double) : typeof(int); }
        }

        public object Value
        {
            get { return value; }
            set
            {
                this.value = SmartComponent.ConvertTo(ValueType, value);
                owner.SignalChanged(this);
            }
        }

        /// <summary>Sets the signal to 1, then to 0.</summary>
        public void Pulse()
        {
            Value = 1;
            Value = 0;
        }
    }

    public class IOSignalCollection : IEnumerable<IOSignal>
    {
        private readonly List<IOSignal> items = new List<IOSignal>();

        /// <summary>The signal of that name; an unknown name throws KeyNotFoundException.</summary>
        public IOSignal this[string name]
        {
            get
            {
                var s = items.FirstOrDefault(i => i.Name == name);
                if (s == null)
                    throw new KeyNotFoundException("No I/O signal '" + name + "'");
                return s;
            }
        }

        internal void Add(IOSignal signal)
        {
            items.Add(signal);
        }

        public IEnumerator<IOSignal> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
