/*
 * Builds one settings window for one entry of the shared filter list, editing that Filter object
 * in place rather than a copy. The constructor first grows the list and the entry's Channels array
 * so the index and every curve checkbox exist. Each control writes its new value into the entry
 * and then raises FilterChanged, to which ScriptCurveDisplay reacts by refiltering.
 */
using System;
using System.Windows.Forms;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Settings of one filter of the script curve display (its entry index in
    /// ScriptCurveDisplayOptions.Filters): type, frequencies, order, stop range level and the
    /// curves it applies to.
    /// </summary>
    public class ScriptFilterSelect : DockForm
    {
        /// <summary>
        /// Position of this window's entry in the filter list. It is also appended to the persist
        /// string, so the saved layout names the entry.
        /// </summary>
        private readonly int index;
        private readonly ScriptCurveDisplay.ScriptCurveDisplayOptions.Filter filter;
        /// <summary>
        /// A single top-down column without wrapping that scrolls when the controls don't fit.
        /// </summary>
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };

        public ScriptFilterSelect(Logger.Logger logger, Trace trace, int index, ScriptCurveDisplay.ScriptCurveDisplayOptions scriptCurveDisplayOptions, int channels)
        {
            this.index = index;
            // Adds default filters until the index exists. Index 2 on an empty list adds three
            // entries, so windows may be built in any index order.
            while (scriptCurveDisplayOptions.Filters.Count <= index)
            {
                scriptCurveDisplayOptions.Filters.Add(new ScriptCurveDisplay.ScriptCurveDisplayOptions.Filter());
            }
            filter = scriptCurveDisplayOptions.Filters[index];
            // Array.Resize pads with false, so new curves start outside the filter. A longer array
            // is kept as it is.
            if (filter.Channels.Length < channels)
            {
                bool[] curves = filter.Channels;
                Array.Resize(ref curves, channels);
                filter.Channels = curves;
            }
            Text = "Filter " + (index + 1);
            TabText = Text;
            Controls.Add(panel);

            AddCheckBox("Active", filter.Active, value => filter.Active = value);
            var type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (object filterType in Enum.GetValues(typeof(FilterType)))
            {
                type.Items.Add(filterType);
            }
            type.SelectedItem = filter.FilterType;
            panel.Controls.Add(new Label { Text = "Filter type", AutoSize = true });
            panel.Controls.Add(type);
            // The cast works because the list holds only FilterType values, and DropDownList style
            // allows no free text.
            type.SelectedIndexChanged += (sender, e) => Change(() => filter.FilterType = (FilterType)type.SelectedItem);
            AddNumber("Start frequency [Hz]", 1000000, 1, filter.FrequencyStart, value => filter.FrequencyStart = value);
            AddNumber("Stop frequency [Hz]", 1000000, 1, filter.FrequencyStop, value => filter.FrequencyStop = value);
            // The order control is limited to 3 through 1001. A stored order below 3 is shown as
            // 3, but it is written back only after the control changes.
            AddNumber("Order", 1001, 0, Math.Max(3, filter.Order), value => filter.Order = (int)value).Minimum = 3;
            AddNumber("Level in the stop range [%]", 100, 1, filter.Level, value => filter.Level = value);
            for (int ch = 0; ch < channels; ch++)
            {
                // A copy per pass, since the for variable is shared by all closures and would end
                // at channels.
                int channel = ch;
                AddCheckBox("Curve " + (ch + 1), filter.Channels[ch], value => filter.Channels[channel] = value);
            }
        }

        /// <summary>
        /// Raised after a setting changed.
        /// </summary>
        public event EventHandler FilterChanged;

        public override string GetPersistString()
        {
            return base.GetPersistString() + "," + index;
        }

        /// <summary>
        /// Stores first, then raises the event, so handlers read the new setting.
        /// </summary>
        private void Change(Action change)
        {
            change();
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        private void AddCheckBox(string text, bool value, Action<bool> set)
        {
            var checkBox = new CheckBox { Text = text, Checked = value, AutoSize = true };
            checkBox.CheckedChanged += (sender, e) => Change(() => set(checkBox.Checked));
            panel.Controls.Add(checkBox);
        }

        private NumericUpDown AddNumber(string text, decimal maximum, int decimals, double value, Action<double> set)
        {
            // The stored value is capped at the control maximum before assignment, because
            // NumericUpDown rejects a Value above Maximum.
            var number = new NumericUpDown { Maximum = maximum, DecimalPlaces = decimals, Value = Math.Min(maximum, (decimal)value) };
            number.ValueChanged += (sender, e) => Change(() => set((double)number.Value));
            panel.Controls.Add(new Label { Text = text, AutoSize = true });
            panel.Controls.Add(number);
            return number;
        }
    }
}
