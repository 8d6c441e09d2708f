using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// The program's trace window: messages sent to and read from devices, and the lines scripts
    /// trace. Double-clicking a line calls MainForm.TraceViewDoubleClick.
    /// </summary>
    public class Trace : DockForm
    {
        private readonly TraceView traceView = new TraceView { Dock = DockStyle.Fill, HeaderStyle = ColumnHeaderStyle.None };

        public Trace(Logger.Logger logger, TraceOptions traceOptions, MainForm mainForm)
        {
            Text = "Trace";
            TabText = Text;
            traceView.Columns.Add("Message", 1000);
            traceView.TraceViewDoubleClick += mainForm.TraceViewDoubleClick;
            Controls.Add(traceView);
        }

        /// <summary>
        /// Adds a TraceViewMessage (its columns joined by blanks), a TraceBoxMessage or a text.
        /// </summary>
        public void AddLogLine(object message)
        {
            if (message is TraceViewMessage viewMessage)
            {
                message = new TraceBoxMessage(string.Join(" ", viewMessage.Texts), viewMessage.Color);
            }
            traceView.AddLogLine(message);
        }

        /// <summary>
        /// Traces a message written to (write) or read from a device and logs it at LogLevel.Trace.
        /// Messages below the logger's TraceLevel are dropped; TraceLevel.None traces nothing.
        /// </summary>
        public void LogMessage(Logger.Logger logger, TraceLevel traceLevel, string message, bool write)
        {
            if (traceLevel == TraceLevel.None || traceLevel < logger.TraceLevel)
            {
                return;
            }
            string direction = write ? "Write" : "Read";
            AddLogLine(new TraceBoxMessage(DateTime.Now.ToString("HH:mm:ss.f") + " " + direction + " " + message, write ? Color.Green : Color.Blue));
            logger.Log("Trace", LogLevel.Trace, direction + " " + message);
        }
    }
}
