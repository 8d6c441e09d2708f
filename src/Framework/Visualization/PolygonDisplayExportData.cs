using System;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Export data format class.
    /// </summary>
    [Serializable]
    public class PolygonDisplayExportData : OptionsBase
    {
        /// <summary>
        /// Gets or Sets the polygons
        /// </summary>
        public Polygon[] Polygons { get; set; }

        /// <summary>
        /// Gets or Sets the markers
        /// </summary>
        public Marker[] Markers { get; set; }

        /// <summary>
        /// Gets or Sets the lines
        /// </summary>
        public DisplayLine[] Lines { get; set; }

        /// <summary>
        /// Gets or Sets the labels
        /// </summary>
        public Marker[] Labels { get; set; }

        /// <summary>
        /// Gets or Sets the maximum x-axis value
        /// </summary>
        public float XMax { get; set; }

        /// <summary>
        /// Gets or Sets the minimum x-axis value
        /// </summary>
        public float XMin { get; set; }

        /// <summary>
        /// Gets or Sets the maximum y-axis value
        /// </summary>
        public float YMax { get; set; }

        /// <summary>
        /// Gets or Sets the minimum y-axis value
        /// </summary>
        public float YMin { get; set; }

        /// <summary>
        /// Initializes an instance of the PolygonDisplayExportData class
        /// </summary>
        public PolygonDisplayExportData()
        {
            // Every array starts empty rather than null, so a display exported with no items still
            // writes empty collections and loops over the result need no null checks.
            this.Polygons = new Polygon[] { };
            this.Markers = new Marker[] { };
            this.Lines = new DisplayLine[] { };
            // Labels reuse the Marker type, so a label carries a position, text, font and
            // alignment just as a marker does.
            this.Labels = new Marker[] { };
            // The axis ranges default to 0 to 1 on both axes (the minimums keep the float default
            // of 0), so a new range has a width of 1 and not 0.
            this.XMax = 1;
            this.YMax = 1;
        }
    }
}
