/*
 * Turns a text request of node, mode, SID and optional hex data into diagnostic frames and
 * exchanges them over the LIN line form held in linLine. Request frames go out as "3C" sends, and
 * the reply is polled with "3D" requests until the newest diagnostics entry reports finished or a
 * read fails. The two received-message lists on the shared ReceivedMessagesController are cleared
 * before each request. This class only clears and polls those lists and never adds to them.
 * SetNADs fills the node list that PortWrite searches, and PortWrite ends by calling PortRead,
 * which joins finished messages into one hex result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORREVEX.Controlling;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Model;

namespace LORREVEX.Forms
{
    /// <summary>
    /// A Line form whose port operations are routed through the LIN line. It also exposes its
    /// fields to the virtual interface by the names in VirtualInterfaceNames.
    /// </summary>
    public class FormDiagnosticsLine : Line
    {
        private readonly bool showSid;
        private readonly FormLINLine linLine;
        private readonly ReceivedMessagesController receivedMessagesController;
        /// <summary>
        /// Holds only nodes that have a LinNodeAttribute and a NAD other than -1, in the same order
        /// as the names given to the type combo box.
        /// </summary>
        private readonly List<LINNode> nadNodes = new List<LINNode>();
        /// <summary>
        /// Raised at the end of portRead only after finished data arrived; a read that times out
        /// returns before raising it.
        /// </summary>
        public event EventHandler DataReceived;

        /// <summary>
        /// Names accepted by SetEvent, GetValue, SetValue and GetStream. Send triggers a write,
        /// Trace returns the log lines, and the others read or set fields or timing options.
        /// </summary>
        public enum VirtualInterfaceNames
        {
            NAD,
            SID,
            Data,
            Mode,
            Send,
            StMin,
            P2Min,
            P2Max,
            Trace
        }

        /// <summary>
        /// The base call sets the mode choices Send, SendReceive and Receive, and trace columns
        /// Time, Type, Data and Comment with widths 60, 60, 180 and 120.
        /// </summary>
        public FormDiagnosticsLine(Logger logger, LORREVEX.Framework.Forms.Trace trace, LineOptions lineOptions, FormLINLine linLine,
            ReceivedMessagesController receivedMessagesController, bool showSID)
            : base(logger, trace, lineOptions.CardName, lineOptions, -1, false, "", true, "NAD", new string[0], true, "Mode",new[]{"Send","SendReceive","Receive"},
                  showSID, "SID", false, "ID", false, "SID", 
                  new[] { "Time", "Type", "Data", "Comment" },
                  new[] { 60, 60, 180, 120 },
                  false, true,false,false,String.Empty,false,false,true)
        {
            this.linLine = linLine;
            this.receivedMessagesController = receivedMessagesController;
            showSid = showSID;
            InitializeComponent();
            Text = lineOptions.CardName;
            TabText = lineOptions.CardName;
        }

        /// <summary>
        /// The LIN line is opened before the base port, because every frame this form sends goes
        /// through linLine.
        /// </summary>
        public override void OpenPort(bool forceReconnect = false)
        {
            linLine?.OpenPort();
            base.OpenPort();
        }

        /// <summary>
        /// Closes only the LIN line; base.ClosePort is not called here.
        /// </summary>
        public override void ClosePort()
        {
            linLine?.ClosePort();
        }

        /// <summary>
        /// Rebuilds both the node list and the combo items from scratch, so calling it twice with
        /// the same nodes leaves no duplicates.
        /// </summary>
        public void SetNADs(List<LINNode> nodes)
        {
            nadNodes.Clear();
            var names = new List<string>();
            foreach (LINNode node in nodes)
            {
                LINNodeAttribute lna = node.LinNodeAttribute;
                if (lna == null)
                    continue;

                // Nodes whose GetNAD returns -1 are skipped, so every node in nadNodes can be
                // looked up by NAD in PortWrite.
                if (lna.GetNAD() == -1)
                    continue;

                names.Add(node.Name);
                nadNodes.Add(node);
            }
            SetTypeComboBoxItems(names.ToArray());
        }

        public override string PortWrite(TraceLevel traceLevel, string name, string message, string comment, int writeTimeout,
            string endOfString)
        {
            byte nad;
            // Logs the outgoing request text with write set to true before any parsing, so a
            // malformed request is still traced.
            Logging(traceLevel, message, false, true, comment);
            // Splits into at most four parts, so the fourth keeps its spaces and holds the hex
            // data bytes, e.g. "MyNode SendReceive 22 F1 90"; a SID-only request has none.
            string[] parts = message.Split(new[] {' '}, 4, StringSplitOptions.RemoveEmptyEntries);
            // The message needs at least three space-separated tokens; fewer make the indexing
            // below throw.
            string sNad = parts[0];
            string mode = parts[1];
            string sPid = parts[2];
            byte[] data = parts.Length > 3 ? NumTools.HexStringToByteArray(parts[3], ' ') : new byte[0];

            // The first token is matched against node names first, and is treated as a hex NAD
            // only if no name matches.
            LINNode node = nadNodes.FirstOrDefault(node1 => node1.Name == sNad);

            // Line-wide defaults, used only when neither a name nor a NAD match supplies
            // node-specific timing; P2 serves as the P2 maximum.
            int stmin = linLine.LineOptions.STMin;
            int p2min = linLine.LineOptions.P2Min;
            int p2max = linLine.LineOptions.P2;

            if (node == null)
            {
                // Parsed as hex, so "0A" gives 10. The cast keeps only the low byte, so "1FF"
                // gives 0xFF, and a non-hex token throws FormatException.
                nad = (byte)Convert.ToInt32(sNad, 16);
                // LinNodeAttribute cannot be null here, because SetNADs skipped nodes without one.
                node = nadNodes.FirstOrDefault(node1 => node1.LinNodeAttribute.GetNAD() == nad);
                if (node != null)
                {
                    stmin = node.LinNodeAttribute.STMin;
                    p2min = node.LinNodeAttribute.P2Min;
                    p2max = node.LinNodeAttribute.P2Max;
                }
            }
            else
            {
                nad = (byte)node.LinNodeAttribute.GetNAD();
                stmin = node.LinNodeAttribute.STMin;
                p2min = node.LinNodeAttribute.P2Min;
                p2max = node.LinNodeAttribute.P2Max;
            }

            // Clamped to at least 5 ms, so a configured 0 becomes 5. This value is slept before
            // the first frame and between later frames and polls.
            if (stmin < 5) stmin = 5;
            // The SID token is hex as well, so "22" gives 0x22.
            byte sid = (byte) Convert.ToInt32(sPid, 16);

            // Both lists are emptied before sending, so the polling loops count only replies to
            // this request and PortRead returns only them.
            receivedMessagesController.LastReceivedFinishedDiagnosticsMessages.Clear();
            receivedMessagesController.LastReceivedAllDiagnosticsMessages.Clear();

            var diagnosisLayer = new LINDiagnosticLayer();
            // The NAD, SID and data are split into a list of frame payloads, each later sent as
            // one "3C" frame.
            List<byte[]> diagnostics = diagnosisLayer.GetDiagDataForTransmission(nad,sid,data, data.Length);
            receivedMessagesController.LastSentDiagnosticsNAD = nad;

            Thread.Sleep(stmin);
            // Mode must match exactly; any value other than "Send" or "Receive" takes the
            // SendReceive path.
            if (mode == "Send")
            {
                handleDiagnosisRequest(diagnostics, stmin);
            }
            else if (mode == "Receive")
            {
                handleDiagnosisResponse(stmin,p2max);
            }
            else
            {
                handleDiagnosisRequestAndResponse(diagnostics,stmin,p2min,p2max);
            }

            // Waits up to 200 ms for finished messages. It returns their joined hex, or an empty
            // string if none arrived, which is always the case in Send mode unless data arrives
            // unasked.
            return PortRead(TraceLevel.Normal, "Read", "Read diagnosis",200);
        }

        /// <summary>
        /// Sends all request frames and then waits p2min before polling. The first poll window is
        /// p2max minus p2min because that time has already passed: with p2min 50 and p2max 1000 it
        /// is 950 ms, and later windows are 1000 ms.
        /// </summary>
        private void handleDiagnosisRequestAndResponse(List<byte[]> diagnostics, int stmin, int p2min, int p2max)
        {
            // An empty frame list sends nothing and also skips polling.
            if (diagnostics.Count == 0)
                return;

            handleDiagnosisRequest(diagnostics,stmin);

            var p2MinSkipped = false;
            Thread.Sleep(p2min);
            DiagnosticsData lastDiagnosticsData;
            do
            {
                var sMessge = "Request Classic 3D ";
                linLine.PortWrite(TraceLevel.Normal, "Diagnosis", sMessge, "Diagnosis");
                // If p2max is not above p2min, the first window is zero or negative, and
                // portReadUnfisihedList then falls back to the line's ReadTimeout.
                var success = portReadUnfisihedList(p2MinSkipped ? p2max : (p2max - p2min));
                List<DiagnosticsData> list = receivedMessagesController.LastReceivedAllDiagnosticsMessages;
                lastDiagnosticsData = list.LastOrDefault();
                if (!success)
                {
                    // Stops on a timeout or a no-answer entry; lastDiagnosticsData was already
                    // read so the loop condition is not needed.
                    break;
                }
                p2MinSkipped = true;
                // Sleeps stmin only when another "3D" poll will follow, so a finished reply
                // returns without extra delay.
                if (lastDiagnosticsData != null && !lastDiagnosticsData.IsFinished)
                {
                    Thread.Sleep(stmin);
                }
            } while (lastDiagnosticsData != null && !lastDiagnosticsData.IsFinished);
        }

        /// <summary>
        /// Receive mode sends no request frames and only polls with "3D". The first poll goes out
        /// at once and each later one after stmin, each waiting up to p2max for a new entry.
        /// </summary>
        private void handleDiagnosisResponse(int stmin, int p2max)
        {

            var firstRequest = true;
            DiagnosticsData lastDiagnosticsData;
            do
            {
                if (!firstRequest)
                    Thread.Sleep(stmin);
                firstRequest = false;

                string sMessge = "Request Classic 3D ";
                linLine.PortWrite(TraceLevel.Normal, "Diagnosis", sMessge, "Diagnosis");
                var success = portReadUnfisihedList(p2max);
                List<DiagnosticsData> list = receivedMessagesController.LastReceivedAllDiagnosticsMessages;
                lastDiagnosticsData = list.LastOrDefault();
                if (!success)
                {
                    break;
                }
            } while (lastDiagnosticsData != null && !lastDiagnosticsData.IsFinished);
        }



     
        /// <summary>
        /// The first frame goes out immediately because PortWrite already slept stmin. Each further
        /// frame is preceded by stmin, so three frames mean two sleeps.
        /// </summary>
        private void handleDiagnosisRequest(List<byte[]> diagnostics, int stmin)
        {
            if (diagnostics.Count == 0)
                return;

            // The frame bytes are appended as hex after the fixed "Send Classic 3C " prefix, and
            // the LIN line parses the result.
            var sMessge = "Send Classic 3C " + NumTools.ByteArrayToHexString(diagnostics[0]);
            linLine.PortWrite(TraceLevel.Normal, "Diagnosis", sMessge, "Diagnosis");
            if (diagnostics.Count == 1)
                return;

            for (int i = 1; i < diagnostics.Count; i++)
            {
                Thread.Sleep(stmin);
                sMessge = "Send Classic 3C " + NumTools.ByteArrayToHexString(diagnostics[i]);
                linLine.PortWrite(TraceLevel.Normal, "Diagnosis", sMessge, "Diagnosis");
            }
        }

        /// <summary>
        /// Passes straight to the base implementation with the same arguments.
        /// </summary>
        protected void Logging(TraceLevel traceLevel, string message, bool error, bool write, string comment)
        {
            base.Logging(traceLevel, message, error, write, comment);

        }

        /// <summary>
        /// Only traceLevel, comment and readTimeout are used; diagnosticsSend is false, so the
        /// finished list is cleared after reading.
        /// </summary>
        public override string PortRead(TraceLevel traceLevel, string name, string comment = "", int readTimeout = 0,
            int count = 0, string endOfString = "", bool throwTimeOutException = false, string messageType = "")
        {
            return portRead(traceLevel, comment, readTimeout, false);
        }

        /// <summary>
        /// Waits until the all-messages list holds more entries than at entry. Each round calls
        /// linLine.PortRead to take in new data, then checks the timeout and sleeps 10 ms. It
        /// returns false on timeout or when the newest entry has WasNoAns set, and true otherwise.
        /// </summary>
        private bool portReadUnfisihedList(int readTimeout)
        {
            var list = receivedMessagesController.LastReceivedAllDiagnosticsMessages;
            int count = list.Count;
            // A zero or negative timeout is replaced by the line's ReadTimeout.
            if (readTimeout <= 0)
                readTimeout = (int)linLine.LineOptions.ReadTimeout;

            var tickStart = Environment.TickCount;
            while (list.Count == count)
            {
                linLine.PortRead(TraceLevel.Normal, "Diagnosis", "Read diagnosis response");
                // ReSharper disable once RedundantAssignment
                list = receivedMessagesController.LastReceivedAllDiagnosticsMessages;
                // Elapsed time is the difference of two TickCount values. In C#'s default
                // unchecked arithmetic this stays correct when the counter wraps.
                if (Environment.TickCount - tickStart > readTimeout)
                    return false;
                Thread.Sleep(10);
            }
            // The list has grown past its size at entry, so it is not empty and Last cannot throw.
            if (list.Last() != null && list.Last().WasNoAns)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits for the finished list to become non-empty, checking every 10 ms. Unlike
        /// portReadUnfisihedList it does not call linLine.PortRead while waiting. Each finished
        /// entry is sent to UpdateForms with 61 and logged with write set to false. The results are
        /// joined with semicolons, so entries A and B give "A;B".
        /// </summary>
        private string portRead(TraceLevel traceLevel, string comment, int readTimeout, bool diagnosticsSend)
        {
            var list = receivedMessagesController.LastReceivedFinishedDiagnosticsMessages;
            if (readTimeout <= 0)
                readTimeout = (int)linLine.LineOptions.ReadTimeout;
            var tickStart = Environment.TickCount;

            while (list.Count == 0)
            {
                // ReSharper disable once RedundantAssignment
                list = receivedMessagesController.LastReceivedFinishedDiagnosticsMessages;
                if (Environment.TickCount - tickStart > readTimeout)
                    return string.Empty;
                Thread.Sleep(10);
            }

            foreach (var diagnosticsData in list)
            {
                receivedMessagesController.UpdateForms(61, diagnosticsData.Data);
                Logging(traceLevel, NumTools.ByteArrayToHexString(diagnosticsData.Data), false, false, comment);
            }

            string result = list.Aggregate("",
                (current, diagnosisMessage) => current + (NumTools.ByteArrayToHexString(diagnosisMessage.Data) + ";"));
            // Removes the trailing semicolon added after the last entry; an empty aggregate stays
            // empty.
            if (result.Length > 1)
                result = result.Remove(result.Length - 1, 1);
            // Clearing here stops the next read from returning the same messages again.
            if (!diagnosticsSend)
            {
                receivedMessagesController.LastReceivedFinishedDiagnosticsMessages.Clear();
            }
            DataReceived?.Invoke(this, new EventArgs());
            return result;
        }

        /// <summary>
        /// Always reports open, whatever the state of the LIN line.
        /// </summary>
        public override bool IsOpen()
        {
            return true;
        }

        public override void RegisterVirtualInterface()
        {
            base.RegisterVirtualInterface();
            RegisterVirtualInterfaceName(typeof(VirtualInterfaceNames));
        }

        /// <summary>
        /// Returns the base count plus one for each name handled here. Only Send is handled, and it
        /// calls TryWrite unless this is a query.
        /// </summary>
        public override int SetEvent(string name, bool query, bool store)
        {
            int numMethods = 0;
            numMethods += base.SetEvent(name, query, store);
            // Checking membership first keeps names outside the enum away from Enum.Parse, which
            // would throw for them.
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
            {
                var value = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (value)
                {
                    case VirtualInterfaceNames.Send:
                        numMethods++;
                        if (!query)
                        {
                            TryWrite();
                        }
                        break;
                }
            }
            return numMethods;
        }

        /// <summary>
        /// StMin, P2Min and P2Max report the line-wide options, not the per-node values PortWrite
        /// may use instead.
        /// </summary>
        public override int GetValue(string name, out double value, bool query, bool stored)
        {
            int numMethods = 0;
            numMethods += base.GetValue(name, out value, query, stored);
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
            {
                var parsedName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (parsedName)
                {
                    case VirtualInterfaceNames.SID:
                        numMethods++;
                        if (!query)
                        {
                            value = GetID1Value();
                        }
                        break;
                    case VirtualInterfaceNames.StMin:
                        numMethods++;
                        if (!query)
                        {
                            value = linLine.LineOptions.STMin;
                        }
                        break;
                    case VirtualInterfaceNames.P2Min:
                        numMethods++;
                        if (!query)
                        {
                            value = linLine.LineOptions.P2Min;
                        }
                        break;
                    case VirtualInterfaceNames.P2Max:
                        numMethods++;
                        if (!query)
                        {
                            value = linLine.LineOptions.P2;
                        }
                        break;
                }
            }
            return numMethods;
        }

        /// <summary>
        /// NAD, Mode and Data read the type, second type and data fields set through SetValue or
        /// the form.
        /// </summary>
        public override int GetValue(string name, out string value, bool query, bool stored)
        {
            int numMethods = 0;
            numMethods += base.GetValue(name, out value, query, stored);
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
            {
                var parsedName = (VirtualInterfaceNames) Enum.Parse(typeof (VirtualInterfaceNames), name);
                switch (parsedName)
                {
                    case VirtualInterfaceNames.NAD:
                        numMethods++;
                        if (!query)
                        {
                            value = GetType1Value();
                        }
                        break;
                    case VirtualInterfaceNames.Mode:
                        numMethods++;
                        if (!query)
                        {
                            value = GetType2Value();
                        }
                        break;
                    case VirtualInterfaceNames.Data:
                        numMethods++;
                        if (!query)
                        {
                            value = GetDataValue();
                        }
                        break;
                }
            }
            return numMethods;
        }

        /// <summary>
        /// SID is parsed as decimal here, while PortWrite parses the SID token as hex. Timing
        /// values go into linLine.LineOptions and are used only when no node matches the request.
        /// </summary>
        public override int SetValue(string name, string value, bool query, bool store)
        {
            int numMethods = 0;
            numMethods += base.SetValue(name, value, query, store);
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
            {
                var parsedValue = (VirtualInterfaceNames) Enum.Parse(typeof (VirtualInterfaceNames), name);
                switch (parsedValue)
                {
                    case VirtualInterfaceNames.NAD:
                        numMethods++;
                        if (!query)
                        {
                            SetType1Value(value);
                        }
                        break;
                    case VirtualInterfaceNames.SID:
                        numMethods++;
                        if (!query)
                        {
                            SetID1Value(Convert.ToInt32(value));
                        }
                        break;
                    case VirtualInterfaceNames.Mode:
                         numMethods++;
                        if (!query)
                        {
                            // Rejects anything but the three mode names before changing the field,
                            // so PortWrite's fallback to SendReceive is not reached through this
                            // path.
                            if (value != "Send" && value != "SendReceive" && value != "Receive")
                            {
                                throw new Exception("Illegal argument for mode. \"Send\" or \"SendReceive\" or \"Receive\" was expected");              
                            }
                            SetType2Value(value);
                        }
                        break;
                    case VirtualInterfaceNames.Data:
                        numMethods++;
                        if (!query)
                        {
                            SetDataValue(value);
                        }
                        break;
                    case VirtualInterfaceNames.StMin:
                        numMethods++;
                        if (!query)
                        {
                            linLine.LineOptions.STMin = Convert.ToInt32(value);
                        }
                        break;
                    case VirtualInterfaceNames.P2Min:
                        numMethods++;
                        if (!query)
                        {
                            linLine.LineOptions.P2Min = Convert.ToInt32(value);
                        }
                        break;
                    case VirtualInterfaceNames.P2Max:
                        numMethods++;
                        if (!query)
                        {
                            linLine.LineOptions.P2 = Convert.ToInt32(value);
                        }
                        break;
                }
            }
            return numMethods;
        }


        /// <summary>
        /// Trace returns every line currently in the trace view.
        /// </summary>
        public override int GetStream(string name, out string[] value, bool query, bool stored)
        {
            int numMethods = 0;
            numMethods += base.GetStream(name, out value, query, stored);
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
            {
                var parsedName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (parsedName)
                {
                    case VirtualInterfaceNames.Trace:
                        numMethods++;
                        if (!query)
                        {
                            value = traceView.GetAllLogLines();
                        }
                        break;
                  
                }
            }
            return numMethods;
        }
        #region Windows Form Designer generated code 

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up all used resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit dispose, and not when called
            // from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Sets the tab index, scaling, size and default titles. The constructor overwrites Text
        /// and TabText with the card name after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // infoTextBox
            // 
            this.infoTextBox.TabIndex = 0;
            // 
            // FormDiagnosticsLine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1088, 395);
            this.Name = "FormDiagnosticsLine";
            this.TabText = "DiagnosticsLine";
            this.Text = "DiagnosticsLine";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
