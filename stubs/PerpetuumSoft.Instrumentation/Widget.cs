// Stand-in for the gauge library's Windows Forms widget (PerpetuumSoft.Instrumentation), a renderer
// that is not rebuilt here. It reads a plain XML design, paints each visible element plainly as a
// line of text (joints as circles), finds the joint under a point and turns a joint's slider when
// it is dragged.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PerpetuumSoft.Instrumentation.Model;

namespace PerpetuumSoft.Instrumentation.Windows.Forms {
    public class Widget : UserControl {
        private string instrumentationStream;
        private double zoomScale = 1.0;
        private Joint draggedJoint;

        public Instrument Instrument { get; private set; } = new Instrument();

        public bool HideFocusRectangle { get; set; }

        public double ZoomScale {
            get { return zoomScale; }
            set { zoomScale = value; Invalidate(); }
        }

        /// <summary>The design: one XML element per model element, attributes for its properties.</summary>
        public string InstrumentationStream {
            get { return instrumentationStream; }
            set {
                instrumentationStream = value;
                Instrument = (Instrument)Parse(XElement.Parse(value));
                Instrument.Changed += delegate { Invalidate(); };
                Invalidate();
            }
        }

        private static Element Parse(XElement node) {
            Type type = typeof(Element).Assembly.GetType(typeof(Element).Namespace + "." + node.Name.LocalName, true);
            Element element = (Element)Activator.CreateInstance(type);
            foreach (XAttribute attribute in node.Attributes()) {
                var property = type.GetProperty(attribute.Name.LocalName);
                property.SetValue(element, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (XElement child in node.Elements()) {
                element.Add(Parse(child));
            }
            return element;
        }

        /// <summary>The visible joint under the point, else the instrument itself.</summary>
        public Element GetElementAt(int x, int y) {
            double designX = x / zoomScale, designY = y / zoomScale;
            Joint joint = VisibleElements(Instrument).OfType<Joint>().LastOrDefault(j =>
                Math.Sqrt((designX - j.X) * (designX - j.X) + (designY - j.Y) * (designY - j.Y)) <= j.Radius);
            return (Element)joint ?? Instrument;
        }

        private static System.Collections.Generic.IEnumerable<Element> VisibleElements(Element element) {
            if (!element.Visible) {
                yield break;
            }
            yield return element;
            foreach (Element child in element.Children) {
                foreach (Element visible in VisibleElements(child)) {
                    yield return visible;
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            draggedJoint = e.Button == MouseButtons.Left ? GetElementAt(e.X, e.Y) as Joint : null;
            base.OnMouseDown(e);
        }

        /// <summary>Dragging a joint sets its slider from the pointer's angle around the joint's
        /// centre, clockwise from the top, in whole steps over 0..Maximum of the slider's scale.</summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            Slider slider = draggedJoint == null ? null : draggedJoint.Children.OfType<Slider>().FirstOrDefault();
            if (slider != null && slider.Scale != null) {
                double angle = Math.Atan2(e.X / zoomScale - draggedJoint.X, draggedJoint.Y - e.Y / zoomScale) * 180 / Math.PI;
                if (angle < 0) {
                    angle += 360;
                }
                slider.Value = Math.Round(angle / 360 * slider.Scale.Maximum);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            draggedJoint = null;
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            e.Graphics.ScaleTransform((float)zoomScale, (float)zoomScale);
            float line = 4;
            foreach (Element element in VisibleElements(Instrument)) {
                Joint joint = element as Joint;
                if (joint != null) {
                    e.Graphics.DrawEllipse(Pens.White, (float)(joint.X - joint.Radius), (float)(joint.Y - joint.Radius),
                        (float)(2 * joint.Radius), (float)(2 * joint.Radius));
                }
                Slider slider = element as Slider;
                string text = slider == null ? element.Name : element.Name + " " + slider.Value.ToString("0.##", CultureInfo.InvariantCulture);
                e.Graphics.DrawString(text, Font, Brushes.White, 4, line);
                line += Font.Height;
            }
        }
    }
}
