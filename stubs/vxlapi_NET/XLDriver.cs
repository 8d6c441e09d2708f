// Plain stand-in for the LIN interface hardware driver library: simulates the LIN bus in the
// process. It reports one LIN channel; all ports opened on it are on the same simulated bus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace vxlapi_NET
{
    public class XLDriver
    {
        const string WaitStub = "libkernel32stub.so";

        [DllImport(WaitStub)]
        static extern int kstub_create_event();

        [DllImport(WaitStub)]
        static extern void kstub_set_event(int handle);

        [DllImport(WaitStub)]
        static extern int WaitForSingleObject(int handle, int timeout);

        class Slave
        {
            public byte[] Data;
            public bool Enhanced;
            public bool On;
        }

        class Port
        {
            public int Handle;
            public ulong Mask;
            public uint QueueSize;
            public bool Active;
            public int Notification = -1;
            public int QueueLevel;
            public readonly Queue<XLClass.xl_event> Queue = new Queue<XLClass.xl_event>();
            public readonly Slave[] Slaves = new Slave[64];
            public readonly byte[] Dlc = Enumerable.Repeat((byte)8, 64).ToArray();
        }

        static readonly XLClass.xl_channel_config[] channels =
        {
            new XLClass.xl_channel_config
            {
                name = "LIN Simulator Channel 1", hwType = 1, hwIndex = 0, hwChannel = 0, channelIndex = 0,
                serialNumber = 10001, interfaceVersion = XLDefine.XL_InterfaceVersion.XL_INTERFACE_VERSION
            }
        };

        /// <summary>
        /// Every open port of the process in opening order; the bus state is shared by all drivers.
        /// </summary>
        static readonly List<Port> ports = new List<Port>();
        /// <summary>
        /// Notification handles of closed ports, reused so that no waiter is left on a closed descriptor.
        /// </summary>
        static readonly Stack<int> freeNotifications = new Stack<int>();
        static int nextHandle = 1;
        static readonly object sync = new object();

        public XLDefine.XL_Status XL_OpenDriver()
        {
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        public XLDefine.XL_Status XL_CloseDriver()
        {
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        public XLDefine.XL_Status XL_GetDriverConfig(ref XLClass.xl_driver_config driverConfig)
        {
            driverConfig.channel = (XLClass.xl_channel_config[])channels.Clone();
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        public ulong XL_GetChannelMask(int hwType, int hwIndex, int hwChannel)
        {
            foreach (var c in channels)
            {
                if (c.hwType == hwType && c.hwIndex == hwIndex && c.hwChannel == hwChannel)
                    return 1UL << c.channelIndex;
            }
            return 0;
        }

        /// <summary>
        /// Opens a port on the first channel in accessMask; every port gets full permission.
        /// </summary>
        public XLDefine.XL_Status XL_OpenPort(ref int portHandle, string userName, ulong accessMask, ref ulong permissionMask,
            uint rxQueueSize, XLDefine.XL_InterfaceVersion interfaceVersion, XLDefine.XL_BusTypes busType)
        {
            foreach (var c in channels)
            {
                ulong mask = 1UL << c.channelIndex;
                if ((accessMask & mask) != 0)
                {
                    lock (sync)
                    {
                        var port = new Port { Handle = nextHandle++, Mask = mask, QueueSize = rxQueueSize };
                        ports.Add(port);
                        portHandle = port.Handle;
                        permissionMask = mask;
                    }
                    return XLDefine.XL_Status.XL_SUCCESS;
                }
            }
            return XLDefine.XL_Status.XL_ERR_WRONG_PARAMETER;
        }

        public XLDefine.XL_Status XL_ClosePort(int portHandle)
        {
            lock (sync)
            {
                Port port = ports.Find(p => p.Handle == portHandle);
                if (port == null)
                    return XLDefine.XL_Status.XL_ERR_INVALID_PORT;
                ports.Remove(port);
                if (port.Notification != -1)
                {
                    WaitForSingleObject(port.Notification, 0);
                    freeNotifications.Push(port.Notification);
                }
            }
            return XLDefine.XL_Status.XL_SUCCESS;
        }

        public XLDefine.XL_Status XL_LinSetChannelParams(int portHandle, ulong accessMask, XLClass.xl_linStatPar statPar)
        {
            return Run(portHandle, p => XLDefine.XL_Status.XL_SUCCESS);
        }

        public XLDefine.XL_Status XL_ActivateChannel(int portHandle, ulong accessMask, XLDefine.XL_BusTypes busType, XLDefine.XL_AC_Flags flags)
        {
            return Run(portHandle, p =>
            {
                p.Active = true;
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        /// <summary>
        /// The table of the requesting port gives the number of data bytes of each frame it requests.
        /// </summary>
        public XLDefine.XL_Status XL_LinSetDLC(int portHandle, ulong accessMask, byte[] dlc)
        {
            return Run(portHandle, p =>
            {
                Array.Copy(dlc, p.Dlc, Math.Min(dlc.Length, 64));
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        /// <summary>
        /// Sets and switches on this port's response for id: the first dlc bytes of data, the rest zero.
        /// </summary>
        public XLDefine.XL_Status XL_LinSetSlave(int portHandle, ulong accessMask, byte id, byte[] data, byte dlc, XLDefine.XL_LIN_CalcChecksum checksum)
        {
            return Run(portHandle, p =>
            {
                if (id > 63)
                    return XLDefine.XL_Status.XL_ERR_WRONG_PARAMETER;
                var slave = new Slave { Data = new byte[8], Enhanced = checksum == XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM_ENHANCED, On = true };
                Array.Copy(data, slave.Data, Math.Min(Math.Min(data.Length, dlc), 8));
                p.Slaves[id] = slave;
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        public XLDefine.XL_Status XL_LinSwitchSlave(int portHandle, ulong accessMask, byte id, XLDefine.XL_LIN_SlaveMode mode)
        {
            return Run(portHandle, p =>
            {
                if (id > 63 || p.Slaves[id] == null)
                    return XLDefine.XL_Status.XL_ERR_WRONG_PARAMETER;
                p.Slaves[id].On = mode == XLDefine.XL_LIN_SlaveMode.XL_LIN_SLAVE_ON;
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        /// <summary>
        /// Sends the header of id. The first active port on the channel (the sender included) whose
        /// response for id is on answers, and every active port there receives the frame; without
        /// an answer only the sender gets XL_LIN_NOANS.
        /// </summary>
        public XLDefine.XL_Status XL_LinSendRequest(int portHandle, ulong accessMask, byte id, uint flags)
        {
            return Run(portHandle, sender =>
            {
                if (id > 63)
                    return XLDefine.XL_Status.XL_ERR_WRONG_PARAMETER;
                Slave slave = null;
                foreach (var p in ports)
                {
                    if (p.Mask == sender.Mask && p.Active && p.Slaves[id] != null && p.Slaves[id].On)
                    {
                        slave = p.Slaves[id];
                        break;
                    }
                }
                if (slave == null)
                {
                    var noAns = new XLClass.xl_event { tag = XLDefine.XL_EventTags.XL_LIN_NOANS };
                    noAns.tagData.linMsgApi.linNoAns.id = id;
                    Put(sender, noAns);
                    return XLDefine.XL_Status.XL_SUCCESS;
                }
                byte dlc = Math.Min(sender.Dlc[id], (byte)8);
                byte crc = Checksum(id, slave.Data, dlc, slave.Enhanced);
                foreach (var p in OnChannel(sender))
                {
                    var e = new XLClass.xl_event { tag = XLDefine.XL_EventTags.XL_LIN_MSG };
                    e.tagData.linMsgApi.linMsg = new XLClass.xl_lin_msg { id = id, dlc = dlc, data = (byte[])slave.Data.Clone(), crc = crc };
                    e.tagData.linMsgApi.linCRCinfo.flags = slave.Enhanced ? XLDefine.XL_LINChecksum.XL_LIN_CHECKSUM_ENHANCED : XLDefine.XL_LINChecksum.XL_LIN_CHECKSUM_CLASSIC;
                    Put(p, e);
                }
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        /// <summary>
        /// Puts the bus to sleep: every active port on the channel gets XL_LIN_SLEEP.
        /// </summary>
        public XLDefine.XL_Status XL_LinSetSleepMode(int portHandle, ulong accessMask, XLDefine.XL_LIN_SleepMode mode, byte wakeUpId)
        {
            return Run(portHandle, sender =>
            {
                foreach (var p in OnChannel(sender))
                    Put(p, new XLClass.xl_event { tag = XLDefine.XL_EventTags.XL_LIN_SLEEP });
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        /// <summary>
        /// Sends a wake-up pulse: every active port on the channel gets XL_LIN_WAKEUP.
        /// </summary>
        public XLDefine.XL_Status XL_LinWakeUp(int portHandle, ulong accessMask)
        {
            return Run(portHandle, sender =>
            {
                foreach (var p in OnChannel(sender))
                    Put(p, new XLClass.xl_event { tag = XLDefine.XL_EventTags.XL_LIN_WAKEUP });
                return XLDefine.XL_Status.XL_SUCCESS;
            });
        }

        /// <summary>
        /// Hands out a handle for kernel32 WaitForSingleObject that is signalled whenever an event
        /// enters the port's queue and the queue then holds at least queueLevel events.
        /// </summary>
        public XLDefine.XL_Status XL_SetNotification(int portHandle, ref int handle, int queueLevel)
        {
            int result = -1;
            var status = Run(portHandle, p =>
            {
                if (p.Notification == -1)
                    p.Notification = freeNotifications.Count > 0 ? freeNotifications.Pop() : kstub_create_event();
                p.QueueLevel = queueLevel;
                result = p.Notification;
                return XLDefine.XL_Status.XL_SUCCESS;
            });
            if (status == XLDefine.XL_Status.XL_SUCCESS)
                handle = result;
            return status;
        }

        public XLDefine.XL_Status XL_Receive(int portHandle, ref XLClass.xl_event xlEvent)
        {
            XLClass.xl_event received = default;
            var status = Run(portHandle, p =>
            {
                if (p.Queue.Count == 0)
                {
                    // A drained queue leaves the notification handle unsignalled.
                    if (p.Notification != -1)
                        WaitForSingleObject(p.Notification, 0);
                    return XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY;
                }
                received = p.Queue.Dequeue();
                return XLDefine.XL_Status.XL_SUCCESS;
            });
            if (status == XLDefine.XL_Status.XL_SUCCESS)
                xlEvent = received;
            return status;
        }

        static XLDefine.XL_Status Run(int portHandle, Func<Port, XLDefine.XL_Status> action)
        {
            lock (sync)
            {
                Port port = ports.Find(p => p.Handle == portHandle);
                return port == null ? XLDefine.XL_Status.XL_ERR_INVALID_PORT : action(port);
            }
        }

        static List<Port> OnChannel(Port sender)
        {
            return ports.FindAll(p => p.Mask == sender.Mask && p.Active);
        }

        /// <summary>
        /// Drops the event when the port's queue is full.
        /// </summary>
        static void Put(Port port, XLClass.xl_event e)
        {
            if (port.Queue.Count >= port.QueueSize)
                return;
            port.Queue.Enqueue(e);
            if (port.Notification != -1 && port.Queue.Count >= port.QueueLevel)
                kstub_set_event(port.Notification);
        }

        /// <summary>
        /// LIN checksum: the inverted 8-bit sum with carry of the data bytes, for the enhanced
        /// model with the protected id (id plus parity bits P0, P1) added first.
        /// </summary>
        static byte Checksum(byte id, byte[] data, int dlc, bool enhanced)
        {
            int sum = 0;
            if (enhanced)
            {
                int p0 = (id ^ id >> 1 ^ id >> 2 ^ id >> 4) & 1;
                int p1 = ~(id >> 1 ^ id >> 3 ^ id >> 4 ^ id >> 5) & 1;
                sum = id | p0 << 6 | p1 << 7;
            }
            for (int i = 0; i < dlc; i++)
            {
                sum += data[i];
                if (sum > 0xFF)
                    sum -= 0xFF;
            }
            return (byte)~sum;
        }
    }
}
