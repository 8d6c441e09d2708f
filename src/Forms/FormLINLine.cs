/*
 * Drives one LIN channel of a Vector XL interface from a docked window. OpenPort opens the driver,
 * finds the channel named by LineOptions.Port, opens and configures a port and registers a
 * notification handle, and ClosePort releases them. A background thread waits on that handle and
 * raises messageAvailable. Its handler moves to the window's thread and calls PortRead, which
 * drains the receive queue into the trace, the log file and ReceivedMessagesController. PortWrite
 * turns a text line of mode, checksum, hex ID and data into DLC, slave-response and request calls,
 * and SetSimulatedSlave keeps per-ID responses that OpenPort loads again after a reopen. When
 * LineOptions.IsActive() is false, opening, reading, writing and simulation return without
 * touching the hardware.
 */
using LORREVEX.Controlling;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using vxlapi_NET;
using System.Runtime.InteropServices;

namespace LORREVEX.Forms
{
    /// <summary>
    /// Two threads share the fields below: the reader thread reads stopThread, isOpen and
    /// eventHandle, while the window's thread changes them in OpenPort, ClosePort and
    /// startAutoReadThread.
    /// </summary>
    public class FormLINLine :
        LORREVEX.Framework.Forms.Line
    {
        /// <summary>
        /// Created anew by each OpenPort on an active line and closed by ClosePort; null until the
        /// first such open.
        /// </summary>
        private XLDriver vectorDriver;
        /// <summary>
        /// Channel bit mask found by driverConfiguration for the configured serial number and
        /// channel index; every driver call for this channel passes it.
        /// </summary>
        private ulong accessMask;
        /// <summary>
        /// Filled by XL_OpenPort; stays -1 until the first successful open.
        /// </summary>
        int portHandle = -1;
        /// <summary>
        /// Filled by XL_SetNotification in OpenPort; asyncTryRead waits on it through
        /// WaitForSingleObject.
        /// </summary>
        int eventHandle = -1;
        /// <summary>
        /// Name of the last error-like event seen by PortRead (ERROR, SYNC_ERROR, NOANS or WAKEUP);
        /// reading LastError through GetValue returns it and clears it.
        /// </summary>
        string lastError = "";
        /// <summary>
        /// Loop flag of asyncTryRead. ClosePort, Deinitialize and an unchecked auto-read box set
        /// it, and startAutoReadThread clears it when the box is checked.
        /// </summary>
        bool stopThread;
        private readonly ReceivedMessagesController receivedMessagesController;
        /// <summary>
        /// When false, LINVersion and Baudrate can't be set through SetValue once LDfFileLoaded is
        /// true.
        /// </summary>
        private readonly bool allowBaudrateAndLinVersionChange;
        /// <summary>
        /// True after a hardware open succeeds, or at once for an inactive line. While it is false
        /// the reader thread ends and notifications are dropped.
        /// </summary>
        bool isOpen;
        /// <summary>
        /// Read only by setUp, so a value given to SetBaudrate reaches the channel at the next
        /// OpenPort.
        /// </summary>
        int baudrate;
        /// <summary>
        /// Like baudrate: SetLINVersion stores it and setUp hands it to the channel parameters.
        /// </summary>
        XLDefine.XL_LIN_Version linVersion;
        /// <summary>
        /// Per-ID response length table for IDs 0..63, built by setDLC with 8 everywhere at each
        /// open; PortWrite changes one entry and sends the whole table again.
        /// </summary>
        byte[] dlc;
        /// <summary>
        /// Created unstarted in the constructor so IsAlive is false on the first
        /// startAutoReadThread; replaced by a new thread each time one is started.
        /// </summary>
        System.Threading.Thread readThread;
        /// <summary>
        /// Names accepted by SetEvent, SetValue, GetValue and GetStream. RegisterVirtualInterface
        /// registers this enum, and the handlers turn the incoming name back into a member with
        /// Enum.Parse.
        /// </summary>
        public enum VirtualInterfaceNames
        {
            LastError,
            Sleep,
            WakeUp,
            IsMaster,
            SendType,
            Checksum,
            ID,
            Data,
            Send,
            LINVersion,
            Baudrate,
            Trace,
            AutoRead,
            LogToFile,
            StopLogToFile,
        };

        /// <summary>
        /// Indexed by LIN ID 0..63. True means SetSimulatedSlave switched the card's response on
        /// for that ID.
        /// </summary>
        readonly bool[] simulatedSlaveMap = new bool[64];

        /// <summary>
        /// The frame last given to SetSimulatedSlave per LIN ID, set again when the port reopens.
        /// </summary>
        readonly LINFrame[] simulatedSlaveFrames = new LINFrame[64];

        /// <summary>
        /// Set by the LogToFile value and cleared by StopLogToFile; LogToFile writes nothing while
        /// it is false or logFilePath is empty.
        /// </summary>
        bool logToFile;
        /// <summary>
        /// Taken from the attribute of the LogToFile value; when false, an existing file is renamed
        /// before logging starts.
        /// </summary>
        bool logFileAppendMode;
        string logFilePath = "";
        int logFileLine = 0;
        /// <summary>
        /// Interface version of the matched channel, read by driverConfiguration and passed to
        /// XL_OpenPort.
        /// </summary>
        XLDefine.XL_InterfaceVersion interfaceVersion;
        /// <summary>
        /// Text of the last Send line without its mode and checksum words; Logging keeps it to
        /// match the frame that comes back through PortRead.
        /// </summary>
        string lastSent = "";

        /// <summary>
        /// Win32 wait on the notification handle. asyncTryRead calls it with a 10 ms timeout, so
        /// while idle the loop checks stopThread and isOpen about every 10 ms.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(int handle, int timeOut);
        /// <summary>
        /// Raised on the reader thread whenever the wait ends other than by timeout; the
        /// constructor attaches FormLINLine_messageAvailable.
        /// </summary>
        event EventHandler messageAvailable;

        /// <summary>
        /// Passes the send modes, the two checksum names and the Time/Type/Data/Comment trace
        /// columns with their widths to the base form; the other base arguments are used as they
        /// stand.
        /// </summary>
        public FormLINLine(
            Logger logger,
            LORREVEX.Framework.Forms.Trace trace,
            LineOptions lineOptions,
            ReceivedMessagesController receivedMessagesController,
            bool allowBaudrateAndLINVersionChange)
            : base(logger, trace, lineOptions.CardName, lineOptions, -1, false, "", true, "SendMode",
            new string[] { "Send", "Request", "Simulate" }, true, "Checksum", new string[] { "Classic", "Enhanced" }, true, "ID", false, "", false, "", new string[] { "Time", "Type", "Data", "Comment" },
            new int[] { 60, 60, 180, 120 }, true, false, true, false, string.Empty, false, false, true)
        {
            this.receivedMessagesController = receivedMessagesController;
            allowBaudrateAndLinVersionChange = allowBaudrateAndLINVersionChange;
            InitializeComponent();
            // The reader thread hands each notification to this window's thread through Invoke,
            // which needs the window handle also while the window is hidden.
            CreateHandle();
            // A master sends or requests frames, a slave only simulates responses; OpenPort sets
            // the same list again because the IsMaster value can change Master.
            SetTypeComboBoxItems(LineOptions.Master ? new string[] { "Send", "Request" } : new string[] { "Simulate" });
            Text = lineOptions.CardName;
            TabText = lineOptions.CardName;
            // LIN version and baudrate from the options are only stored here; the hardware gets
            // them in setUp.
            SetLINVersion(LineOptions.LINVersion);
            // A Baudrate option that is not a number throws FormatException here and the window is
            // not built.
            SetBaudrate(Convert.ToInt32(LineOptions.Baudrate));
            readThread = new System.Threading.Thread(new System.Threading.ThreadStart(asyncTryRead));
            
            autoReadCheckBox.CheckedChanged += AutoReadCheckBox_CheckedChanged;
            messageAvailable += FormLINLine_messageAvailable;

            // If the box starts unchecked, checking it after the handler is attached fires
            // CheckedChanged and starts the reader thread. isOpen is still false, so that thread
            // returns at once, and OpenPort starts it again.
            autoReadCheckBox.Checked = true;
        }

        /// <summary>
        /// Runs first on the reader thread, where it calls itself again through Invoke on the
        /// window's thread. Invoke blocks the reader until PortRead has drained the queue, so the
        /// next wait only starts after the drain.
        /// </summary>
        void FormLINLine_messageAvailable(object sender, EventArgs e)
        {
            try
            {
                if (InvokeRequired)
                {
                    // isOpen is checked on both sides of the Invoke, since ClosePort can run on
                    // the window's thread between the wait and the call.
                    if (isOpen)
                        Invoke(new MethodInvoker(() => FormLINLine_messageAvailable(sender, e)));
                    return;
                }
                if (isOpen)
                {
                    PortRead(TraceLevel.Normal, "Read", "Read available frames", 0, 0, "", true, "");
                }
            }
            catch (Exception ex)
            {
                // Exceptions inside the inner call are caught there, where InvokeRequired is
                // false, and are not logged. Only exceptions on the reader thread, such as from
                // Invoke itself, are logged here through the window's thread.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() => Logger.Log(GetType().ToString(), LogLevel.Error, ex)));
                    Invoke(new MethodInvoker(() => Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace)));
                }
            }
        }

        /// <summary>
        /// Fires for the user and for the AutoRead value. Checking starts the reader thread;
        /// unchecking sets stopThread, so the running loop ends after its current wait.
        /// </summary>
        void AutoReadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            startAutoReadThread();
        }

        /// <summary>
        /// Set by callers of this window; while allowBaudrateAndLinVersionChange is false it blocks
        /// SetValue on LINVersion and Baudrate.
        /// </summary>
        public bool LDfFileLoaded { get; set; }

        /// <summary>
        /// stopThread is set before the inactive-line check, so the reader loop stops even when no
        /// hardware is closed; for an inactive line isOpen stays as OpenPort left it.
        /// </summary>
        public override void ClosePort()
        {
            stopThread = true;
            base.ClosePort();
            if (!LineOptions.IsActive())
            {
                return;
            }
            // The null checks let ClosePort run before any hardware open. Setting isOpen false
            // also makes the reader thread return at its next check.
            vectorDriver?.XL_ClosePort(portHandle);
            vectorDriver?.XL_CloseDriver();
            isOpen = false;
            EnableButtons();
        }

        public override bool IsOpen()
        {
            return isOpen;
        }


        /// <summary>
        /// On an active line the order is fixed: driver, channel lookup, port, channel setup,
        /// notification, because each step uses a handle or mask from the step before. Any failing
        /// status throws while isOpen is still false.
        /// </summary>
        public override void OpenPort(bool forceReconnect = false)
        {
            // An inactive line counts as open without a driver, so PortWrite and SetSimulatedSlave
            // return after their own activity checks.
            if (!LineOptions.IsActive())
            {
                isOpen = true;
                return;
            }
            if (isOpen && !forceReconnect)
            {
                return;
            }
            // A forced reconnect, as from the IsMaster value, closes first so setUp runs again
            // with the current Master, baudrate and LIN version.
            if (isOpen && (forceReconnect))
            {
                ClosePort();
            }

            isOpen = false;
            SetTypeComboBoxItems(LineOptions.Master ? new string[] { "Send", "Request" } : new string[] { "Simulate" });
            vectorDriver = new XLDriver();
            XLDefine.XL_Status status = vectorDriver.XL_OpenDriver();
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not open vector driver: " + status);
            }

            driverConfiguration();
            openVectorDriverPort();
            setUp();

            // The handle written into eventHandle is what asyncTryRead waits on; the reader thread
            // is woken only through it.
            status = vectorDriver.XL_SetNotification(portHandle, ref eventHandle, 1);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not set notification " + status);
            }

            // isOpen must be true before the loop below: SetSimulatedSlave calls OpenPort, which
            // then returns at once instead of opening again.
            isOpen = true;
            // createSlaves switched every response off, so the simulated slaves answer again.
            foreach (LINFrame frame in simulatedSlaveFrames)
                if (frame != null && simulatedSlaveMap[frame.ID])
                    SetSimulatedSlave(frame);
            // The thread starts only if the auto-read box is checked; otherwise frames stay queued
            // until PortRead is called directly.
            startAutoReadThread();

            base.OpenPort(false);
        }

        /// <summary>
        /// If the earlier thread is still running, clearing stopThread keeps it going instead of
        /// starting a second one, so this method never has two reader loops alive at once.
        /// </summary>
        private void startAutoReadThread()
        {
            if (autoReadCheckBox.Checked)
            {
                stopThread = false;
                if (readThread.IsAlive)
                {
                    return;
                }
                readThread = new System.Threading.Thread(new System.Threading.ThreadStart(asyncTryRead));
                readThread.Start();
            }
            else
            {
                stopThread = true;
            }
        }

        /// <summary>
        /// Reader loop: it waits up to 10 ms on the notification handle and raises messageAvailable
        /// for any other wait result, a failed wait included. It ends when stopThread is set or
        /// isOpen goes false.
        /// </summary>
        private void asyncTryRead() //Run this function from thread
        {
            try
            {
                while (!stopThread)
                {
                    if (!isOpen)
                        return;
                    // The cast maps the Win32 return code onto the WaitResults enum of the driver
                    // library.
                    var re = (XLDefine.WaitResults)WaitForSingleObject(eventHandle, 10);
                    if (re != XLDefine.WaitResults.WAIT_TIMEOUT)
                    {
                        if (isOpen)
                            messageAvailable?.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                // The error and its stack trace are logged on the window's thread. After an
                // exception the loop stays ended until startAutoReadThread starts a new thread.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() => Logger.Log(GetType().ToString(), LogLevel.Error, ex)));
                    Invoke(new MethodInvoker(() => Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace)));
                }
            }
        }

        /// <summary>
        /// Drains every queued event on each call and returns their texts joined by ';'. Two frames
        /// with data 01 02 and 03 give "01 02;03"; a NOANS then a SLEEP give "NOANS;SLEEP".
        /// </summary>
        public override string PortRead(TraceLevel traceLevel, string name, string comment, int readTimeout = 0, int count = 0, string endOfString = "", bool throwTimeOutException = false, string messageType = "")
        {
            if (!LineOptions.IsActive())
            {
                return "";
            }
            XLDefine.XL_Status xlStatus = XLDefine.XL_Status.XL_SUCCESS;

            string result = string.Empty;
            var linMessages = new List<XLClass.xl_lin_msg>();
            // The loop ends at the first receive status other than success; the switch below still
            // runs for the event returned by that last call.
            while (xlStatus == XLDefine.XL_Status.XL_SUCCESS)
            {
                // A fresh event object per call, so fields of the previous event never carry over.
                XLClass.xl_event receivedEvent = new XLClass.xl_event();
                xlStatus = vectorDriver.XL_Receive(portHandle, ref receivedEvent);

                string data;
                string id;
                string linBm;
                switch (receivedEvent.tag)
                {
                    case XLDefine.XL_EventTags.XL_LIN_MSG:
                        // Raw frames are collected and handed to the controller in one call after
                        // the drain.
                        linMessages.Add(receivedEvent.tagData.linMsgApi.linMsg);
                        data = "";
                        // Only the first dlc bytes are shown, as two-digit upper-case hex
                        // separated by spaces; dlc 2 with bytes 0x0A and 0xFF gives "0A FF".
                        for (int i = 0; i < receivedEvent.tagData.linMsgApi.linMsg.dlc; i++)
                        {
                            if (i != 0)
                            {
                                data += " ";
                            }

                            data += receivedEvent.tagData.linMsgApi.linMsg.data[i].ToString("X2");
                        }
                        id = receivedEvent.tagData.linMsgApi.linMsg.id.ToString("X2");
                        // The checksum word is put in front so the Logging overload can move it
                        // into the file's checksum column.
                        switch (receivedEvent.tagData.linMsgApi.linCRCinfo.flags)
                        {
                            case XLDefine.XL_LINChecksum.XL_LIN_CHECKSUM_CLASSIC:
                                linBm = "Classic ";
                                break;
                            case XLDefine.XL_LINChecksum.XL_LIN_CHECKSUM_ENHANCED:
                                linBm = "Enhanced ";
                                break;
                            default:
                                linBm = "";
                                break;
                        }
                        // Trace text looks like "Enhanced (10) 0A FF"; the frame's CRC goes along
                        // as two hex digits.
                        Logging(traceLevel, linBm + "(" + id + ") " + data, false, false, comment, receivedEvent.tagData.linMsgApi.linMsg.crc.ToString("X2"));
                        data += ";";
                        result += data;
                        break;
                    // Error-like events set lastError, which holds only the most recent one; SLEEP
                    // is reported in the result but leaves lastError unchanged.
                    case XLDefine.XL_EventTags.XL_LIN_ERRMSG:
                        Logging(traceLevel, "ERROR", false, false, comment);
                        result += "ERROR;";
                        lastError = "ERROR";
                        break;
                    case XLDefine.XL_EventTags.XL_LIN_SYNCERR:
                        Logging(traceLevel, "SYNC_ERROR", false, false, comment);
                        result += "SYNC_ERROR;";
                        lastError = "SYNC_ERROR";
                        break;
                    case XLDefine.XL_EventTags.XL_LIN_NOANS:
                        Logging(traceLevel, "NOANS", false, false, comment);
                        // The controller is told the ID of the header that got no answer.
                        receivedMessagesController.HandleNoAnsMessage(receivedEvent.tagData.linMsgApi.linNoAns.id);
                        result += "NOANS;";
                        lastError = "NOANS";
                        break;
                    case XLDefine.XL_EventTags.XL_LIN_WAKEUP:
                        Logging(traceLevel, "WAKEUP", false, false, comment);
                        result += "WAKEUP;";
                        lastError = "WAKEUP";
                        break;
                    case XLDefine.XL_EventTags.XL_LIN_SLEEP:
                        Logging(traceLevel, "SLEEP", false, false, comment);
                        result += "SLEEP;";
                        break;
                    // CRC info events add nothing to the result.
                    case XLDefine.XL_EventTags.XL_LIN_CRCINFO:
                        break;
                }
            }

            // Called once per drain, also with an empty list when no frame arrived.
            receivedMessagesController.HandleReceivedMessages(linMessages);
            // Only the final ';' is dropped, and only when the text is longer than one character,
            // so a single frame with dlc 0 returns ";" as it stands.
            if (result.Length > 1)
            {
                result = result.Remove(result.Length - 1, 1);
            }
            return result;
        }

        /// <summary>
        /// Expects "&lt;mode&gt; &lt;checksum&gt; &lt;hex ID&gt; [hex data]", such as "Send
        /// Enhanced 10 01 02 03". It logs the line, sets the ID's response length, then sets or
        /// switches the card's response and sends a header as the mode needs. It always returns an
        /// empty string; driver failures throw.
        /// </summary>
        public override string PortWrite(
            TraceLevel traceLevel,
            string name,
            string message,
            string comment,
            int writeTimeout = 0,
            string endOfString = "")
        {
            // Opening first makes sure dlc and the handles exist; on an inactive line OpenPort
            // only sets isOpen and the next check returns.
            OpenPort(false);
            if (!LineOptions.IsActive())
            {
                return "";
            }

            // At most four parts, so all data bytes stay together in the fourth: "Send Enhanced 10
            // 01 02 03" gives "Send", "Enhanced", "10", "01 02 03". A line of fewer than three
            // words throws IndexOutOfRangeException below.
            string[] lineParts = message.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);

            // Any checksum word other than "Enhanced", "Classic" included, selects the classic
            // calculation.
            XLDefine.XL_LIN_CalcChecksum calcCRC = lineParts[1] == "Enhanced" ?
                    XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM_ENHANCED :
                    XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM;

            string idString = lineParts[2];
            // The ID is parsed as hex here, while the ID setting in SetValue parses decimal. It
            // indexes dlc and simulatedSlaveMap (64 entries each).
            byte id = Convert.ToByte(idString, 16);
            // ID 0x3D counts as a request unless simulated: "Send Classic 3D" is handled and logged
            // as "Request", while "Simulate Classic 3D" sets the slave response.
            bool isWriter = lineParts[0] == "Send" && id != 0x3d;
            bool isReader = lineParts[0] == "Request" || id == 0x3d && lineParts[0] != "Simulate";
            bool isSimulation = lineParts[0] == "Simulate";
            // A first word other than Send, Request or Simulate gives a request for ID 0x3D; for
            // other IDs all three flags stay false, the line is logged as "Simulate" and only the
            // DLC table changes.
            string mode = isWriter ? "Send" : isReader ? "Request" : "Simulate";
            // The log line keeps the ID as typed, such as "Send Enhanced (10) 01 02 03". Logging
            // later compares its remainder with the frame text from PortRead, which matches only
            // when ID and bytes are written as two upper-case hex digits.
            string logMessage = mode + " " + lineParts[1] + " (" + lineParts[2] + ")";

            if (lineParts.Length > 3)
            {
                logMessage += " " + lineParts[3];
            }
            Logging(traceLevel, logMessage, false, true, comment);

            // ID 0x3C always uses the classic checksum, whatever the checksum word says.
            if (id == 0x3c)
            {
                calcCRC = XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM;
            }

            byte[] data;
            byte length;
            if (lineParts.Length < 4 || lineParts[3] == "" || lineParts[3] == " ")
            {
                data = new byte[] { };
                // Even if no data is send we have to set length to 8, but no data bytes will be sent.
                // It will just be floating line for the whole period (see IsoCanLinMonitor-9837)
                length = 8;
            }
            else
            {
                data = NumTools.HexStringToByteArray(lineParts[3], ' ');
                // The length follows the byte count, so "01 02 03" sets a 3-byte response.
                length = (byte)data.Length;
            }

            // The entry stays until the next write to the same ID or until the next open resets
            // all to 8; an ID of 0x40 or more throws IndexOutOfRangeException here.
            dlc[id] = length;

            XLDefine.XL_Status status = vectorDriver.XL_LinSetDLC(portHandle, accessMask, dlc);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not set DLC " + status);
            }

            // Send and Simulate both load the data as the card's own response for the ID and
            // switch it on; Send then also sends the header for that ID below.
            if (isWriter || isSimulation)
            {
                status = vectorDriver.XL_LinSetSlave(portHandle, accessMask, id, data, length, calcCRC);
                if (status != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new Exception("Could not set slave " + id + ", Status=" + status);
                }

                status = vectorDriver.XL_LinSwitchSlave(portHandle, accessMask, id,
                    XLDefine.XL_LIN_SlaveMode.XL_LIN_SLAVE_ON);

                if (status != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new Exception("Could not turn on slave " + id + ", Status=" + status);
                }
            }

           
           
            // A request for an ID without a simulated slave switches the card's response off.
            // After "Send Classic 10 01", a "Request Classic 10" therefore gets no answer from the
            // response that Send left on, while a simulated ID keeps answering.
            if (isReader && !simulatedSlaveMap[id])
            {
                status = vectorDriver.XL_LinSwitchSlave(portHandle, accessMask, id,
                    XLDefine.XL_LIN_SlaveMode.XL_LIN_SLAVE_OFF);

                if (status != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new Exception("Could not turn off slave " + id + ", Status=" + status);
                }
            }

            if (isWriter || isReader)
            {
                status = vectorDriver.XL_LinSendRequest(portHandle, accessMask, id, 0);
                // The 5 ms pause comes before the status check, so each Send or Request takes at
                // least that long, also when it fails.
                System.Threading.Thread.Sleep(5);

                if (status != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new Exception("Sending request failed with ID=" + id + ", Status=" + status);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Stored only; setUp applies it at the next OpenPort.
        /// </summary>
        public void SetBaudrate(int value)
        {
            baudrate = value;
        }

        /// <summary>
        /// Any text other than "1.3" or "2.0", null included, selects version 2.1.
        /// </summary>
        public void SetLINVersion(string version)
        {
            switch (version)
            {
                case "1.3":
                    linVersion = XLDefine.XL_LIN_Version.XL_LIN_VERSION_1_3;
                    break;
                case "2.0":
                    linVersion = XLDefine.XL_LIN_Version.XL_LIN_VERSION_2_0;
                    break;
                default:
                    linVersion = XLDefine.XL_LIN_Version.XL_LIN_VERSION_2_1;
                    break;
            }
        }

        /// <summary>
        /// Inverse of SetLINVersion for the three versions it can set.
        /// </summary>
        public string GetLINVersion()
        {
            return linVersion == XLDefine.XL_LIN_Version.XL_LIN_VERSION_1_3 ? "1.3" :
                   linVersion == XLDefine.XL_LIN_Version.XL_LIN_VERSION_2_0 ? "2.0" :
                   "2.1";
        }

        /// <summary>
        /// Loads a frame's current value as the card's response for its ID and switches that
        /// response on or off by linFrame.Sender.Simulate. The frame and the on/off choice are kept
        /// so OpenPort can load them again after a reopen.
        /// </summary>
        public void SetSimulatedSlave(LINFrame linFrame)
        {
            if (!LineOptions.IsActive())
            {
                return;
            }
            // The port opens on its first use, here as for a write.
            OpenPort();
            byte id = linFrame.ID;
            // Stored before the driver calls, so a frame is kept for the next reopen even if the
            // calls below throw.
            simulatedSlaveFrames[id] = linFrame;
            byte[] data = linFrame.CurrentValue;
            byte length = 8;//always has be 8 for setslave to be callable (classic version implies 8 bytes)
            XLDefine.XL_LIN_CalcChecksum calcCRC = linFrame.EnhancedChecksum ?
                    XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM_ENHANCED :
                    XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM;

            XLDefine.XL_Status status = vectorDriver.XL_LinSetSlave(portHandle, accessMask, id, data, length, calcCRC);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not set slave " + id + ", Status=" + status);
            }

            XLDefine.XL_LIN_SlaveMode mode;
            // Frames switched off are stored too, but OpenPort skips them, since createSlaves
            // already leaves every response off.
            if (linFrame.Sender.Simulate)
            {
                mode = XLDefine.XL_LIN_SlaveMode.XL_LIN_SLAVE_ON;
                simulatedSlaveMap[id] = true;
            }
            else
            {
                mode = XLDefine.XL_LIN_SlaveMode.XL_LIN_SLAVE_OFF;
                simulatedSlaveMap[id] = false;
            }

            status = vectorDriver.XL_LinSwitchSlave(portHandle, accessMask, id, mode);

            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not turn off slave " + id + ", Status=" + status);
            }
        }

        /// <summary>
        /// Puts the bus to sleep through the driver with XL_LIN_SET_WAKEUPID and the ID given by
        /// the Sleep value.
        /// </summary>
        public void SendSleep(byte id)
        {
            if (!IsOpen())
            {
                return;//no cable attached
            }
            vectorDriver.XL_LinSetSleepMode(portHandle, accessMask, XLDefine.XL_LIN_SleepMode.XL_LIN_SET_WAKEUPID, id);
        }

        /// <summary>
        /// stopThread first, then 100 ms so the reader loop, which wakes at least every 10 ms while
        /// idle, can end before the port and driver close.
        /// </summary>
        public override void Deinitialize()
        {
            stopThread = true;
            System.Threading.Thread.Sleep(100);
            ClosePort();
            base.Deinitialize();
        }

        public void SendWakeUp()
        {
            if (!IsOpen())
            {
                return;//No cable attached!
            }
            vectorDriver.XL_LinWakeUp(portHandle, accessMask);
        }

        /// <summary>
        /// Appends one tab-separated line: time with tenths of a second (HH:mm:ss:f), Read or
        /// Write, the checksum or CRC text, the message padded with spaces to 60 characters, then
        /// the comment. The file is opened and closed for each line.
        /// </summary>
        public void LogToFile(bool write, string layer, string checksum, string message, string comment)
        {
            if (!logToFile || String.IsNullOrEmpty(logFilePath) || string.IsNullOrEmpty(message))
                return;

            string direction = write ? "Write" : "Read";
            DateTime localDate = DateTime.Now;
            String timeStampString = localDate.ToString("HH:mm:ss:f");

            if (!System.IO.File.Exists(logFilePath))
            {
                // Creates the file again if it was removed after the LogToFile value was set.
                System.IO.File.Create(logFilePath).Close();
            }

            while (message.Length < 60)
            {
                message += " ";
            }

            System.IO.StreamWriter file = new System.IO.StreamWriter(logFilePath, true);
            file.WriteLine(timeStampString + "\t\t" + direction + "\t\t" + checksum + "\t\t" + message + comment);
            file.Close();
        }

        /// <summary>
        /// Lines without a received frame get two spaces in the file's CRC column.
        /// </summary>
        protected void Logging(TraceLevel traceLevel, string message, bool error, bool write, string comment)
        {
            Logging(traceLevel, message, error, write, comment, "  ");
        }

        /// <summary>
        /// Every line goes to the base trace; the file gets a reworked copy with the checksum word
        /// in its own column. After PortWrite logs "Send Classic (10) 01 02" and PortRead logs
        /// "Classic (10) 01 02", the remainders match and the file gets one line "Send (10) 01 02"
        /// with the received CRC and direction Read.
        /// </summary>
        protected void Logging(TraceLevel traceLevel, string message, bool error, bool write, string comment, string crc)
        {

            base.Logging(traceLevel, message, error, write, comment);

            // Eight spaces keep the column as wide as "Enhanced" when the message names no
            // checksum.
            string checksum = "        ";
            if (message.Contains("Classic"))
            {
                checksum = "Classic ";
                message = message.Replace("Classic ", "");
            }
            if (message.Contains("Enhanced"))
            {
                checksum = "Enhanced";
                message = message.Replace("Enhanced ", "");
            }
            //Send is logged twice (both in write and read!)
            if (message.Contains("Send"))
            {
                // Any message containing "Send" anywhere is held back instead of written and
                // replaces the previously held one; only a matching received frame writes it.
                lastSent = message.Replace("Send ", "");
            }
            else
            {
                //do not log the last sent message since it is logged twice
                if (message == lastSent)
                {
                    lastSent = "";
                    message = "Send " + message;
                }
                // Requests, errors and received frames are written as they come; a Request line
                // carries direction Write because PortWrite logs with write true.
                LogToFile(write, "Frames     ", crc, message, comment);
            }
        }

        /// <summary>
        /// Gives every ID 0..63 an 8-byte zero response with classic checksum, switched off, so
        /// each ID has a response defined before any later switch-on.
        /// </summary>
        private void createSlaves()
        {
            for (byte id = 0; id < 64; id++)
            {
                byte[] data = new byte[8];
                byte length = 8;

                XLDefine.XL_Status status = vectorDriver.XL_LinSetSlave(portHandle, accessMask, id, data, length, XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM);
                if (status != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new Exception("Could not set slave " + id + ", Status=" + status);
                }

                status = vectorDriver.XL_LinSwitchSlave(portHandle, accessMask, id, XLDefine.XL_LIN_SlaveMode.XL_LIN_SLAVE_OFF);

                if (status != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new Exception("Could not turn off slave " + id + ", Status=" + status);
                }
            }
        }

        /// <summary>
        /// LineOptions.Port is read as "name;serial number;channel index". The first channel in the
        /// driver configuration with that serial number and index supplies the access mask and
        /// interface version. Fewer than three parts throw IndexOutOfRangeException and non-numeric
        /// ones FormatException; the name appears only in the error message.
        /// </summary>
        private void driverConfiguration()
        {
            XLClass.xl_driver_config driverConfig = new XLClass.xl_driver_config();

            XLDefine.XL_Status status = vectorDriver.XL_GetDriverConfig(ref driverConfig);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not load driver config: " + status);
            }

            string port = LineOptions.Port;
            string[] portparts = port.Split(new char[] { ';' });

            string deviceName = portparts[0];
            uint serialNumber = Convert.ToUInt32(portparts[1]);
            uint channelIndex = Convert.ToUInt32(portparts[2]);


            foreach (XLClass.xl_channel_config channelConfig in driverConfig.channel)
            {
                if (channelConfig.serialNumber == serialNumber && channelConfig.channelIndex == channelIndex)
                {
                    accessMask = vectorDriver.XL_GetChannelMask(channelConfig.hwType, channelConfig.hwIndex, channelConfig.hwChannel);
                    interfaceVersion = channelConfig.interfaceVersion;
                    return;
                }
            }

            // Reached when no channel matches, such as a right serial number with a channel index
            // that device does not have.
            throw new Exception("Could not open port to device " + deviceName + "; SerialNumber: " + serialNumber + "; Channel: " + channelIndex);
        }

        /// <summary>
        /// Opens a LIN port for the channel mask with a receive queue of 256 events; portHandle and
        /// permissionMask are filled by the driver.
        /// </summary>
        private void openVectorDriverPort()
        {
            ulong permissionMask = accessMask;
            XLDefine.XL_Status status = vectorDriver.XL_OpenPort(ref portHandle, "ToolmonitorLIN", accessMask, ref permissionMask, 256, interfaceVersion, XLDefine.XL_BusTypes.XL_BUS_TYPE_LIN);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not open port for channels " + status);
            }
        }

        /// <summary>
        /// Resets every ID to 8 bytes at each open, which drops lengths set by earlier writes.
        /// </summary>
        private void setDLC()
        {
            dlc = new byte[64];
            for (int i = 0; i < 64; i++)
                dlc[i] = 8;

            XLDefine.XL_Status status = vectorDriver.XL_LinSetDLC(portHandle, accessMask, dlc);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not set DLC " + status);
            }
        }

        /// <summary>
        /// Mode, speed, version, DLC table and responses are all loaded before XL_ActivateChannel,
        /// so the channel starts with its settings in place and every response off.
        /// </summary>
        private void setUp()
        {
            XLClass.xl_linStatPar linStatPar = new XLClass.xl_linStatPar()
            {
                baudrate = baudrate,
                LINMode = LineOptions.Master ?
                    XLDefine.XL_LIN_Mode.XL_LIN_MASTER :
                    XLDefine.XL_LIN_Mode.XL_LIN_SLAVE,
                LINVersion = linVersion
            };

            XLDefine.XL_Status status = vectorDriver.XL_LinSetChannelParams(portHandle, accessMask, linStatPar);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not set channel parameters for master " + status);
            }

            setDLC();
            createSlaves();
            status = vectorDriver.XL_ActivateChannel(portHandle, accessMask, XLDefine.XL_BusTypes.XL_BUS_TYPE_LIN, XLDefine.XL_AC_Flags.XL_ACTIVATE_NONE);
            if (status != XLDefine.XL_Status.XL_SUCCESS)
            {
                throw new Exception("Could not activate channel " + status);
            }
        }

        /// <summary>
        /// Each handler adds 1 to the base count when it knows the name; with query true it only
        /// reports that the name is handled, without acting. SetValue and the GetValue and
        /// GetStream methods follow the same pattern.
        /// </summary>
        public override int SetEvent(string name, bool query, bool store)
        {
            int result = 0;

            result += base.SetEvent(name, query, store);

            bool isVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));

            if (isVirtualInterface)
            {
                VirtualInterfaceNames viName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);

                if (viName == VirtualInterfaceNames.WakeUp)
                {
                    result += 1;
                    if (query == false)
                    {
                        SendWakeUp();
                    }
                }
                else if (viName == VirtualInterfaceNames.Send)
                {
                    result += 1;
                    if (query == false)
                    {
                        TryWrite();
                    }
                }
                else if (viName == VirtualInterfaceNames.StopLogToFile)
                {
                    result += 1;
                    if (query == false)
                    {
                        // The path is cleared too, so the LogToFile value read through GetValue is
                        // empty until a new path is set.
                        logToFile = false;
                        logFilePath = "";
                    }
                }
            }

            return result;
        }

        public override int SetValue(string name, string value, bool query, bool store)
        {
            int result = 0;
            result += base.SetValue(name, value, query, store);

            // GetAttribute takes name by reference, so the enum lookup below sees the name as that
            // call leaves it; its result is used only for LogToFile.
            string attr = GetAttribute(ref name);

            bool isVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (isVirtualInterface)
            {
                VirtualInterfaceNames viName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);

                if (viName == VirtualInterfaceNames.Sleep)
                {
                    result += 1;
                    if (query == false)
                    {
                        // The Sleep value is the wake-up ID in decimal; above 255 Convert.ToByte
                        // throws OverflowException.
                        byte id = Convert.ToByte(value);
                        SendSleep(id);
                    }
                }
                else if (viName == VirtualInterfaceNames.IsMaster)
                {
                    result += 1;
                    if (query == false)
                    {
                        // Any text other than "0" makes the line a master, "1" and "false" alike.
                        bool isMaster = (value != "0");

                        LineOptions.Master = isMaster;

                        // A forced reopen so setUp reconfigures the channel in the new mode; on an
                        // inactive line it only sets isOpen.
                        OpenPort(true);
                    }
                }
                else if (viName == VirtualInterfaceNames.SendType)
                {
                    result += 1;
                    if (query == false)
                    {
                        // The allowed send types follow the current Master setting, matching the
                        // combo box lists set by the constructor and OpenPort.
                        if (LineOptions.Master && value != "Send" && value != "Request")
                        {
                            throw new Exception("Illegal argument for SendType. \"Send\" or \"Request\" was expected");
                        }
                        else if (!LineOptions.Master && value != "Simulate")
                        {
                            throw new Exception("Illegal argument for SendType. \"Simulate\" was expected");
                        }

                        SetType1Value(value);
                    }
                }
                else if (viName == VirtualInterfaceNames.Checksum)
                {
                    result += 1;
                    if (query == false)
                    {
                        if (value != "Enhanced" && value != "Classic")
                            throw new Exception("Illegal argument for Checksum. Classic or Enhanced was expected");

                        SetType2Value(value);
                    }
                }
                else if (viName == VirtualInterfaceNames.ID)
                {
                    result += 1;
                    if (query == false)
                    {
                        int id = Convert.ToInt32(value);
                        SetID1Value(id);
                    }
                }
                else if (viName == VirtualInterfaceNames.Data)
                {
                    result += 1;
                    if (query == false)
                    {
                        SetDataValue(value);
                    }
                }
                else if (viName == VirtualInterfaceNames.LINVersion)
                {
                    // Version and baudrate are only stored; they reach the hardware at the next
                    // OpenPort, for example through the forced reopen of IsMaster.
                    result += 1;
                    if (query == false)
                    {
                        if (allowBaudrateAndLinVersionChange == false && LDfFileLoaded)
                            throw new Exception("The lin version can not be changed since a LDF file is already loaded");

                        SetLINVersion(value);
                    }
                }
                else if (viName == VirtualInterfaceNames.Baudrate)
                {
                    result += 1;
                    if (query == false)
                    {
                        if (allowBaudrateAndLinVersionChange == false && LDfFileLoaded)
                            throw new Exception("The baudrate can not be changed since a LDF file is already loaded");

                        int newValue = Convert.ToInt32(value);
                        SetBaudrate(newValue);
                    }
                }
                else if (viName == VirtualInterfaceNames.AutoRead)
                {
                    result += 1;
                    if (query == false)
                    {
                        // CheckedChanged fires only when the value changes, so AutoRead 1 on a box
                        // already checked does not restart a stopped reader thread.
                        autoReadCheckBox.Checked = Convert.ToInt32(value) != 0;
                    }
                }
                else if (viName == VirtualInterfaceNames.LogToFile)
                {
                    result += 1;
                    if (query == false)
                    {
                        logFilePath = value;
                        logToFile = true;
                        logFileAppendMode = attr.ToLower() == "append";
                        logFileLine = 0;
                        // Without the "append" attribute the old file is kept under a new name,
                        // "trace.txt" becoming "trace_" plus the current time to milliseconds plus
                        // ".txt" in the same folder; with it the file is extended.
                        if (System.IO.File.Exists(logFilePath) && logFileAppendMode == false)
                        {
                            //rename the old file
                            string basefileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(logFilePath);
                            string renamedFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(logFilePath), basefileNameWithoutExt + "_" + System.DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + System.IO.Path.GetExtension(logFilePath));
                            System.IO.File.Move(logFilePath, renamedFile);
                        }
                        if (!System.IO.File.Exists(logFilePath))
                        {
                            // An empty file is created at once, so the path exists before the
                            // first line is logged.
                            System.IO.File.Create(logFilePath).Close();
                        }
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// LastError is cleared by being read, so a second read gives an empty string until
        /// PortRead sees another error event.
        /// </summary>
        public override int GetValue(string name, out string value, bool query, bool stored)
        {
            int i = 0;
            i += base.GetValue(name, out value, query, stored);
            var isVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));

            if (isVirtualInterface)
            {
                VirtualInterfaceNames viName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                if (viName == VirtualInterfaceNames.LastError)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = lastError;
                        lastError = "";
                    }
                }
                else if (viName == VirtualInterfaceNames.Baudrate)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = baudrate.ToString();
                    }
                }
                else if (viName == VirtualInterfaceNames.LINVersion)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = GetLINVersion();
                    }
                }
                else if (viName == VirtualInterfaceNames.SendType)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = GetType1Value();
                    }
                }
                else if (viName == VirtualInterfaceNames.Checksum)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = GetType2Value();
                    }
                }
                else if (viName == VirtualInterfaceNames.Data)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = GetDataValue();
                    }
                }
                else if (viName == VirtualInterfaceNames.LogToFile)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = logFilePath;
                    }
                }
            }
            return i;
        }
        /// <summary>
        /// Numeric values: IsMaster and AutoRead as 1 or 0, ID from the base form's ID field.
        /// </summary>
        public override int GetValue(string name, out double value, bool query, bool stored)
        {
            int i = 0;
            i += base.GetValue(name, out value, query, stored);
            var isVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));

            if (isVirtualInterface)
            {
                VirtualInterfaceNames viName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                if (viName == VirtualInterfaceNames.IsMaster)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = LineOptions.Master ? 1 : 0;
                    }
                }
                else if (viName == VirtualInterfaceNames.ID)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = GetID1Value();
                    }
                }
                else if (viName == VirtualInterfaceNames.AutoRead)
                {
                    i += 1;
                    if (query == false)
                    {
                        value = autoReadCheckBox.Checked ? 1 : 0;
                    }
                }
            }
            return i;
        }

        /// <summary>
        /// Trace returns all lines currently in the trace view.
        /// </summary>
        public override int GetStream(string name, out string[] value, bool query, bool stored)
        {
            int i = 0;
            i += base.GetStream(name, out value, query, stored);
            var isVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));

            if (isVirtualInterface)
            {
                VirtualInterfaceNames viName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (viName)
                {
                    case VirtualInterfaceNames.Trace:
                        i += 1;
                        if (query == false)
                        {
                            value = traceView.GetAllLogLines();
                        }
                        break;
                    default:
                        break;
                }
            }
            return i;
        }

        /// <summary>
        /// Registers the base names first, then this form's enum.
        /// </summary>
        public override void RegisterVirtualInterface()
        {
            base.RegisterVirtualInterface();
            RegisterVirtualInterfaceName(typeof(VirtualInterfaceNames));
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // infoTextBox
            // 
            this.infoTextBox.TabIndex = 0;
            // 
            // autoReadCheckBox
            // 
            this.autoReadCheckBox.TabIndex = 20;
            // 
            // FormLINLine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1088, 395);
            this.Name = "FormLINLine";
            this.TabText = "FormLinLine";
            this.Text = "FormLinLine";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
