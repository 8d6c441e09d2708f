/*
 * Wraps one FTDI device behind a byte-stream API: Open finds and configures the device, then
 * starts a background receive thread and a background send thread. The receive thread drains the
 * driver into the shared receiveBuffer and pulses dataEvent, while Receive and ReceiveLine poll
 * that buffer under a timeout and cut bytes off its front. Synchronous Send writes straight to the
 * driver; asynchronous Send hands a buffer to the send thread, which writes it in blocks and can
 * repeat it. Shared state is guarded by locking receiveBuffer or the sendDataThread object, and
 * Close stops both threads through the closing flag before closing the driver. A separate MPSSE
 * path (InitMPSSECommunication, MPSSECommunication, CloseMPSSECommunication) talks to the driver
 * directly and starts neither thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Hardware
{
    public class FtdiHardware
    {
        /// <summary>
        /// Upper bound, in bytes, on how much the receive thread reads from the driver in one burst
        /// before it appends the chunks to receiveBuffer and waits again.
        /// </summary>
        private const int MaxReceivePeekSize = 250000;
        private readonly uint defaultWriteTimeout;
        private readonly Ftdi ftdi;
        private readonly string ident;
        /// <summary>
        /// Set only by the serial-or-description constructor; when it and identIsSerialNumber are
        /// both false with a non-empty ident, Open falls through to its device-list search.
        /// </summary>
        private readonly bool identIsDescription;
        private readonly bool identIsSerialNumber;
        private readonly int index;
        private readonly byte latency;
        private readonly uint readTimeout;
        /// <summary>
        /// Bytes received but not yet consumed, appended by the receive thread and removed from the
        /// front by Receive and ReceiveLine; every access locks this list.
        /// </summary>
        private readonly List<byte> receiveBuffer;
        /// <summary>
        /// Used as the list's initial capacity and as a switch: zero or less means Open starts no
        /// receive thread and IsOpen skips that thread's health check. It does not cap the byte
        /// count.
        /// </summary>
        private readonly int receiveBufferSize;
        /// <summary>
        /// Registered with the driver in Open; the receive thread waits on it between bursts.
        /// </summary>
        private readonly EventWaitHandle receiveEvent;
        private readonly int receiveTimeout;
        private readonly RS232Parameter rs232Parameter;
        /// <summary>
        /// Signalled by an asynchronous Send to wake the send thread; auto-reset, so one signal
        /// wakes one pass.
        /// </summary>
        private readonly EventWaitHandle sendEvent;
        private readonly string validDeviceDescription;
        /// <summary>
        /// Write timeout currently set in the driver, cached so Send calls SetTimeouts only when a
        /// caller asks for a different value.
        /// </summary>
        private uint actWriteTimeout;
        private int asyncLoopCount;
        /// <summary>
        /// Cleared by Clear, ClearOut and each asynchronous Send to stop the send thread's current
        /// loop, and set by the send thread once it has taken a new buffer.
        /// </summary>
        private bool asyncSendActive;
        /// <summary>
        /// Pending asynchronous payload, handed from Send to the send thread under the
        /// sendDataThread lock and nulled once the thread has split it into blocks.
        /// </summary>
        private List<byte> asyncSendBuffer;
        private int asyncSendBufferUpdateSize;
        /// <summary>
        /// Set by Close to make both background loops exit, and reset by Open before new threads
        /// start.
        /// </summary>
        private bool closing;
        private Thread getDataThread;
        /// <summary>
        /// Last error text of the receive thread, recorded just before it exits so IsOpen can
        /// include it in its exception.
        /// </summary>
        private string getDataThreadError;
        /// <summary>
        /// Position where the previous end-of-line scan stopped, so repeated polls only scan newly
        /// appended bytes; every removal from receiveBuffer resets it to 0.
        /// </summary>
        private int lastStartIndexForEolReceived;
        private Thread sendDataThread;
        /// <summary>
        /// Opens by device index with default serial settings; ident stays empty, which is what
        /// makes Open use the index.
        /// </summary>
        public FtdiHardware(int index, byte latency, int receiveBufferSize, uint readTimeout, uint defaultWriteTimeout, int receiveTimeout)
            : this(index, latency, receiveBufferSize, readTimeout, defaultWriteTimeout, receiveTimeout, null)
        {
        }

        /// <summary>
        /// Pulsed by the receive thread each time it reads a chunk; Receive and ReceiveLine wait on
        /// it for at most 100 ms at a time before rechecking receiveBuffer.
        /// </summary>
        private readonly EventWaitHandle dataEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        public FtdiHardware(int index, byte latency, int receiveBufferSize, uint readTimeout, uint defaultWriteTimeout, int receiveTimeout, RS232Parameter rs232Parameter)
        {
            getDataThreadError = string.Empty;
            ftdi = new Ftdi();
            this.receiveTimeout = receiveTimeout;
            ident = string.Empty;
            this.index = index;
            asyncSendActive = false;
            receiveBuffer = new List<byte>(receiveBufferSize);
            asyncLoopCount = 0;
            receiveEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            sendEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.latency = latency;
            this.receiveBufferSize = receiveBufferSize;
            this.readTimeout = readTimeout;
            this.defaultWriteTimeout = defaultWriteTimeout;
            // A null parameter set is replaced by a default RS232Parameter, so Open can read its
            // fields without a null check.
            this.rs232Parameter = rs232Parameter ?? new RS232Parameter();
        }

        public FtdiHardware(string ident, bool identIsSerialNumber, byte latency, int receiveBufferSize, uint readTimeout, uint defaultWriteTimeout, int receiveTimeout)
            : this(ident, identIsSerialNumber, latency, receiveBufferSize, readTimeout, defaultWriteTimeout, receiveTimeout, null)
        {
        }

        /// <summary>
        /// Exactly one of the two ident flags ends up true, so Open opens directly by serial number
        /// or by description.
        /// </summary>
        public FtdiHardware(string ident, bool identIsSerialNumber, byte latency, int receiveBufferSize, uint readTimeout, uint defaultWriteTimeout, int receiveTimeout, RS232Parameter rs232Parameter)
        {
            getDataThreadError = string.Empty;
            ftdi = new Ftdi();
            this.receiveTimeout = receiveTimeout;
            asyncSendActive = false;
            receiveBuffer = new List<byte>(receiveBufferSize);
            asyncLoopCount = 0;
            receiveEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            sendEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.ident = ident;
            this.identIsSerialNumber = identIsSerialNumber;
            identIsDescription = !identIsSerialNumber;
            this.latency = latency;
            this.receiveBufferSize = receiveBufferSize;
            this.readTimeout = readTimeout;
            this.defaultWriteTimeout = defaultWriteTimeout;
            this.rs232Parameter = rs232Parameter ?? new RS232Parameter();
        }

        /// <summary>
        /// Neither ident flag is set here, so a non-empty ident sends Open into its device-list
        /// search, which accepts "serial | description" text or a bracketed regex.
        /// </summary>
        public FtdiHardware(string ident, byte latency, int receiveBufferSize, uint readTimeout, uint defaultWriteTimeout, int receiveTimeout, RS232Parameter rs232Parameter)
        {
            getDataThreadError = string.Empty;
            ftdi = new Ftdi();
            this.receiveTimeout = receiveTimeout;
            asyncSendActive = false;
            receiveBuffer = new List<byte>(receiveBufferSize);
            asyncLoopCount = 0;
            receiveEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            sendEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.ident = ident;
            this.latency = latency;
            this.receiveBufferSize = receiveBufferSize;
            this.readTimeout = readTimeout;
            this.defaultWriteTimeout = defaultWriteTimeout;
            this.rs232Parameter = rs232Parameter ?? new RS232Parameter();
        }

        /// <summary>
        /// Same as the constructor above, plus a description regex that CheckValidDeviceDescription
        /// enforces before the search in Open opens a device.
        /// </summary>
        public FtdiHardware(string ident, byte latency, int receiveBufferSize, uint readTimeout, uint defaultWriteTimeout, int receiveTimeout, RS232Parameter rs232Parameter, string validDeviceDescription)
        {
            getDataThreadError = string.Empty;
            ftdi = new Ftdi();
            this.receiveTimeout = receiveTimeout;
            this.validDeviceDescription = validDeviceDescription;
            asyncSendActive = false;
            receiveBuffer = new List<byte>(receiveBufferSize);
            asyncLoopCount = 0;
            receiveEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            sendEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.ident = ident;
            this.latency = latency;
            this.receiveBufferSize = receiveBufferSize;
            this.readTimeout = readTimeout;
            this.defaultWriteTimeout = defaultWriteTimeout;
            this.rs232Parameter = rs232Parameter ?? new RS232Parameter();
        }

        /// <summary>
        /// When true, a synchronous Send that fails with an I/O error and zero bytes written
        /// closes, reopens and retries the write once.
        /// </summary>
        public bool AutoRepeatWrite { get; set; }
        /// <summary>
        /// Exposes the underlying driver object; calls made on it directly bypass the threads,
        /// buffers and cached timeouts kept here.
        /// </summary>
        public Ftdi Ftdi
        {
            get { return ftdi; }
        }

        /// <summary>
        /// Builds a fresh driver object just for enumeration; on any driver failure the result is
        /// an empty array rather than an exception.
        /// </summary>
        public static DeviceInfo[] GetDeviceList()
        {
            var ftdi = new Ftdi();
            var deviceInfos = new DeviceInfo[0];
            uint numberOfDevices = 0;
            Ftdi.FT_STATUS ftStatus = ftdi.GetNumberOfDevices(ref numberOfDevices);
            if (ftStatus == Ftdi.FT_STATUS.FT_OK)
            {
                var deviceList = new Ftdi.FT_DEVICE_INFO_NODE[numberOfDevices];
                ftStatus = ftdi.GetDeviceList(deviceList);
                if (ftStatus == Ftdi.FT_STATUS.FT_OK)
                {
                    deviceInfos = new DeviceInfo[numberOfDevices];
                    for (int deviceCount = 0; deviceCount < numberOfDevices; deviceCount++)
                    {
                        Ftdi.FT_DEVICE_INFO_NODE device = deviceList[deviceCount];
                        deviceInfos[deviceCount] = new DeviceInfo(device.Type.ToString(), device.ID, device.SerialNumber, device.Description);
                    }
                }
            }
            return deviceInfos;
        }

        /// <summary>
        /// Treats ident as a regular expression matched against each device description (not the
        /// serial number); devices with a null entry or description are skipped, and an invalid
        /// pattern throws from the Regex constructor.
        /// </summary>
        public static DeviceInfo[] GetDeviceList(string ident)
        {
            var ftdi = new Ftdi();
            List<DeviceInfo> foundDeviceList = new List<DeviceInfo>();
            uint numberOfDevices = 0;
            Ftdi.FT_STATUS ftStatus = ftdi.GetNumberOfDevices(ref numberOfDevices);
            if (ftStatus == Ftdi.FT_STATUS.FT_OK)
            {
                var deviceList = new Ftdi.FT_DEVICE_INFO_NODE[numberOfDevices];
                ftStatus = ftdi.GetDeviceList(deviceList);
                if (ftStatus == Ftdi.FT_STATUS.FT_OK)
                {
                    for (int deviceCount = 0; deviceCount < numberOfDevices; deviceCount++)
                    {
                        Ftdi.FT_DEVICE_INFO_NODE device = deviceList[deviceCount];
                        Regex regex = new Regex(ident);
                        if (device != null)
                            if (device.Description != null)
                                if (regex.IsMatch(device.Description))
                                {
                                    foundDeviceList.Add(new DeviceInfo(device.Type.ToString(), device.ID, device.SerialNumber, device.Description));
                                }
                    }
                }
            }
            return foundDeviceList.ToArray();
        }

        /// <summary>
        /// Formats each match as "serial | description", which is the text Open's search branch
        /// parses by taking the part before '|' as the serial number.
        /// </summary>
        public static string[] GetDeviceListAsStrings(string ident)
        {
            var result = new List<string>();
            DeviceInfo[] deviceInfos = GetDeviceList(ident);
            foreach (DeviceInfo deviceInfo in deviceInfos)
            {
                result.Add(deviceInfo.SerialNumber + " | " + deviceInfo.Description);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Purges the driver's receive and transmit buffers, stops any running asynchronous send
        /// and empties the local receive buffer. The null checks are needed because lock on a null
        /// reference throws, and the threads exist only after Open.
        /// </summary>
        public void Clear()
        {
            if (ftdi.IsOpen)
            {
                Ftdi.FT_STATUS ftStatus = ftdi.Purge(Ftdi.FT_PURGE.FT_PURGE_RX | Ftdi.FT_PURGE.FT_PURGE_TX);
                if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                {
                    // The device is closed before throwing, so the next call that uses Open
                    // reopens it from scratch.
                    Close();
                    throw new Exception("FTDI purge error: " + ftStatus);
                }
            }
            if (sendDataThread != null)
                lock (sendDataThread)
                {
                    asyncSendActive = false;
                }
            if (getDataThread != null)
                lock (receiveBuffer)
                {
                    receiveBuffer.Clear();
                    // Resetting the scan position keeps EolReceived from starting beyond the end
                    // of the now empty buffer.
                    lastStartIndexForEolReceived = 0;
                }
        }

        /// <summary>
        /// Like Clear but for the outgoing side only: purges the driver's transmit buffer and stops
        /// the asynchronous send loop, leaving received data in place.
        /// </summary>
        public void ClearOut()
        {
            if (ftdi.IsOpen)
            {
                Ftdi.FT_STATUS ftStatus = ftdi.Purge(Ftdi.FT_PURGE.FT_PURGE_TX);
                if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                {
                    Close();
                    throw new Exception("FTDI purge error: " + ftStatus);
                }
            }
            if (sendDataThread != null)
                lock (sendDataThread)
                {
                    asyncSendActive = false;
                }
        }

        /// <summary>
        /// Does nothing if the device is not open. Each thread gets up to 3 s to see the closing
        /// flag and exit before the driver handle is closed.
        /// </summary>
        public void Close()
        {
            if (ftdi.IsOpen)
            {
                closing = true;
                if (sendDataThread != null)
                    sendDataThread.Join(3000);
                if (getDataThread != null)
                    getDataThread.Join(3000);
                ftdi.Close();
            }
        }

        /// <summary>
        /// Calls Open first, so asking for the description opens and configures the device as a
        /// side effect.
        /// </summary>
        public string GetDescription()
        {
            Open();
            string result;
            Ftdi.FT_STATUS ftStatus = ftdi.GetDescription(out result);
            if (ftStatus != Ftdi.FT_STATUS.FT_OK)
            {
                throw new Exception("FTDI get description error: " + ftStatus);
            }
            return result;
        }

        /// <summary>
        /// Counts only bytes already moved into receiveBuffer by the receive thread, not bytes
        /// still held in the driver.
        /// </summary>
        public int GetInBytesAvailable()
        {
            lock (receiveBuffer)
            {
                return receiveBuffer.Count;
            }
        }

        /// <summary>
        /// Like GetDescription, this opens the device first if needed.
        /// </summary>
        public string GetSerialNumber()
        {
            Open();
            string result;
            Ftdi.FT_STATUS ftStatus = ftdi.GetSerialNumber(out result);
            if (ftStatus != Ftdi.FT_STATUS.FT_OK)
            {
                throw new Exception("FTDI get serial number error: " + ftStatus);
            }
            return result;
        }

        /// <summary>
        /// Returns false only when the device is not open. When it is open, a dead or missing send
        /// thread, a dead receive thread (when one is expected) or a failing driver query closes
        /// the device and throws, so a true result also means the threads are running.
        /// </summary>
        public bool IsOpen()
        {
            bool result = ftdi.IsOpen;
            if (result)
            {
                if (sendDataThread == null) { Close(); throw new Exception("FTDI send data thread is not running"); }
                if (!sendDataThread.IsAlive) { Close(); throw new Exception("FTDI send data thread is not running"); }
                if (receiveBufferSize > 0)
                {
                    if (getDataThread == null) { Close(); throw new Exception(string.Format("FTDI get data thread is not running ({0})", getDataThreadError)); }
                    if (!getDataThread.IsAlive) { Close(); throw new Exception(string.Format("FTDI get data thread is not running ({0})", getDataThreadError)); }
                }
                uint bytesAvailable = 0;
                Ftdi.FT_STATUS ftStatus = ftdi.GetRxBytesAvailable(ref bytesAvailable);
                if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                {
                    Close();
                    throw new Exception("FTDI getRxBytesAvailable error: " + ftStatus);
                }
            }
            return result;
        }

        /// <summary>
        /// Write-only form of the MPSSE exchange.
        /// </summary>
        public void MPSSECommunication(byte[] writeBuffer)
        {
            MPSSECommunication(writeBuffer, null);
        }

        /// <summary>
        /// Writes the whole buffer straight to the driver and, if a non-empty readBuffer is given,
        /// reads exactly its length back synchronously, bypassing receiveBuffer. Any driver error
        /// or short write or read ends in the single exception at the bottom.
        /// </summary>
        public void MPSSECommunication(byte[] writeBuffer, byte[] readBuffer)
        {
            uint bytesWritten = 0;
            int bytesToWrite = writeBuffer.Length;
            Ftdi.FT_STATUS ftStatus = ftdi.Write(writeBuffer, bytesToWrite, ref bytesWritten);
            if (ftStatus == Ftdi.FT_STATUS.FT_OK)
            {
                if (bytesWritten == bytesToWrite)
                {
                    if (readBuffer == null)
                        return;
                    uint bytesRead = 0;
                    uint bytesToRead = Convert.ToUInt32(readBuffer.Length);
                    if (bytesToRead == 0) return;
                    ftStatus = ftdi.Read(readBuffer, bytesToRead, ref bytesRead);
                    if (ftStatus == Ftdi.FT_STATUS.FT_OK)
                    {
                        if (bytesRead == bytesToRead)
                            return;
                    }
                }
            }
            throw new Exception("FTDI communication error (MPSSECommunication)");
        }

        /// <summary>
        /// Does nothing if the device is already open. Otherwise it opens the device by index,
        /// serial, description or search, applies the configuration step by step and starts the
        /// threads. Each configuration failure closes the device and throws, so a half-configured
        /// device is not left open.
        /// </summary>
        public void Open()
        {
            if (!ftdi.IsOpen)
            {
                // A named mutex serializes opening across every process on the machine that uses
                // the same name; the wait gives up after 3 s with an exception.
                var mutex = new Mutex(false, "MCDFTDIOPEN");
                bool mutexAcquired = false;
                try
                {
                    if (mutex.WaitOne(3000, false))
                    {
                        mutexAcquired = true;
                        Ftdi.FT_STATUS ftStatus;
                        // An empty ident selects the index given to the first constructor.
                        if (ident == string.Empty)
                        {
                            ftStatus = ftdi.OpenByIndexEx(Convert.ToUInt32(index));
                        }
                        else if (identIsSerialNumber)
                        {
                            ftStatus = ftdi.OpenBySerialNumberEx(ident);
                        }
                        else if (identIsDescription)
                        {
                            ftStatus = ftdi.OpenByDescriptionEx(ident);
                        }
                        else
                        {
                            // Search branch: the ident is cut at the first '|' and trimmed, so
                            // "ABC123 | Some device" yields "ABC123". If the remainder is wrapped
                            // in brackets, the inner text is a regex, e.g. "[AB.*]" becomes the
                            // pattern "AB.*"; otherwise it must equal the field exactly.
                            ftStatus = Ftdi.FT_STATUS.FT_DEVICE_NOT_FOUND;
                            DeviceInfo[] devices = GetDeviceList();
                            string validIdent = ident.Split('|')[0].Trim();
                            // First pass compares against serial numbers; the loop stops at the
                            // first device that opens, and a device that fails to open lets the
                            // search move on to the next one.
                            for (int deviceCount = 0; deviceCount < devices.Length && ftStatus != Ftdi.FT_STATUS.FT_OK; deviceCount++)
                            {
                                DeviceInfo device = devices[deviceCount];
                                if (validIdent.StartsWith("[") && validIdent.EndsWith("]"))
                                {
                                    var regex = new Regex(validIdent.Substring(1, validIdent.Length - 2));
                                    if (device != null)
                                        if (device.SerialNumber != null)
                                            if (regex.IsMatch(device.SerialNumber))
                                            {
                                                CheckValidDeviceDescription(device.Description);
                                                ftStatus = ftdi.OpenBySerialNumberEx(device.SerialNumber);
                                            }
                                }
                                else if (device != null)
                                    if (validIdent == device.SerialNumber)
                                    {
                                        CheckValidDeviceDescription(device.Description);
                                        ftStatus = ftdi.OpenBySerialNumberEx(device.SerialNumber);
                                    }
                            }

                            // Second pass, run only if nothing opened yet, compares the same text
                            // against descriptions but still opens the chosen device by its serial
                            // number.
                            for (int deviceCount = 0; deviceCount < devices.Length && ftStatus != Ftdi.FT_STATUS.FT_OK; deviceCount++)
                            {
                                DeviceInfo device = devices[deviceCount];
                                if (validIdent.StartsWith("[") && validIdent.EndsWith("]"))
                                {
                                    var regex = new Regex(validIdent.Substring(1, validIdent.Length - 2));
                                    if (device != null)
                                        if (device.Description != null)
                                            if (regex.IsMatch(device.Description))
                                            {
                                                CheckValidDeviceDescription(device.Description);
                                                ftStatus = ftdi.OpenBySerialNumberEx(device.SerialNumber);
                                            }
                                }
                                else if (device != null)
                                    if (validIdent == device.Description)
                                    {
                                        CheckValidDeviceDescription(device.Description);
                                        ftStatus = ftdi.OpenBySerialNumberEx(device.SerialNumber);
                                    }
                            }
                        }
                        // A search with no matching device leaves the initial FT_DEVICE_NOT_FOUND,
                        // so callers can catch DeviceNotFoundException apart from other open
                        // failures.
                        if (ftStatus == Ftdi.FT_STATUS.FT_DEVICE_NOT_FOUND)
                        {
                            throw new DeviceNotFoundException("FTDI open error: Device not found");
                        }
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            throw new Exception("FTDI open error: " + ftStatus);
                        }
                        // The cache is reset here because the driver gets the default write
                        // timeout on every new open.
                        actWriteTimeout = defaultWriteTimeout;
                        ftStatus = ftdi.SetTimeouts(readTimeout, actWriteTimeout);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set timeouts error: " + ftStatus);
                        }

                        ftStatus = ftdi.SetCharacters(0, false, 0, false);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set characters error: " + ftStatus);
                        }
                        // A latency of 0 keeps the driver's setting.
                        if (latency > 0)
                        {
                            ftStatus = ftdi.SetLatency(latency);
                            if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                            {
                                Close();
                                throw new Exception("FTDI set latency error: " + ftStatus);
                            }
                        }

                        ftStatus = ftdi.SetBitMode(0, 0);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set bit mode error: " + ftStatus);
                        }

                        // Links the driver to receiveEvent, which the receive thread waits on.
                        ftStatus = ftdi.SetEventNotification(1, receiveEvent);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set event notification error: " + ftStatus);
                        }

                        ftStatus = ftdi.SetBaudRate(rs232Parameter.BaudRate);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set baud rate error: " + ftStatus);
                        }

                        ftStatus = ftdi.SetFlowControl(rs232Parameter.FlowControl, 0x11, 0x13);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set flow control error: " + ftStatus);
                        }

                        ftStatus = ftdi.SetRTS(rs232Parameter.RtsEnabled);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set RTS error: " + ftStatus);
                        }

                        ftStatus = ftdi.SetDTR(rs232Parameter.DtrEnabled);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set DTR error: " + ftStatus);
                        }

                        ftStatus = ftdi.SetDataCharacteristics(rs232Parameter.DataBits, rs232Parameter.StopBits, rs232Parameter.Parity);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            Close();
                            throw new Exception("FTDI set data characteristics error: " + ftStatus);
                        }

                        // closing must be false before the threads start or their loops would exit
                        // at once; a previous Close leaves it true.
                        closing = false;
                        sendDataThread = new Thread(SendDataThreadFunction)
                        {
                            IsBackground = true,
                            Priority = ThreadPriority.AboveNormal
                        };
                        // The receive thread starts before the send thread, and only when a
                        // receive buffer size was given.
                        if (receiveBufferSize > 0)
                        {
                            getDataThread = new Thread(GetDataThreadFunction)
                            {
                                IsBackground = true,
                                Priority = ThreadPriority.Highest
                            };
                            getDataThreadError = string.Empty;
                            getDataThread.Start();
                        }
                        sendDataThread.Start();
                    }
                    else
                    {
                        throw new Exception("FTDI mutex error");
                    }
                }
                finally
                {
                    // The mutex is released only if it was acquired, including when an exception
                    // leaves the try block.
                    if (mutexAcquired)
                        mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Waits until at least bytesToRead bytes are buffered or the timeout runs out, then
        /// removes and returns exactly that many from the front. A timeout of 0 uses the default
        /// receive timeout. A count of 0 means "whatever is buffered now": with 5 bytes buffered it
        /// returns those 5 at once, and with none it returns an empty array without waiting or
        /// throwing.
        /// </summary>
        public byte[] Receive(int bytesToRead, bool throwExceptionIfReadByteCountToSmall, int timeout)
        {
            Open();
            if (timeout == 0)
                timeout = receiveTimeout;
            if (bytesToRead == 0)
                bytesToRead = GetInBytesAvailable();
            if (bytesToRead > 0)
            {
                int startcount = Environment.TickCount;
                // The 100 ms cap on each wait makes the loop recheck the count regularly even if
                // dataEvent fired before the receive thread appended its chunks.
                while ((Math.Abs(Environment.TickCount - startcount) < timeout) && (GetInBytesAvailable() < bytesToRead))
                    dataEvent.WaitOne(100, false);

                if (!(GetInBytesAvailable() < bytesToRead))
                {
                    lock (receiveBuffer)
                    {
                        var result = receiveBuffer.GetRange(0, bytesToRead).ToArray();
                        receiveBuffer.RemoveRange(0, bytesToRead);
                        lastStartIndexForEolReceived = 0;
                        return result;
                    }
                }
                else
                {
                    // Without the flag, a timeout yields an empty array and leaves any partial
                    // data in the buffer.
                    if (throwExceptionIfReadByteCountToSmall)
                    {
                        throw new FtdiTimeoutException("FTDI timeout, no or not enough receive data available");
                    }
                }
            }
            return new byte[] { };
        }

        /// <summary>
        /// The -1 second end-of-line value selects the single-byte search in EolReceived.
        /// </summary>
        public string ReceiveLine(char eol, bool throwExceptionIfEolNotReceived, int timeout)
        {
            return ReceiveLine((byte) eol, -1, throwExceptionIfEolNotReceived, timeout).ByteArrayToString();
        }

        /// <summary>
        /// Despite its name this reads a fixed byte count, not up to an end-of-line marker.
        /// </summary>
        public string ReceiveLine(int count, bool throwExceptionIfEolNotReceived, int timeout)
        {
            return Receive(count, throwExceptionIfEolNotReceived, timeout).ByteArrayToString();
        }

        /// <summary>
        /// A one-character eol uses the single-byte search and a two-character eol the pair search.
        /// Any other length, including empty, returns whatever is buffered at that moment without
        /// waiting.
        /// </summary>
        public string ReceiveLine(string eol, bool throwExceptionIfEolNotReceived, int timeout)
        {
            if (eol.Length == 1)
                return ReceiveLine(eol[0],  throwExceptionIfEolNotReceived, timeout);
            if (eol.Length == 2)
                return ReceiveLine((byte) eol[0], (byte) eol[1], throwExceptionIfEolNotReceived, timeout).ByteArrayToString();
            return Receive(0, throwExceptionIfEolNotReceived, timeout).ByteArrayToString();
        }

        /// <summary>
        /// Polls EolReceived until the marker shows up or the timeout runs out. The result excludes
        /// the marker, but the marker is removed too. For example, with "OK\r\n" buffered and eol
        /// '\r', eol2 '\n', the index is 2, "OK" is returned and 4 bytes are removed.
        /// </summary>
        public byte[] ReceiveLine(byte eol, int eol2, bool throwExceptionIfEolNotReceived, int timeout)
        {
            Open();
            if (timeout == 0) timeout = receiveTimeout;
            int index = -1;
            int startcount = Environment.TickCount;
            while ((Math.Abs(Environment.TickCount - startcount) < timeout) && ((index = EolReceived(eol, eol2)) < 0))
                dataEvent.WaitOne(100, false);

            if (!(index < 0))
            {
                lock (receiveBuffer)
                {
                    var result = receiveBuffer.GetRange(0, index).ToArray();
                    receiveBuffer.RemoveRange(0, index + (eol2 < 0 ? 1 : 2));
                    lastStartIndexForEolReceived = 0;
                    return result;
                }
            }
            if (throwExceptionIfEolNotReceived)
            {
                // While the marker is missing, EolReceived returns minus one less than its scan
                // position, so this message shows how many bytes were scanned; it shows 0 if no
                // scan ran.
                throw new EndOfLineNotReceivedException("End of line not received. Bytes available: " + (-(index + 1)));
            }
            return new byte[] { };
        }

        /// <summary>
        /// Returns the device to its default bit mode if open; the driver status is ignored.
        /// </summary>
        public void ResetBitmode()
        {
            if (ftdi.IsOpen)
            {
                ftdi.SetBitMode(0, 0);
            }
        }

        /// <summary>
        /// The string is converted to bytes and sent synchronously with the given write timeout.
        /// </summary>
        public void Send(string sendMessage, uint timeout)
        {
            Send(sendMessage.StringToByteArray(), timeout);
        }

        public void Send(byte[] dataBuffer, uint timeout)
        {
            Send(dataBuffer, false, 0, 0, timeout);
        }

        /// <summary>
        /// The asynchronous path only queues the data for the send thread and returns;
        /// sendBufferUpdateSize sets the block size and loopCount the number of repeats, with 0
        /// meaning endless. The synchronous path blocks in the driver write and throws, after
        /// closing the device, unless every byte is written.
        /// </summary>
        public void Send(byte[] dataBuffer, bool async, int sendBufferUpdateSize, int loopCount, uint timeout)
        {
            Open();
            if (async)
            {
                // Locking sendDataThread requires Open to have created it, which the Open call
                // above ensures.
                lock (sendDataThread)
                {
                    // Clearing the flag first makes the send thread leave its current loop; the
                    // still-set auto-reset sendEvent then wakes it again to pick up this new
                    // buffer.
                    asyncSendActive = false;
                    asyncSendBuffer = new List<byte>(dataBuffer);
                    asyncLoopCount = loopCount;
                    asyncSendBufferUpdateSize = sendBufferUpdateSize;
                    sendEvent.Set();
                }
            }
            else
            {
                // Zero means the default write timeout; the driver is reconfigured only when the
                // requested value differs from the cached one.
                if (timeout == 0) timeout = defaultWriteTimeout;
                if (timeout != actWriteTimeout)
                {
                    actWriteTimeout = timeout;
                    Ftdi.FT_STATUS ftStatus1 = ftdi.SetTimeouts(readTimeout, actWriteTimeout);
                    if (ftStatus1 != Ftdi.FT_STATUS.FT_OK)
                    {
                        Close();
                        throw new Exception("FTDI set timeouts error: " + ftStatus1);
                    }
                }
                uint bytesWritten = 0;
                int bytesToWrite = dataBuffer.Length;
                Ftdi.FT_STATUS ftStatus = ftdi.Write(dataBuffer, bytesToWrite, ref bytesWritten);
                if (AutoRepeatWrite)
                {
                    if (ftStatus == Ftdi.FT_STATUS.FT_IO_ERROR && bytesWritten == 0)
                    {
                        // Reopening restarts the threads and reapplies the full configuration
                        // before the single retry.
                        Close();
                        Thread.Sleep(100);
                        Open();
                        ftStatus = ftdi.Write(dataBuffer, bytesToWrite, ref bytesWritten);
                    }
                }
                if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                {
                    Close();
                    throw new Exception("FTDI write error: " + ftStatus);
                }
                if (bytesWritten != bytesToWrite)
                {
                    Close();
                    throw new Exception("FTDI write error (bytesWritten != dataBuffer.Length)");
                }
            }
        }

        /// <summary>
        /// Takes the mode first and the mask second, and forwards them to the driver in
        /// mask-then-mode order. Throws when the device is not open or the driver rejects the call.
        /// </summary>
        public void SetBitMode(byte bitMode, byte mask)
        {
            Ftdi.FT_STATUS ftStatus = Ftdi.FT_STATUS.FT_OK;
            if (ftdi.IsOpen)
            {
                ftStatus = ftdi.SetBitMode(mask, bitMode);
                if (ftStatus == Ftdi.FT_STATUS.FT_OK)
                    return;
            }
            throw new Exception("FDTI communication error (SetBitMode): " + ftStatus);
        }

        /// <summary>
        /// Resets the port, resets the bit mode to 0 and then switches to mode 0x02, stopping at
        /// the first failing step and throwing.
        /// </summary>
        public void SetBitMode()
        {
            if (ftdi.IsOpen)
            {
                if (ftdi.ResetPort() == Ftdi.FT_STATUS.FT_OK)
                {
                    if (ftdi.SetBitMode(0x00, 0x00) == Ftdi.FT_STATUS.FT_OK)
                    {
                        if (ftdi.SetBitMode(0x00, 0x02) == Ftdi.FT_STATUS.FT_OK)
                        {
                            return;
                        }
                    }
                }
            }
            throw new Exception("FDTI communication error (SetBitMode)");
        }

        /// <summary>
        /// Resets the bit mode and closes the driver directly, without touching the closing flag or
        /// any thread.
        /// </summary>
        protected void CloseMPSSECommunication()
        {
            if (ftdi.IsOpen)
            {
                ftdi.SetBitMode(0, 0);
                ftdi.Close();
            }
        }

        /// <summary>
        /// Tries the id as a serial number, then as a description, then as a numeric device index;
        /// a non-numeric id makes the conversion throw, which is swallowed so the attempt just
        /// fails. An empty id opens device 0.
        /// </summary>
        protected void InitMPSSECommunication(string id)
        {
            bool ftdiOpenOk = false;
            if (id != "")
            {
                if (ftdi.OpenBySerialNumberEx(id) == Ftdi.FT_STATUS.FT_OK)
                {
                    ftdiOpenOk = true;
                }
                else
                {
                    if (ftdi.OpenByDescriptionEx(id) == Ftdi.FT_STATUS.FT_OK)
                    {
                        ftdiOpenOk = true;
                    }
                    else
                    {
                        try
                        {
                            uint uid = Convert.ToUInt32(id);
                            if (ftdi.OpenByIndexEx(uid) == Ftdi.FT_STATUS.FT_OK)
                            {
                                ftdiOpenOk = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else
            {
                if (ftdi.OpenByIndexEx(0) == Ftdi.FT_STATUS.FT_OK)
                {
                    ftdiOpenOk = true;
                }
            }


            // Applies a fixed set of transfer size, timeouts, latency, flow control and bit mode
            // in order; the first failing step leads to the single exception at the end.
            if (ftdiOpenOk)
            {
                if (ftdi.InTransferSize(0x10000) == Ftdi.FT_STATUS.FT_OK)
                {
                    if (ftdi.SetCharacters(0x00, false, 0x00, false) == Ftdi.FT_STATUS.FT_OK)
                    {
                        if (ftdi.SetTimeouts(5000, 5000) == Ftdi.FT_STATUS.FT_OK)
                        {
                            if (ftdi.SetLatency(1) == Ftdi.FT_STATUS.FT_OK)
                            {
                                if (ftdi.SetFlowControl(Ftdi.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x0, 0x0) == Ftdi.FT_STATUS.FT_OK)
                                {
                                    if (ftdi.SetBitMode(0, 0) == Ftdi.FT_STATUS.FT_OK)
                                    {
                                        if (ftdi.SetBitMode(0, 2) == Ftdi.FT_STATUS.FT_OK)
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            throw new Exception("Init MPSSE communication error");
        }

        /// <summary>
        /// Only checks when both a validation pattern and a description exist; otherwise any device
        /// passes. Called before opening, so a rejected device is never opened.
        /// </summary>
        private void CheckValidDeviceDescription(string description)
        {
            if (!string.IsNullOrEmpty(validDeviceDescription) && !string.IsNullOrEmpty(description))
            {
                var regex = new Regex(validDeviceDescription);
                if (!regex.IsMatch(description))
                {
                    throw new NotSupportedDeviceException("Device type: \"" + description + "\" not supported by this tool monitor");
                }
            }
        }

        /// <summary>
        /// Scans receiveBuffer from the last stop position for the marker byte. On a hit it returns
        /// the index and keeps that position, so the next poll finds the same hit at once. On a
        /// miss it stores the end position and returns -(position+1): 5 scanned bytes give -6,
        /// never a valid index.
        /// </summary>
        private int EolReceived(byte eol)
        {
            lock (receiveBuffer)
            {
                int receiveBufferCount = receiveBuffer.Count;
                int startIndex;
                for (startIndex = lastStartIndexForEolReceived; startIndex < receiveBufferCount; startIndex++)
                {
                    byte item = receiveBuffer[startIndex];
                    if (item == eol)
                    {
                        lastStartIndexForEolReceived = startIndex;
                        return startIndex;
                    }
                }
                lastStartIndexForEolReceived = startIndex;
            }
            return -(lastStartIndexForEolReceived + 1);
        }

        /// <summary>
        /// The scan stops one byte short of the end because a match needs a following byte. The
        /// last byte is therefore rescanned on the next poll, so a pair split across two receive
        /// bursts is still found.
        /// </summary>
        private int EolReceived(byte eol1, int eol2)
        {
            if (eol2 == -1)
                return EolReceived(eol1);
            lock (receiveBuffer)
            {
                int receiveBufferCount = receiveBuffer.Count;
                int startIndex;
                for (startIndex = lastStartIndexForEolReceived; startIndex < receiveBufferCount - 1; startIndex++)
                {
                    if (receiveBuffer[startIndex] == eol1)
                    {
                        if (receiveBuffer[startIndex + 1] == eol2)
                        {
                            lastStartIndexForEolReceived = startIndex;
                            return startIndex;
                        }
                    }
                }
                lastStartIndexForEolReceived = startIndex;
            }
            return -(lastStartIndexForEolReceived + 1);
        }

        /// <summary>
        /// Receive thread body. Each round waits up to 250 ms on receiveEvent, so it also polls and
        /// checks closing without a notification. It then reads every available chunk until the
        /// driver reports none or MaxReceivePeekSize is reached, and only afterwards appends the
        /// chunks, which keeps the lock on receiveBuffer short. Any driver error or short read
        /// records getDataThreadError and ends the thread for good.
        /// </summary>
        private void GetDataThreadFunction()
        {
            var peekList = new List<byte[]>();
            uint numBytesRead = 0;
            uint peekSizeSum;
            const uint internalPeekSize = MaxReceivePeekSize;
            while (!closing)
            {
                receiveEvent.WaitOne(250, false);
                peekList.Clear();
                peekSizeSum = 0;
                bool peek = true;
                do
                {
                    uint bytesAvailable = 0;
                    Ftdi.FT_STATUS ftStatus = ftdi.GetRxBytesAvailable(ref bytesAvailable);
                    if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                    {
                        getDataThreadError = string.Format("FTDI getRxBytesAvailable error: {0}", ftStatus);
                        return;
                    }

                    if (bytesAvailable > 0)
                    {
                        var rxDataBuf = new byte[bytesAvailable];
                        ftStatus = ftdi.Read(rxDataBuf, bytesAvailable, ref numBytesRead);
                        if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                        {
                            getDataThreadError = string.Format("FTDI read error: {0}", ftStatus);
                            return;
                        }
                        if (numBytesRead != bytesAvailable)
                        {
                            getDataThreadError = string.Format("FTDI read error (bytesRead != numBytesToRead): {0}/{1}", numBytesRead, bytesAvailable);
                            return;
                        }

                        peekList.Add(rxDataBuf);
                        peekSizeSum += numBytesRead;
                        // Readers are woken per chunk, before the chunk reaches receiveBuffer;
                        // their 100 ms wait slices cover that gap.
                        dataEvent.Set();
                    }
                    else
                    {
                        peek = false;
                    }
                }
                while (peek && peekSizeSum < internalPeekSize);
                foreach (byte[] peekBuffer in peekList)
                {
                    lock (receiveBuffer)
                    {
                        receiveBuffer.AddRange(peekBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Send thread body: each time sendEvent fires it takes the pending buffer under the lock,
        /// splits it into blocks and writes them, repeating the whole set per the loop count. A
        /// write error or short write ends the thread, which IsOpen later reports.
        /// </summary>
        private void SendDataThreadFunction()
        {
            while (!closing)
            {
                if (sendEvent.WaitOne(100, false))
                {
                    int loopCount = 0;
                    byte[][] loopSendBuffer = { };
                    lock (sendDataThread)
                    {
                        if (asyncSendBuffer != null)
                        {
                            // An asyncLoopCount of zero becomes -1, which the outer loop treats as
                            // repeat forever. It stops only when Clear, ClearOut or a new async
                            // Send sets asyncSendActive to false, when Close sets closing, or when
                            // a write fails.
                            if (asyncLoopCount == 0)
                                loopCount = -1;
                            else
                                loopCount = asyncLoopCount;
                            // Block count is rounded up: 10 bytes with an update size of 4 give 3
                            // blocks of 4, 4 and 2 bytes.
                            int numBlocks = (int)Math.Ceiling(asyncSendBuffer.Count / (double)asyncSendBufferUpdateSize);
                            loopSendBuffer = new byte[numBlocks][];
                            int countBlocks = 0;
                            int index = 0;
                            while (asyncSendBuffer.Count - index > 0)
                            {
                                int blockSize = Math.Min(asyncSendBufferUpdateSize, asyncSendBuffer.Count - index);
                                var blockBuffer = asyncSendBuffer.GetRange(index, blockSize);
                                index += blockSize;
                                loopSendBuffer[countBlocks++] = blockBuffer.ToArray();
                            }
                        }
                        // The shared slot is emptied so that a later wake-up without a new Send
                        // finds no buffer, leaving loopCount at 0 and sending nothing.
                        asyncSendBuffer = null;
                        asyncLoopCount = 0;
                        asyncSendActive = true;
                    }
                    // A positive loopCount counts down once per full pass over all blocks; each
                    // block write also rechecks asyncSendActive and closing, so a stop request
                    // takes effect after at most one more block.
                    while (loopCount != 0 && asyncSendActive && !closing)
                    {
                        for (int blockCount = 0; blockCount < loopSendBuffer.GetLength(0) && asyncSendActive && !closing; blockCount++)
                        {
                            uint bytesWritten = 0;
                            int bytesToWrite = loopSendBuffer[blockCount].Length;
                            Ftdi.FT_STATUS ftStatus = ftdi.Write(loopSendBuffer[blockCount], bytesToWrite, ref bytesWritten);
                            if (ftStatus != Ftdi.FT_STATUS.FT_OK)
                            {
                                return;
                            }
                            if ((bytesWritten != bytesToWrite))
                            {
                                return;
                            }
                        }
                        if (loopCount != -1)
                            loopCount--;
                    }
                }
            }
        }

        [Serializable]
        public class DeviceNotFoundException : Exception
        {
            public DeviceNotFoundException(string message)
                : base(message)
            {
            }

            public DeviceNotFoundException(SerializationInfo info, StreamingContext streamingContext)
                : base(info, streamingContext)
            {
            }
        }

        [Serializable]
        public class FtdiTimeoutException : Exception
        {
            public FtdiTimeoutException(string message)
                : base(message)
            {
            }

            public FtdiTimeoutException(SerializationInfo info, StreamingContext streamingContext)
                : base(info, streamingContext)
            {
            }
        }

        [Serializable]
        public class EndOfLineNotReceivedException : Exception
        {
            public EndOfLineNotReceivedException(string message)
                : base(message)
            {
            }

            public EndOfLineNotReceivedException(SerializationInfo info, StreamingContext streamingContext)
                : base(info, streamingContext)
            {
            }
        }

        [Serializable]
        public class NotSupportedDeviceException : Exception
        {
            public NotSupportedDeviceException(string message)
                : base(message)
            {
            }

            public NotSupportedDeviceException(SerializationInfo info, StreamingContext streamingContext)
                : base(info, streamingContext)
            {
            }
        }
    }
}
