/*
 * Keeps a bounded, level-tagged history of log lines and mirrors it into a TraceView with time,
 * level, source and message columns. AddLine stores every line whatever the filter. Changing the
 * level in the combo box therefore rebuilds the view from the history, which can bring back lines
 * hidden before. Clear empties both the history and the view. The history list is shared between
 * callers and guarded by locking on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Logger
{
    /// <summary>
    /// The window of the log: the last lines with time, level, source and message. The level box
    /// hides the lines below the chosen level; Clear empties the window.
    /// </summary>
    public class LogMonitor : DockForm
    {
        /// <summary>
        /// Every added line with its level, oldest first, capped at TraceView.MaxLines. Filtered
        /// lines are kept too, so a lower filter can show them later.
        /// </summary>
        private readonly List<KeyValuePair<LogLevel, TraceViewMessage>> lines = new List<KeyValuePair<LogLevel, TraceViewMessage>>();
        private readonly TraceView traceView = new TraceView { Dock = DockStyle.Fill };
        private readonly ComboBox levelComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private LogLevel shownLevel;

        public LogMonitor(string monitorName)
        {
            Text = "Logger " + monitorName;
            TabText = "Logger";
            traceView.Columns.Add("Time", 140);
            traceView.Columns.Add("Level", 90);
            traceView.Columns.Add("Source", 160);
            traceView.Columns.Add("Message", 800);
            levelComboBox.Items.AddRange(Array.ConvertAll((LogLevel[])Enum.GetValues(typeof(LogLevel)), level => (object)level));
            // Selected before the handler is attached, so construction does not trigger a
            // ShowLines rebuild and shownLevel keeps its default until the user picks a level.
            levelComboBox.SelectedIndex = 0;
            levelComboBox.SelectedIndexChanged += (sender, e) => ShowLines((LogLevel)levelComboBox.SelectedItem);
            // The button keeps its own height: under Mono a lower one leaves out the label.
            var clearButton = new Button { Text = "Clear", Left = 130, Top = 0 };
            clearButton.Click += (sender, e) => Clear();
            var panel = new Panel { Dock = DockStyle.Top, Height = clearButton.Height + 2 };
            panel.Controls.Add(levelComboBox);
            panel.Controls.Add(clearButton);
            Controls.Add(traceView);
            Controls.Add(panel);
        }

        /// <summary>
        /// Adds a line; may be called from any thread.
        /// </summary>
        public void AddLine(DateTime time, string source, LogLevel logLevel, string message)
        {
            // The monitor shows time to tenths of a second. The line's color is fixed here from
            // its level and does not change when the filter does.
            var line = new TraceViewMessage(new List<string> { time.ToString("yyyy-MM-dd HH:mm:ss.f"), logLevel.ToString(), source, message }, GetColor(logLevel));
            lock (lines)
            {
                lines.Add(new KeyValuePair<LogLevel, TraceViewMessage>(logLevel, line));
                // Adding one line past the cap drops the oldest, so the history never holds more
                // than MaxLines.
                if (lines.Count > TraceView.MaxLines)
                {
                    lines.RemoveAt(0);
                }
            }
            // Lines below the chosen filter are stored but not shown.
            if (logLevel >= shownLevel)
            {
                traceView.AddLogLine(line);
            }
        }

        public void Clear()
        {
            lock (lines)
            {
                lines.Clear();
            }
            traceView.Clear();
        }

        private void ShowLines(LogLevel level)
        {
            shownLevel = level;
            // The view is emptied and refilled from the history, so lines from before the change
            // appear under the new filter.
            traceView.Clear();
            lock (lines)
            {
                foreach (var line in lines)
                {
                    if (line.Key >= level)
                    {
                        traceView.AddLogLine(line.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Both error levels map to red and both warning levels to dark orange. Info maps to black,
        /// and any other level to gray.
        /// </summary>
        private static Color GetColor(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Error:
                case LogLevel.ErrorTrace:
                    return Color.Red;
                case LogLevel.Warning:
                case LogLevel.CriticalWarning:
                    return Color.DarkOrange;
                case LogLevel.Info:
                    return Color.Black;
                default:
                    return Color.Gray;
            }
        }
    }
}
