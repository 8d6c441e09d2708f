using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// The window of a communication line: a send row (two type combo boxes, up to three IDs
    /// shown as hex, data, comment, Send), an info box with the port state, the last answer or
    /// error, and a trace of the line's messages. Subclasses talk to the device in OpenPort,
    /// ClosePort, IsOpen, PortRead and PortWrite. Send (TryWrite) passes the shown fields joined
    /// by blanks, e.g. "Send Enhanced 1A 01 02 03"; while auto read is checked and the port is
    /// open, PortRead is called every 100 ms.
    /// </summary>
    public abstract class Line : Card
    {
        protected readonly TraceView traceView = new TraceView { Dock = DockStyle.Fill };
        protected readonly TextBox infoTextBox = new TextBox { Dock = DockStyle.Top, ReadOnly = true };
        protected readonly CheckBox autoReadCheckBox = new CheckBox { Text = "Auto read", AutoSize = true, Margin = new Padding(6, 6, 3, 0) };
        private readonly ComboBox type1ComboBox = new ComboBox();
        private readonly ComboBox type2ComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly NumericUpDown[] idNumericUpDowns = new NumericUpDown[3];
        private readonly TextBox dataTextBox = new TextBox { Width = 200 };
        private readonly TextBox commentTextBox = new TextBox { Width = 120 };
        private readonly Button sendButton = new Button { Text = "Send" };
        private readonly Timer autoReadTimer = new Timer { Interval = 100 };
        private readonly int writeTimeout;
        private readonly string endOfString;
        private readonly bool showAnswer;
        private readonly bool readAfterWrite;

        /// <param name="writeTimeout">Passed to PortWrite by Send; -1 takes LineOptions.WriteTimeout.</param>
        /// <param name="useEndOfString">Send passes endOfString to PortWrite, else "".</param>
        /// <param name="type1DropDownList">Type 1 takes only its items; otherwise any text can be typed.</param>
        /// <param name="showAnswer">Send shows what PortWrite (or PortRead) returns in the info box.</param>
        /// <param name="comment">Comment passed by Send, editable when showComment is set.</param>
        /// <param name="readAfterWrite">Send reads the answer with PortRead after writing.</param>
        protected Line(Logger.Logger logger, Trace trace, string instanceName, LineOptions lineOptions, int writeTimeout,
            bool useEndOfString, string endOfString, bool showType1, string type1Label, string[] type1Items,
            bool showType2, string type2Label, string[] type2Items, bool showID1, string id1Label, bool showID2,
            string id2Label, bool showID3, string id3Label, string[] traceColumns, int[] traceColumnWidths,
            bool showAutoRead, bool showAnswer, bool type1DropDownList, bool showComment, string comment,
            bool readAfterWrite, bool showClearButton, bool showInfo)
            : base(logger, trace, instanceName, lineOptions)
        {
            LineOptions = lineOptions;
            this.writeTimeout = writeTimeout;
            this.endOfString = useEndOfString ? endOfString : string.Empty;
            this.showAnswer = showAnswer;
            this.readAfterWrite = readAfterWrite;
            for (int i = 0; i < idNumericUpDowns.Length; i++)
            {
                idNumericUpDowns[i] = new NumericUpDown { Hexadecimal = true, Maximum = 255, Width = 45 };
            }
            type1ComboBox.DropDownStyle = type1DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            SetTypeComboBoxItems(type1Items);
            type2ComboBox.Items.AddRange(type2Items);
            if (type2Items.Length > 0)
            {
                type2ComboBox.SelectedIndex = 0;
            }
            commentTextBox.Text = comment;
            for (int i = 0; i < traceColumns.Length; i++)
            {
                traceView.Columns.Add(traceColumns[i], traceColumnWidths[i]);
            }
            infoTextBox.Visible = showInfo;

            var row = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            AddField(row, showType1, type1Label, type1ComboBox);
            AddField(row, showType2, type2Label, type2ComboBox);
            AddField(row, showID1, id1Label, idNumericUpDowns[0]);
            AddField(row, showID2, id2Label, idNumericUpDowns[1]);
            AddField(row, showID3, id3Label, idNumericUpDowns[2]);
            AddField(row, true, "Data", dataTextBox);
            AddField(row, showComment, "Comment", commentTextBox);
            row.Controls.Add(sendButton);
            sendButton.Click += (sender, e) => TryWrite();
            if (showClearButton)
            {
                var clearButton = new Button { Text = "Clear" };
                clearButton.Click += (sender, e) => traceView.Clear();
                row.Controls.Add(clearButton);
            }
            if (showAutoRead)
            {
                row.Controls.Add(autoReadCheckBox);
            }
            // Fill first, so the edge-docked boxes above it are laid out first.
            Controls.Add(traceView);
            Controls.Add(infoTextBox);
            Controls.Add(row);

            autoReadTimer.Tick += AutoReadTimer_Tick;
            autoReadTimer.Start();
            EnableButtons();
        }

        public LineOptions LineOptions { get; }

        public virtual void OpenPort(bool forceReconnect = false)
        {
            EnableButtons();
        }

        public virtual void ClosePort()
        {
            EnableButtons();
        }

        public abstract bool IsOpen();

        public abstract string PortRead(TraceLevel traceLevel, string name, string comment, int readTimeout, int count,
            string endOfString, bool throwTimeOutException, string messageType);

        public abstract string PortWrite(TraceLevel traceLevel, string name, string message, string comment,
            int writeTimeout, string endOfString);

        public override void Deinitialize()
        {
            autoReadTimer.Dispose();
            base.Deinitialize();
        }

        protected void SetTypeComboBoxItems(string[] items)
        {
            // The current choice is kept if it is still offered, else the first item is chosen.
            int index = Array.IndexOf(items, type1ComboBox.Text);
            type1ComboBox.Items.Clear();
            type1ComboBox.Items.AddRange(items);
            type1ComboBox.SelectedIndex = index >= 0 ? index : items.Length > 0 ? 0 : -1;
        }

        protected void SetType1Value(string value)
        {
            SelectItem(type1ComboBox, value);
        }

        protected string GetType1Value()
        {
            return type1ComboBox.Text;
        }

        protected void SetType2Value(string value)
        {
            SelectItem(type2ComboBox, value);
        }

        protected string GetType2Value()
        {
            return type2ComboBox.Text;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException outside 0..255.
        /// </summary>
        protected void SetID1Value(int value)
        {
            idNumericUpDowns[0].Value = value;
        }

        protected int GetID1Value()
        {
            return (int)idNumericUpDowns[0].Value;
        }

        protected void SetDataValue(string value)
        {
            dataTextBox.Text = value;
        }

        protected string GetDataValue()
        {
            return dataTextBox.Text;
        }

        /// <summary>
        /// Sends the shown fields; an error is logged, traced and shown in the info box.
        /// </summary>
        protected void TryWrite()
        {
            try
            {
                var parts = new List<string>();
                foreach (Control control in new Control[] { type1ComboBox, type2ComboBox, idNumericUpDowns[0], idNumericUpDowns[1], idNumericUpDowns[2], dataTextBox })
                {
                    if (control.Parent != null)
                    {
                        parts.Add(control is NumericUpDown id ? ((int)id.Value).ToString("X2") : control.Text.Trim());
                    }
                }
                string answer = PortWrite(TraceLevel.Normal, "Send", string.Join(" ", parts), commentTextBox.Text,
                    writeTimeout < 0 ? (int)LineOptions.WriteTimeout : writeTimeout, endOfString);
                if (readAfterWrite)
                {
                    answer = PortRead(TraceLevel.Normal, "Read", commentTextBox.Text, (int)LineOptions.ReadTimeout, 0, endOfString, false, string.Empty);
                }
                if (showAnswer)
                {
                    infoTextBox.Text = answer;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
                Logging(TraceLevel.Normal, ex.Message, true, true, string.Empty);
                infoTextBox.Text = ex.Message;
            }
        }

        /// <summary>
        /// Send is enabled for active lines; the info box shows the port state. Any thread.
        /// </summary>
        protected void EnableButtons()
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(EnableButtons));
                return;
            }
            sendButton.Enabled = LineOptions.IsActive();
            infoTextBox.Text = !LineOptions.IsActive() ? "Line not active" : IsOpen() ? "Port open" : "Port closed";
        }

        /// <summary>
        /// Adds a line (time, Write/Read/Error, message, comment) to the window's trace, passes it
        /// to the program's trace and, with LineOptions.LogToFile, appends it to
        /// LogPath\InstanceName.log. Any thread.
        /// </summary>
        protected void Logging(TraceLevel traceLevel, string message, bool error, bool write, string comment)
        {
            string time = DateTime.Now.ToString("HH:mm:ss.f");
            string type = error ? "Error" : write ? "Write" : "Read";
            traceView.AddLogLine(new TraceViewMessage(new List<string> { time, type, message, comment }, error ? Color.Red : write ? Color.Green : Color.Blue));
            Trace?.LogMessage(Logger, traceLevel, InstanceName + ": " + message, write);
            if (LineOptions.LogToFile)
            {
                lock (autoReadTimer)
                {
                    File.AppendAllText(Path.Combine(Logger.LogPath, InstanceName + ".log"), time + "\t" + type + "\t" + message + "\t" + comment + Environment.NewLine);
                }
            }
        }

        private void AutoReadTimer_Tick(object sender, EventArgs e)
        {
            if (!autoReadCheckBox.Checked || !IsOpen())
            {
                return;
            }
            try
            {
                PortRead(TraceLevel.Normal, "Read", "Auto read", 0, 0, endOfString, false, string.Empty);
            }
            catch (Exception ex)
            {
                // Unchecked, so a lasting fault is logged once and not every tick.
                autoReadCheckBox.Checked = false;
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private static void AddField(Control row, bool show, string label, Control control)
        {
            if (show)
            {
                row.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(6, 7, 0, 0) });
                row.Controls.Add(control);
            }
        }

        private static void SelectItem(ComboBox comboBox, string value)
        {
            int index = comboBox.FindStringExact(value);
            if (index >= 0)
            {
                comboBox.SelectedIndex = index;
            }
            else
            {
                comboBox.Text = value;
            }
        }
    }
}
