// Stand-in for the gauge library's model (PerpetuumSoft.Instrumentation), a renderer that is not
// rebuilt here: only the members the instrument calls, holding the values it sets and reads.
using System;
using System.Collections.Generic;

namespace PerpetuumSoft.Framework.Model {
    public delegate void PropertyEventHandler(object sender, EventArgs e);
}

namespace PerpetuumSoft.Instrumentation.Model {
    using PerpetuumSoft.Framework.Model;

    public class Element {
        private bool visible = true;

        public string Name { get; set; }
        public Element Parent { get; private set; }
        public List<Element> Children { get; } = new List<Element>();

        public bool Visible {
            get { return visible; }
            set { visible = value; OnChanged(); }
        }

        public void Add(Element child) {
            child.Parent = this;
            Children.Add(child);
        }

        protected void OnChanged() {
            Element root = this;
            while (root.Parent != null) {
                root = root.Parent;
            }
            Instrument instrument = root as Instrument;
            if (instrument != null && instrument.Changed != null) {
                instrument.Changed(this, EventArgs.Empty);
            }
        }
    }

    public class Group : Element { }

    public class Needle : Element { }

    public class Scale : Element {
        private double maximum = 100;

        public double Maximum {
            get { return maximum; }
            set { maximum = value; OnChanged(); }
        }
    }

    public class Slider : Element {
        private double value;

        public event PropertyEventHandler ValueChanged;

        public double Value {
            get { return value; }
            set {
                if (this.value == value) {
                    return;
                }
                this.value = value;
                OnChanged();
                if (ValueChanged != null) {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>The scale that holds this slider, which gives its range.</summary>
        public Scale Scale {
            get {
                Element holder = Parent;
                while (holder != null && !(holder is Scale)) {
                    holder = holder.Parent;
                }
                return (Scale)holder;
            }
        }
    }

    public class Joint : Element {
        private double radius;

        public double X { get; set; }
        public double Y { get; set; }

        public double Radius {
            get { return radius; }
            set { radius = value; OnChanged(); }
        }
    }

    public class Instrument : Element {
        public EventHandler Changed;

        public Element GetObject(string name) {
            return Find(this, name);
        }

        public void Recalculate() {
            OnChanged();
        }

        private static Element Find(Element element, string name) {
            if (element.Name == name) {
                return element;
            }
            foreach (Element child in element.Children) {
                Element found = Find(child, name);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
