using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// This class is Serializable for binary formatters, and its public get/set properties also
    /// make it work with XmlSerializer, which uses the parameterless constructor below.
    /// </summary>
    [Serializable]
    public class Polygon
    {
        /// <summary>
        /// Information, about the constrained type.
        /// </summary>
        public enum RestrictedMode
        {
            /// <summary>
            /// No constrains.
            /// </summary>
            None = 0,

            /// <summary>
            /// Rectangular constrain.
            /// </summary>
            Rectangle = 1,
        }

        /// <summary>
        /// Initializes a new instance of the Polygon class
        /// </summary>
        public Polygon()
        {
            //set default values
            this.Visible = true;
            // An empty array rather than null, so counting or looping over the points works on a
            // new polygon.
            this.Points = new PointF[] { };
            this.LineWidth = 1f;
            this.LineColor = Color.White;
            this.FillColor = Color.Transparent;
            // These marker settings apply to the vertex markers, which appear only when
            // DrawMarkers is true; that flag starts false.
            this.MarkerStyle = MarkerStyle.Cross;
            this.MarkerSize = 5f;
            this.MarkerLineColor = Color.White;
            this.MarkerLineWidth = 1f;
            this.MarkerFillColor = Color.Transparent;
            // DashPattern and MarkerDashPattern are left null; they are only needed with a custom
            // dash style.
            this.DashStyle = DashStyle.Solid;
            this.MarkerDashStyle = DashStyle.Solid;
            // Holds positions into Points; starts empty, so nothing is selected until an editor
            // fills it.
            this.SelectedPoints = new int[] { };
            // Index is skipped by XmlSerializer and keeps this -1 after loading until SetIndex is
            // called again.
            this.Index = -1;
            // With None, the points are not held to any shape; Rectangle holds the polygon to a
            // rectangular form.
            this.RestrictedPolygonType = RestrictedMode.None;
        }

        /// <summary>
        /// Gets or Sets the points.
        /// </summary>
        public PointF[] Points { get; set; }

        /// <summary>
        /// Gets or Sets the stroke color.
        /// </summary>
        public SerializableColor LineColor { get; set; }

        /// <summary>
        /// Gets or Sets the stroke width.
        /// </summary>
        public float LineWidth { get; set; }

        /// <summary>
        /// Gets or Sets the color value.
        /// </summary>
        public SerializableColor FillColor { get; set; }

        /// <summary>
        /// Gets or Sets the marker display information.
        /// </summary>
        public bool DrawMarkers { get; set; }

        /// <summary>
        /// Gets or Sets the marker style.
        /// </summary>
        public MarkerStyle MarkerStyle { get; set; }

        /// <summary>
        /// Gets or Sets the marker width.
        /// </summary>
        public float MarkerSize { get; set; }

        /// <summary>
        /// Gets or Sets the color value.
        /// </summary>
        public SerializableColor MarkerLineColor { get; set; }

        /// <summary>
        /// Gets or Sets the marker stroke width
        /// </summary>
        public float MarkerLineWidth { get; set; }

        /// <summary>
        /// Gets or Sets the marker color value.
        /// </summary>
        public SerializableColor MarkerFillColor { get; set; }

        /// <summary>
        /// Gets or Sets the dash style.
        /// </summary>
        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// Gets or Sets the dash pattern.
        /// </summary>
        public float[] DashPattern { get; set; }

        /// <summary>
        /// Gets or Sets the markers stroke style.
        /// </summary>
        public DashStyle MarkerDashStyle { get; set; }

        /// <summary>
        /// Gets or Sets the markers custom dash pattern
        /// </summary>
        public float[] MarkerDashPattern { get; set; }

        /// <summary>
        /// Gets or Sets the indication for edit mode.
        /// </summary>
        public bool EditMode { get; set; }

        /// <summary>
        /// Gets or Sets the indication, that points can be append and removes
        /// </summary>
        public bool CanAddAndRemovePoints { get; set; }

        /// <summary>
        /// Gets or Sets the selected points.
        /// </summary>
        public int[] SelectedPoints { get; set; }

        /// <summary>
        /// User defined tag.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets or Sets if the polygon is visible or not.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or Sets the polygon's text.
        /// </summary>
        public object Text { get; set; }

        /// <summary>
        /// Gets or Sets what constrain type is the polygon. <see cref="RestrictedMode"/> for detailed information.
        /// </summary>
        public RestrictedMode RestrictedPolygonType { get; set; }

        /// <summary>
        /// Index of the item.
        /// </summary>
        [XmlIgnore]
        public int Index { get; private set; }

        /// <summary>
        /// Resets the current item Index
        /// </summary>
        public void SetIndex(int value)
        {
            // Index cannot be set from outside except through this method.
            this.Index = value;
        }
    }
}
