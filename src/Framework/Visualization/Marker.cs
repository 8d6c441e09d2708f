using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Marker data object.
    /// </summary>
    [Serializable]
    public class Marker
    {
        /// <summary>
        /// the index of the item for which operation is performed
        /// </summary>
        [XmlIgnore]
        public int Index { get; private set; }

        /// <summary>
        /// Gets or Sets the X-axis value when the marker is created.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// Gets or Sets the Y-axis value when the marker is created.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Gets or Sets the size of the marker.
        /// </summary>
        public float Size { get; set; }

        /// <summary>
        /// Gets or Sets the marker style.
        /// </summary>
        public MarkerStyle MarkerStyle { get; set; }

        /// <summary>
        /// Gets or Sets the stroke color of the marker.
        /// </summary>
        public SerializableColor LineColor { get; set; }

        /// <summary>
        /// get or Sets the stroke width of the marker.
        /// </summary>
        public float LineWidth { get; set; }

        /// <summary>
        /// Gets or Sets the color of the marker.
        /// </summary>
        public SerializableColor FillColor { get; set; }

        /// <summary>
        /// Gets or Sets the DashStyle.
        /// </summary>
        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// Gets or Sets the DashPattern.
        /// </summary>
        public float[] DashPattern { get; set; }

        /// <summary>
        /// Gets or Sets the marker text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or Sets the Font.
        /// </summary>
        public SerializableFont TextFont { get; set; }

        /// <summary>
        /// Gets or Sets the text color
        /// </summary>
        public SerializableColor TextColor { get; set; }

        /// <summary>
        /// Gets or Sets the ContentAlignment
        /// </summary>
        public ContentAlignment Alignment { get; set; }
        
        /// <summary>
        /// Gets or Sets a value indicating whether the marker and its related text is draw on the screen
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or Sets the user tag  
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets or Sets the marker polygon index
        /// </summary>
        public int PolygonIndex
        {
            // -1 means no polygon, as set in the constructor.
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the Marker class
        /// </summary>
        public Marker()
        {
            //set default values
            this.Index = -1;
            // -1 means the marker is not attached to any polygon; a valid polygon position is zero
            // or greater.
            this.PolygonIndex = -1;
            this.Visible = true;
            this.X = 0f;
            this.Y = 0f;
            this.Size = 5f;
            this.MarkerStyle = MarkerStyle.Cross;
            this.LineWidth = 1f;
            // Color converts to SerializableColor here, so the colour can be written out through
            // XML serialization.
            this.LineColor = Color.White;
            // A transparent fill leaves only the outline drawn, so a new marker shows as a white
            // stroke with nothing filled in.
            this.FillColor = Color.Transparent;
            // DashPattern is left null; with a Solid dash style no pattern is needed.
            this.DashStyle = DashStyle.Solid;
            // Text starts empty rather than null, so code that reads it can skip a null check
            // until a caller assigns null.
            this.Text = string.Empty;
            // SystemFonts.DefaultFont depends on the machine, so two machines may start a new
            // marker with different fonts.
            this.TextFont = SystemFonts.DefaultFont;
            this.TextColor = Color.White;
            this.Alignment = ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Resets the current item Index
        /// </summary>
        public void SetIndex(int value)
        {
            // Index has a private setter and is skipped by XmlSerializer, so after loading it
            // stays at -1 until the owner calls this again.
            this.Index = value;
        }
    }
}
