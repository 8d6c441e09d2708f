using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Lists the virtual interface calls the main form traces (see Logger.TraceVirtualInterface):
    /// time, name, value and the caller's trace info.
    /// </summary>
    public class VirtualInterface : DockForm
    {
        private readonly TraceView traceView = new TraceView { Dock = DockStyle.Fill };

        public VirtualInterface(Logger.Logger logger, Trace trace, string name, VirtualInterfaceOptions virtualInterfaceOptions, MainForm mainForm)
        {
            Text = name;
            TabText = name;
            traceView.Columns.Add("Time", 80);
            traceView.Columns.Add("Name", 200);
            traceView.Columns.Add("Value", 300);
            traceView.Columns.Add("Info", 200);
            Controls.Add(traceView);
        }

        /// <summary>
        /// Adds a line of the name (values[0]), the value (values[1], if given) and traceInfo.
        /// </summary>
        public void AddLogLine(string[] values, Color color, string traceInfo)
        {
            var texts = new List<string> { DateTime.Now.ToString("HH:mm:ss.f"), values[0], values.Length > 1 ? values[1] : string.Empty, traceInfo };
            traceView.AddLogLine(new TraceViewMessage(texts, color));
        }
    }
}
