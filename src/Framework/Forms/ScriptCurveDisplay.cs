/*
 * Draws the curve data a script hands to SetData, either as filtered by the active filters of the
 * shared options or, if none apply, as given. Each ScriptFilterSelect change and each SetData call
 * reruns ShowCurves, which rebuilds the curves field and asks for a repaint. OnPaint then reads
 * only the stored fields: curves, the per-curve names, display indexes, scale sides and ranges,
 * plus the title and sample rate. It splits the window into stacked graphs and gives each graph a
 * left and a right scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Draws the curves a script sends (ScriptInterface.SetScriptCurveDisplay), after the filters
    /// of the filter selects, one graph per display index or all in one graph. A curve with
    /// scaleRight uses the right-hand scale of its graph.
    /// </summary>
    public class ScriptCurveDisplay : DockForm
    {
        /// <summary>
        /// Curve colours by curve index, repeating after eight: curve 9 is blue again.
        /// </summary>
        private static readonly Color[] Colors = { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Brown, Color.Magenta, Color.DarkCyan };
        private readonly ScriptCurveDisplayOptions options;
        private readonly FilterDisplay filterDisplay;
        private readonly Logger.Logger logger;
        private readonly FIR fir = new FIR();
        /// <summary>
        /// Raw samples from the last SetData call, kept so a filter change can refilter them.
        /// </summary>
        private double[,] data;
        /// <summary>
        /// What OnPaint draws: either the filter output or the same array as data.
        /// </summary>
        private double[,] curves;
        private double samplesPerSecond;
        private string title;
        private string[] names;
        private bool[] scaleRight;
        private int[] displayIndex;
        private double[] minimum;
        private double[] maximum;

        /// <summary>
        /// Settings of the display and of its filters (stored in ScriptEngineOptions).
        /// </summary>
        [Serializable]
        public class ScriptCurveDisplayOptions
        {
            public ScriptCurveDisplayOptions()
            {
                Filters = new List<Filter>();
            }

            public bool AllChannelsInOneGraph { get; set; }

            /// <summary>
            /// The settings of each filter select, by its index.
            /// </summary>
            public List<Filter> Filters { get; set; }

            /// <summary>
            /// One filter; Channels marks the curves it applies to. Level is the gain in percent
            /// in the stop range.
            /// </summary>
            [Serializable]
            public class Filter
            {
                public Filter()
                {
                    FrequencyStart = 10;
                    FrequencyStop = 100;
                    Order = 31;
                    Channels = new bool[0];
                }

                public bool Active { get; set; }
                public FilterType FilterType { get; set; }
                public double FrequencyStart { get; set; }
                public double FrequencyStop { get; set; }
                public int Order { get; set; }
                public double Level { get; set; }
                public bool[] Channels { get; set; }
            }
        }

        /// <summary>
        /// logger, trace and instanceName may be null (the main form passes null): the main form's
        /// logger and the default title are taken then; the display writes no trace.
        /// </summary>
        public ScriptCurveDisplay(MainForm mainForm, ScriptCurveDisplayOptions scriptCurveDisplayOptions, ScriptFilterSelect[] scriptFilterSelects,
            FilterDisplay filterDisplay, Logger.Logger logger, Trace trace, string instanceName)
        {
            options = scriptCurveDisplayOptions;
            this.filterDisplay = filterDisplay;
            // Only the logger falls back here; the trace argument is not stored.
            this.logger = logger ?? mainForm.Logger;
            Text = instanceName ?? "Script curve display";
            TabText = Text;
            DoubleBuffered = true;
            foreach (ScriptFilterSelect filterSelect in scriptFilterSelects)
            {
                // Each filter window reruns ShowCurves on the stored data, so a filter edit shows
                // without new data from the script.
                filterSelect.FilterChanged += (sender, e) => ShowCurves();
            }
        }

        /// <summary>
        /// data is indexed [curve, sample]. With setAllChannelsInOneGrahph the option
        /// AllChannelsInOneGraph is set to allChannelsInOneGrahph. The arrays per curve may be null
        /// or shorter than the number of curves: missing names are "Curve n", missing display
        /// indexes the curve number, missing ranges follow the data.
        /// </summary>
        public void SetData(string cardName, double[,] data, double samplesPerSecond, string[] dataNames, bool setAllChannelsInOneGrahph, bool allChannelsInOneGrahph,
            bool[] scaleRight, int[] displayIndex, double[] minimum, double[] maximum)
        {
            // The flag keeps the user's one-graph choice unless the script asks to override it.
            if (setAllChannelsInOneGrahph)
            {
                options.AllChannelsInOneGraph = allChannelsInOneGrahph;
            }
            this.data = data;
            this.samplesPerSecond = samplesPerSecond;
            title = cardName;
            names = dataNames;
            this.scaleRight = scaleRight;
            this.displayIndex = displayIndex;
            this.minimum = minimum;
            this.maximum = maximum;
            ShowCurves();
        }

        private void ShowCurves()
        {
            curves = data;
            // Only active filters take part, in list order.
            ScriptCurveDisplayOptions.Filter[] filters = options.Filters.Where(f => f.Active).ToArray();
            // Filtering needs data, at least one active filter and at least 8 samples per curve.
            // Otherwise the raw data is drawn and the filter view is cleared.
            if (data != null && filters.Length > 0 && data.GetLength(1) >= 8)
            {
                try
                {
                    // A filter applies to a curve only where its Channels entry is true. A
                    // Channels array shorter than the curve count leaves the rest false, and extra
                    // entries are ignored.
                    var channelActive = new bool[filters.Length, data.GetLength(0)];
                    for (int i = 0; i < filters.Length; i++)
                    {
                        for (int ch = 0; ch < data.GetLength(0) && ch < filters[i].Channels.Length; ch++)
                        {
                            channelActive[i, ch] = filters[i].Channels[ch];
                        }
                    }
                    fir.Setup(samplesPerSecond, filters.Select(f => f.FilterType).ToArray(), channelActive, filters.Select(f => f.FrequencyStart).ToArray(),
                        filters.Select(f => f.FrequencyStop).ToArray(), filters.Select(f => f.Order).ToArray(), filters.Select(f => f.Level).ToArray(),
                        (uint)data.GetLength(1), FFTWindow.FFTWindowType.Hanning);
                    // The result is assigned only if Setup and Filter both succeed. If either
                    // throws, the error is logged, curves stays the raw data and the filter view
                    // keeps its previous state.
                    curves = fir.Filter(data, false);
                    filterDisplay?.SetFilter(fir.FilterActiv ? fir.Coefficients : null, samplesPerSecond);
                }
                catch (Exception ex)
                {
                    logger.Log(GetType().ToString(), LogLevel.Error, ex);
                }
            }
            else
            {
                filterDisplay?.SetFilter(null, samplesPerSecond);
            }
            Invalidate();
        }

        /// <summary>
        /// Per-curve lookup for the optional arrays: a null array or an index past its end gives
        /// the fallback.
        /// </summary>
        private static T Item<T>(T[] array, int index, T fallback)
        {
            return array != null && index < array.Length ? array[index] : fallback;
        }

        /// <summary>
        /// Minimum or maximum over all samples of one curve. Requires at least one sample, which
        /// OnPaint ensures.
        /// </summary>
        private double Extreme(int ch, bool max)
        {
            double value = curves[ch, 0];
            for (int i = 1; i < curves.GetLength(1); i++)
            {
                value = max ? Math.Max(value, curves[ch, i]) : Math.Min(value, curves[ch, i]);
            }
            return value;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // At least two samples are needed, since the x position divides by count - 1.
            if (curves == null || curves.GetLength(0) == 0 || curves.GetLength(1) < 2)
            {
                return;
            }
            Graphics g = e.Graphics;
            int channels = curves.GetLength(0), count = curves.GetLength(1);
            // Graph index per curve: 0 for all curves in one-graph mode, else the display index
            // (default the curve number) clamped to 0 or more.
            int[] pane = Enumerable.Range(0, channels).Select(ch => options.AllChannelsInOneGraph ? 0 : Math.Max(0, Item(displayIndex, ch, ch))).ToArray();
            // Graphs run from 0 to the highest index, so gaps stay as empty frames. Display
            // indexes {0, 2} give three graphs with the middle one empty.
            int panes = pane.Max() + 1;
            int top = string.IsNullOrEmpty(title) ? 0 : Font.Height;
            // A title row and a bottom row for the time axis labels are reserved first. The
            // remaining height is split evenly among the graphs.
            int height = Math.Max(1, (ClientSize.Height - top - Font.Height) / panes);
            g.DrawString(title ?? string.Empty, Font, Brushes.Black, 50, 0);
            for (int p = 0; p < panes; p++)
            {
                // Each frame leaves 60 pixels on each side for the scale labels and 5 pixels above
                // and below.
                var r = new Rectangle(60, top + p * height + 5, Math.Max(1, ClientSize.Width - 120), Math.Max(1, height - 10));
                g.DrawRectangle(Pens.Gray, r);
                // Shared by both scale sides, so right-scale names are listed below the left-scale
                // names.
                int legend = 0;
                foreach (bool right in new[] { false, true })
                {
                    int[] side = Enumerable.Range(0, channels).Where(ch => pane[ch] == p && Item(scaleRight, ch, false) == right).ToArray();
                    if (side.Length == 0)
                    {
                        continue;
                    }
                    // Each side's range spans all its curves, using a given minimum or maximum
                    // where present and the curve's own extreme otherwise.
                    double min = side.Min(ch => Item(minimum, ch, Extreme(ch, false)));
                    double max = side.Max(ch => Item(maximum, ch, Extreme(ch, true)));
                    // A flat or inverted range would divide by zero below. A flat curve at 3 gets
                    // the range 3 to 4 and is drawn on the bottom edge.
                    if (max <= min)
                    {
                        max = min + 1;
                    }
                    int x = right ? r.Right + 2 : 2;
                    g.DrawString(max.ToString("G4"), Font, Brushes.Black, x, r.Top);
                    g.DrawString(min.ToString("G4"), Font, Brushes.Black, x, r.Bottom - Font.Height);
                    // Thins the drawn points to about two per pixel. 10000 samples in a 1000-pixel
                    // frame give step 5, or 2000 points.
                    int step = Math.Max(1, count / Math.Max(1, 2 * r.Width));
                    foreach (int ch in side)
                    {
                        var points = new List<PointF>();
                        for (int i = 0; i < count; i += step)
                        {
                            double y = r.Bottom - (curves[ch, i] - min) / (max - min) * r.Height;
                            // Dividing by count - 1 puts the last sample on the right edge. Values
                            // outside the range are clamped to the frame edges.
                            points.Add(new PointF(r.Left + (float)i * r.Width / (count - 1), (float)Math.Max(r.Top, Math.Min(r.Bottom, y))));
                        }
                        using (var brush = new SolidBrush(Colors[ch % Colors.Length]))
                        using (var pen = new Pen(brush))
                        {
                            g.DrawLines(pen, points.ToArray());
                            g.DrawString(Item(names, ch, "Curve " + (ch + 1)) + (right ? " (right)" : string.Empty), Font, brush, r.Left + 5, r.Top + 2 + legend++ * Font.Height);
                        }
                    }
                }
            }
            // The right axis label is the duration, e.g. 1000 samples at 500 per second give "2
            // s". Without a positive rate, the sample count is shown instead.
            string end = samplesPerSecond > 0 ? (count / samplesPerSecond).ToString("G4") + " s" : count + " samples";
            g.DrawString("0", Font, Brushes.Black, 60, top + panes * height);
            g.DrawString(end, Font, Brushes.Black, ClientSize.Width - 60 - g.MeasureString(end, Font).Width, top + panes * height);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The layout depends on the client size, so the whole window is redrawn.
            Invalidate();
        }
    }
}
