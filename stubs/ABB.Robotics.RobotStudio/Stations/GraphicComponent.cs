// Stand-in of the simulation host's API: graphic components, their tree and their transforms.
namespace ABB.Robotics.RobotStudio.Stations
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using ABB.Robotics.Math;

    /// <summary>Where a graphic component sits: local to its parent; global is the parent's global x local.</summary>
    public class Transform
    {
        private readonly GraphicComponent owner;

        internal Transform(GraphicComponent owner)
        {
            this.owner = owner;
            Matrix = Matrix4.Identity;
        }

        public Matrix4 Matrix { get; set; }

        public Matrix4 GlobalMatrix
        {
            get { return ParentGlobal() * Matrix; }
            set { Matrix = ParentGlobal().Inverse() * value; }
        }

        /// <summary>The local translation along x.</summary>
        public double X
        {
            get { return Matrix.t.x; }
        }

        private Matrix4 ParentGlobal()
        {
            var parent = owner.Parent as GraphicComponent;
            return parent == null ? Matrix4.Identity : parent.Transform.GlobalMatrix;
        }
    }

    public abstract class GraphicComponent : ProjectObject
    {
        protected GraphicComponent()
        {
            Transform = new Transform(this);
            Visible = true;
            Color = Color.Gray;
        }

        public Transform Transform { get; private set; }

        public bool Visible { get; set; }

        public Color Color { get; set; }

        /// <summary>A copy of this component and everything in it; map records each original's copy.</summary>
        internal GraphicComponent Copy(Dictionary<ProjectObject, ProjectObject> map)
        {
            var copy = NewEmpty();
            map[this] = copy;
            copy.Name = Name;
            copy.Visible = Visible;
            copy.Color = Color;
            copy.Transform.Matrix = Transform.Matrix;
            CopyContents(copy, map);
            return copy;
        }

        internal abstract GraphicComponent NewEmpty();

        internal virtual void CopyContents(GraphicComponent copy, Dictionary<ProjectObject, ProjectObject> map)
        {
            var from = this as IHasGraphicComponents;
            if (from != null)
                foreach (var child in from.GraphicComponents)
                    ((IHasGraphicComponents)copy).GraphicComponents.Add(child.Copy(map));
        }
    }

    public class Part : GraphicComponent
    {
        internal override GraphicComponent NewEmpty()
        {
            return new Part();
        }
    }

    /// <summary>A light; it is placed among graphic components so that a component can hold it.</summary>
    public class Light : GraphicComponent
    {
        public Light()
        {
            Color = Color.White;
        }

        internal override GraphicComponent NewEmpty()
        {
            return new Light();
        }
    }

    public interface IHasGraphicComponents
    {
        GraphicComponentCollection GraphicComponents { get; }
    }

    public class GraphicComponentGroup : GraphicComponent, IHasGraphicComponents
    {
        public GraphicComponentGroup()
        {
            GraphicComponents = new GraphicComponentCollection(this);
        }

        public GraphicComponentCollection GraphicComponents { get; private set; }

        internal override GraphicComponent NewEmpty()
        {
            return new GraphicComponentGroup();
        }
    }

    /// <summary>The children of a station, group or smart component; adding sets the parent.</summary>
    public class GraphicComponentCollection : IEnumerable<GraphicComponent>
    {
        private readonly ProjectObject owner;
        private readonly List<GraphicComponent> items = new List<GraphicComponent>();

        internal GraphicComponentCollection(ProjectObject owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>Adds the component, taking it out of its former parent first; its local matrix is kept.</summary>
        public void Add(GraphicComponent gc)
        {
            var former = gc.Parent as IHasGraphicComponents;
            if (former != null)
                former.GraphicComponents.Remove(gc);
            items.Add(gc);
            gc.Parent = owner;
        }

        /// <summary>Detaches the component.</summary>
        public void Remove(GraphicComponent gc)
        {
            if (items.Remove(gc))
                gc.Parent = null;
        }

        /// <summary>Detaches the component and, when delete is true, deletes it.</summary>
        public void Remove(GraphicComponent gc, bool delete)
        {
            Remove(gc);
            if (delete)
                gc.Delete();
        }

        public void Clear()
        {
            foreach (var gc in items.ToArray())
                Remove(gc);
        }

        public IEnumerator<GraphicComponent> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
