/*
 * Holds one set of serial-port settings as plain read/write properties. They are filled either
 * from defaults or from the values passed to the full constructor, and nothing here checks or
 * interprets the numbers.
 */
using System;

namespace LORREVEX.Framework.Hardware
{
    public class RS232Parameter
    {

        #region Construction

        /// <summary>
        /// Defaults are 921600 baud and 8 data bits. Flow control, stop bits and parity codes are
        /// 0, and RTS and DTR are both off.
        /// </summary>
        public RS232Parameter()
        {
            this.FlowControl = 0;
            this.StopBits = 0;
            this.Parity = 0;
            this.DataBits = 8;
            this.BaudRate = 0x000E1000; // 921600
            this.RtsEnabled = false;
            this.DtrEnabled = false;
        }

        /// <summary>
        /// Copies each argument as given, with no range checks, so any byte or integer is accepted.
        /// </summary>
        public RS232Parameter(UInt32 baudRate, byte dataBits, byte parity, byte stopBits, UInt16 flowControl,
                              bool rtsEnabled, bool dtrEnabled)
        {
            this.BaudRate = baudRate;
            this.DataBits = dataBits;
            this.Parity = parity;
            this.StopBits = stopBits;
            this.FlowControl = flowControl;
            this.RtsEnabled = rtsEnabled;
            this.DtrEnabled = dtrEnabled;
        }

        #endregion

        #region Properties

        public UInt32 BaudRate { get; set; }
        public byte DataBits { get; set; }
        public byte Parity { get; set; }
        public byte StopBits { get; set; }
        public UInt16 FlowControl { get; set; }
        public bool RtsEnabled { get; set; }
        public bool DtrEnabled { get; set; }

        #endregion

    }

}
