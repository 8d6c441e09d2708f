// Plain stand-in for the outside FTDI D2XX device wrapper. No real device is reached: with no
// device attached GetNumberOfDevices reports 0 and every open fails with FT_DEVICE_NOT_FOUND.
// A test may add a simulated device (AttachSimulatedDevice) that echoes what is written to it
// back into its receive buffer.
using System;
using System.Collections.Generic;
using System.Threading;

namespace LORREVEX.Framework.Hardware
{
    public class Ftdi
    {
        private static readonly List<SimulatedDevice> devices = new List<SimulatedDevice>();
        private SimulatedDevice device;

        /// <summary>
        /// The status numbers here follow declaration order, so they differ from D2XX, where
        /// FT_INVALID_HANDLE is 1 and FT_DEVICE_NOT_FOUND is 2; compare statuses by name, not by
        /// number.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        [Flags]
        public enum FT_PURGE
        {
            FT_PURGE_RX = 1,
            FT_PURGE_TX = 2
        }

        /// <summary>
        /// Flow control values for SetFlowControl (0 = none)
        /// </summary>
        public static class FT_FLOW_CONTROL
        {
            public const ushort FT_FLOW_RTS_CTS = 1;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Type;
            public uint ID;
            public string SerialNumber;
            public string Description;
        }

        private class SimulatedDevice
        {
            public string SerialNumber;
            public string Description;
            public readonly List<byte> ReceiveBuffer = new List<byte>();
            public EventWaitHandle Notification;
        }

        public bool IsOpen
        {
            get { return device != null; }
        }

        /// <summary>
        /// Adds a simulated device; only tests call this
        /// </summary>
        public static void AttachSimulatedDevice(string serialNumber, string description)
        {
            lock (devices)
                devices.Add(new SimulatedDevice { SerialNumber = serialNumber, Description = description });
        }

        public FT_STATUS GetNumberOfDevices(ref uint numberOfDevices)
        {
            lock (devices)
                numberOfDevices = (uint)devices.Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills deviceList with the attached devices, as many as fit
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] deviceList)
        {
            lock (devices)
                for (int i = 0; i < devices.Count && i < deviceList.Length; i++)
                    deviceList[i] = new FT_DEVICE_INFO_NODE { Type = "Simulated", SerialNumber = devices[i].SerialNumber, Description = devices[i].Description };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndexEx(uint index)
        {
            lock (devices)
                return Open(index < devices.Count ? devices[(int)index] : null);
        }

        public FT_STATUS OpenBySerialNumberEx(string serialNumber)
        {
            lock (devices)
                return Open(devices.Find(d => d.SerialNumber == serialNumber));
        }

        public FT_STATUS OpenByDescriptionEx(string description)
        {
            lock (devices)
                return Open(devices.Find(d => d.Description == description));
        }

        public FT_STATUS Close()
        {
            FT_STATUS status = IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
            device = null;
            return status;
        }

        public FT_STATUS GetDescription(out string description)
        {
            description = IsOpen ? device.Description : string.Empty;
            return Status();
        }

        public FT_STATUS GetSerialNumber(out string serialNumber)
        {
            serialNumber = IsOpen ? device.SerialNumber : string.Empty;
            return Status();
        }

        public FT_STATUS Purge(FT_PURGE purge)
        {
            // Only the receive buffer is cleared; FT_PURGE_TX has nothing to clear, because Write
            // puts its bytes straight into the receive buffer.
            if (IsOpen && (purge & FT_PURGE.FT_PURGE_RX) != 0)
                lock (device)
                    device.ReceiveBuffer.Clear();
            return Status();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint bytesAvailable)
        {
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (device)
                bytesAvailable = (uint)device.ReceiveBuffer.Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Writes the first bytesToWrite bytes of dataBuffer; the simulated device echoes them
        /// into its receive buffer and signals the event notification handle
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, int bytesToWrite, ref uint bytesWritten)
        {
            bytesWritten = 0;
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (device)
            {
                for (int i = 0; i < bytesToWrite; i++)
                    device.ReceiveBuffer.Add(dataBuffer[i]);
                if (device.Notification != null)
                    device.Notification.Set();
            }
            bytesWritten = (uint)bytesToWrite;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Reads up to numBytesToRead received bytes, as many as are there
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            // Returns at once with the bytes already buffered, possibly none, unlike D2XX, whose
            // read waits for the requested count until the read timeout set by SetTimeouts runs
            // out.
            lock (device)
            {
                int count = (int)Math.Min(numBytesToRead, (uint)device.ReceiveBuffer.Count);
                device.ReceiveBuffer.CopyTo(0, dataBuffer, 0, count);
                device.ReceiveBuffer.RemoveRange(0, count);
                numBytesRead = (uint)count;
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Signals handle when bytes are received (eventMask is not needed)
        /// </summary>
        public FT_STATUS SetEventNotification(uint eventMask, EventWaitHandle handle)
        {
            if (IsOpen)
                device.Notification = handle;
            return Status();
        }

        // The settings below have no effect on the simulated device.
        public FT_STATUS SetBaudRate(uint baudRate) { return Status(); }
        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity) { return Status(); }
        public FT_STATUS SetFlowControl(ushort flowControl, byte xon, byte xoff) { return Status(); }
        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout) { return Status(); }
        public FT_STATUS SetCharacters(byte eventChar, bool eventCharEnable, byte errorChar, bool errorCharEnable) { return Status(); }
        public FT_STATUS SetLatency(byte latency) { return Status(); }
        public FT_STATUS SetBitMode(byte mask, byte bitMode) { return Status(); }
        public FT_STATUS SetRTS(bool enable) { return Status(); }
        public FT_STATUS SetDTR(bool enable) { return Status(); }
        public FT_STATUS ResetPort() { return Status(); }
        public FT_STATUS InTransferSize(uint inTransferSize) { return Status(); }

        private FT_STATUS Open(SimulatedDevice found)
        {
            if (found == null)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            // Any number of instances may open the same simulated device and share its receive
            // buffer, whereas D2XX refuses a second open of a device that is already in use.
            device = found;
            return FT_STATUS.FT_OK;
        }

        private FT_STATUS Status()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
