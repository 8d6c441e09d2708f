namespace LORREVEX.Controlling
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using LORREVEX.Forms;
    using LORREVEX.Model;
    using vxlapi_NET;

    /// <summary>
    /// Takes the frames one LIN line reads: shows them in the line's frames and signals windows and
    /// puts the diagnostic responses (0x3D) of the NAD last asked back together for the
    /// diagnostics window. One instance per line; PortRead may call it from any thread.
    /// </summary>
    public class ReceivedMessagesController
    {
        private readonly LINDiagnosticLayer diagnosticLayer = new LINDiagnosticLayer();
        private FormFrames formFrames;
        private FormSignals formSignals;
        private byte lastSentDiagnosticsNAD;

        /// <summary>
        /// Completed responses; the diagnostics window empties it.
        /// </summary>
        public List<DiagnosticsData> LastReceivedFinishedDiagnosticsMessages { get; } = new List<DiagnosticsData>();

        /// <summary>
        /// One entry per 0x3D frame or no-answer (WasNoAns), finished or not.
        /// </summary>
        public List<DiagnosticsData> LastReceivedAllDiagnosticsMessages { get; } = new List<DiagnosticsData>();

        /// <summary>
        /// Set for every request; a new request restarts the reception of its response.
        /// </summary>
        public byte LastSentDiagnosticsNAD
        {
            get { return lastSentDiagnosticsNAD; }
            set
            {
                lock (diagnosticLayer)
                {
                    lastSentDiagnosticsNAD = value;
                    diagnosticLayer.StartDiagReception();
                }
            }
        }

        public void UIInstaller(FormFrames formFrames, FormSignals formSignals)
        {
            this.formFrames = formFrames;
            this.formSignals = formSignals;
        }

        public void HandleReceivedMessages(List<XLClass.xl_lin_msg> messages)
        {
            foreach (XLClass.xl_lin_msg message in messages)
            {
                if (message.id == LINDiagnosticLayer.LIN_DIAG_RES_ID)
                {
                    lock (diagnosticLayer)
                    {
                        DiagnosticsData diagnosticsData = diagnosticLayer.GetDiagDataByReceptionRunTask(lastSentDiagnosticsNAD, message.data);
                        // The layer completes a single frame on the call after the one that
                        // detected it.
                        if (!diagnosticsData.IsFinished && diagnosticLayer.SingleFrameDetected)
                        {
                            diagnosticsData = diagnosticLayer.GetDiagDataByReceptionRunTask(lastSentDiagnosticsNAD, message.data);
                        }
                        LastReceivedAllDiagnosticsMessages.Add(diagnosticsData);
                        if (diagnosticsData.IsFinished)
                        {
                            LastReceivedFinishedDiagnosticsMessages.Add(diagnosticsData);
                        }
                    }
                }
                Update(message.id, message.data.Take(message.dlc).ToArray(), false);
            }
        }

        public void HandleNoAnsMessage(byte id)
        {
            if (id == LINDiagnosticLayer.LIN_DIAG_RES_ID)
            {
                lock (diagnosticLayer)
                {
                    LastReceivedAllDiagnosticsMessages.Add(new DiagnosticsData(new byte[0], false, -1, -1, -1) { WasNoAns = true });
                }
            }
            Update(id, null, true);
        }

        public void UpdateForms(int id, byte[] data)
        {
            Update((byte)id, data, false);
        }

        /// <summary>
        /// Sets the current value of the frames with this ID (zeros on no answer) and shows their
        /// signals, on the windows' thread.
        /// </summary>
        private void Update(byte id, byte[] data, bool noAns)
        {
            if (formFrames == null || formFrames.IsDisposed)
            {
                return;
            }
            if (formFrames.InvokeRequired)
            {
                formFrames.BeginInvoke(new MethodInvoker(() => Update(id, data, noAns)));
                return;
            }
            formFrames.UpdateCurrentValue(id, data, noAns);
            formSignals.UpdateCurrentValue(formFrames.GetFrameName(id));
        }
    }
}
