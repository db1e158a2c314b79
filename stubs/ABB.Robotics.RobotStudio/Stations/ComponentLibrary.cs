// Stand-in of the simulation host's API: it loads component definitions as the host loads a component library.
namespace ABB.Robotics.RobotStudio.Stations
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ABB.Robotics.Math;

    /// <summary>
    /// Makes smart components from the definitions in ComponentDefinitions.xml, which ships beside
    /// the assemblies: properties (type, default), I/O signals, child components, groups, parts
    /// and lights, references between them, internal bindings and connections, and the code-behind.
    /// </summary>
    public static class ComponentLibrary
    {
        public const string FileName = "ComponentDefinitions.xml";

        private static XElement library;

        /// <summary>A new component made from the definition of that name.</summary>
        public static SmartComponent Create(string definition)
        {
            if (library == null)
            {
                var folder = Path.GetDirectoryName(new Uri(typeof(ComponentLibrary).Assembly.CodeBase).LocalPath);
                library = XDocument.Load(Path.Combine(folder, FileName)).Root;
            }
            var def = library.Elements("Component").FirstOrDefault(c => (string)c.Attribute("Name") == definition);
            if (def == null)
                throw new ArgumentException("No component definition '" + definition + "'");
            var sc = new SmartComponent { Name = definition };
            var pending = new List<Action>();
            Build(sc, def, sc, pending);
            foreach (var resolve in pending)
                resolve();
            return sc;
        }

        private static void Build(SmartComponent sc, XElement def, IHasGraphicComponents into, List<Action> pending)
        {
            if (def.Attribute("CodeBehind") != null)
            {
                sc.CodeBehindLocation = (string)def.Attribute("CodeBehind");
                sc.CodeBehind = SmartComponent.CreateCodeBehind(sc.CodeBehindLocation);
            }
            foreach (var e in def.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "Property":
                        var p = new DynamicProperty(sc, (string)e.Attribute("Name"), TypeOf((string)e.Attribute("Type")), null);
                        p.Store(Parse(p.Type, (string)e.Attribute("Value")));
                        sc.Properties.Add(p);
                        Reference(sc, p.Name, e, pending);
                        break;
                    case "Signal":
                        sc.IOSignals.Add(new IOSignal(sc, (string)e.Attribute("Name"),
                            (IOSignalType)Enum.Parse(typeof(IOSignalType), (string)e.Attribute("Type")), null));
                        break;
                    case "Binding":
                        var bs = End(sc, (string)e.Attribute("Source"));
                        var bt = End(sc, (string)e.Attribute("Target"));
                        pending.Add(() => sc.Bindings.Add(new PropertyBinding(bs.Item1(), bs.Item2, bt.Item1(), bt.Item2)));
                        break;
                    case "Connection":
                        var cs = End(sc, (string)e.Attribute("Source"));
                        var ct = End(sc, (string)e.Attribute("Target"));
                        pending.Add(() => sc.Connections.Add(new IOConnection(cs.Item1(), cs.Item2, ct.Item1(), ct.Item2)));
                        break;
                    default:
                        into.GraphicComponents.Add(Child(sc, e, pending));
                        break;
                }
            }
        }

        /// <summary>A child: Component (from another definition, with Value overrides), Group, Part or Light.</summary>
        private static GraphicComponent Child(SmartComponent owner, XElement e, List<Action> pending)
        {
            GraphicComponent gc;
            switch (e.Name.LocalName)
            {
                case "Component":
                    var child = Create((string)e.Attribute("Definition"));
                    foreach (var v in e.Elements("Value"))
                    {
                        var p = child.Properties[(string)v.Attribute("Name")];
                        if (v.Attribute("Value") != null)
                            p.Store(Parse(p.Type, (string)v.Attribute("Value")));
                        Reference(owner, child, p.Name, v, pending);
                    }
                    gc = child;
                    break;
                case "Group":
                    var group = new GraphicComponentGroup();
                    foreach (var c in e.Elements())
                        group.GraphicComponents.Add(Child(owner, c, pending));
                    gc = group;
                    break;
                case "Part":
                    gc = new Part();
                    break;
                case "Light":
                    gc = new Light();
                    break;
                default:
                    throw new FormatException("Unknown element '" + e.Name + "' in a component definition");
            }
            gc.Name = (string)e.Attribute("Name");
            if (e.Attribute("Visible") != null)
                gc.Visible = (bool)e.Attribute("Visible");
            if (e.Attribute("Color") != null)
                gc.Color = Color.FromName((string)e.Attribute("Color"));
            return gc;
        }

        private static void Reference(SmartComponent sc, string property, XElement e, List<Action> pending)
        {
            Reference(sc, sc, property, e, pending);
        }

        /// <summary>Ref="Name" makes the property point to the object of that name inside the component being made.</summary>
        private static void Reference(SmartComponent scope, SmartComponent sc, string property, XElement e, List<Action> pending)
        {
            var name = (string)e.Attribute("Ref");
            if (name != null)
                pending.Add(() => sc.Properties[property].Store(Find(scope, name)));
        }

        /// <summary>"Member" is on the component itself, "Child.Member" on the child component of that name.</summary>
        private static Tuple<Func<ProjectObject>, string> End(SmartComponent sc, string path)
        {
            var dot = path.IndexOf('.');
            if (dot < 0)
                return Tuple.Create<Func<ProjectObject>, string>(() => sc, path);
            var name = path.Substring(0, dot);
            return Tuple.Create<Func<ProjectObject>, string>(() => Find(sc, name), path.Substring(dot + 1));
        }

        private static ProjectObject Find(IHasGraphicComponents scope, string name)
        {
            foreach (var gc in scope.GraphicComponents)
            {
                if (gc.Name == name)
                    return gc;
                var inner = gc is IHasGraphicComponents ? Find((IHasGraphicComponents)gc, name) : null;
                if (inner != null)
                    return inner;
            }
            return null;
        }

        private static Type TypeOf(string name)
        {
            switch (name)
            {
                case "Double": return typeof(double);
                case "Int32": return typeof(int);
                case "Boolean": return typeof(bool);
                case "String": return typeof(string);
                case "Vector3": return typeof(Vector3);
            }
            return typeof(SmartComponent).Assembly.GetType("ABB.Robotics.RobotStudio.Stations." + name)
                ?? typeof(SmartComponent).Assembly.GetType("ABB.Robotics.RobotStudio." + name, true);
        }

        private static object Parse(Type type, string text)
        {
            if (text == null)
                return type == typeof(string) ? string.Empty : type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(Vector3))
            {
                var v = text.Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Vector3(v[0], v[1], v[2]);
            }
            if (type == typeof(string))
                return text;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
