using System;
using System.IO.Ports;

namespace LORREVEX.Framework.Tools
{
    public class SerialTelnetSocket : ITelnetSocket
    {
        private  readonly SerialPort serialPort;
        
        public bool Connected
        {
            get
            {
                // Reports only the port's open state. The constructor always creates the port, so
                // it is never null here.
                return serialPort.IsOpen;
            }
        }

        public int BytesAvailable
        {
            get
            {
                if (serialPort != null)
                {
                    return serialPort.BytesToRead;
                }

                return 0;
            }
        }


        /// <summary>
        /// Initializes a new instance of the SerialTelnetSocket class.
        /// </summary>
        public SerialTelnetSocket()
        {
            serialPort = new SerialPort();
        }

        /// <summary>
        /// Opens the serial port described by the port parameter string.
        /// </summary>
        /// <param name="host">Not used.</param>
        /// <param name="portToUse">Port parameters: PortName; BaudRate; DataBits; Parity; StopBits; Handshake.</param>
        public void Connect(string host, string portToUse)
        {
            try
            {
                //format COM1; 9600; 8; N; RTS

                string[] param = portToUse.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Each field is trimmed, so spaces around the separators are allowed, as in "COM1;
                // 9600; 8; N; 1; RTS".
                for (int i = 0; i < param.Length; i++)
                {
                    param[i] = param[i].Trim();
                }

                // Only the port name is required. Fields left out keep the defaults of SerialPort.
                serialPort.PortName = param[0].Replace(" ", "");//Port
                if (param.Length > 1)
                {
                    serialPort.BaudRate = Convert.ToInt32(param[1]);//BaudRate
                }
                if (param.Length > 2)
                {
                    serialPort.DataBits = Convert.ToInt32(param[2]);//Data bytes
                }
                if (param.Length > 3)
                {
                    string val = param[3];
                    // Short letters are mapped to Parity member names. Full names such as "Even"
                    // also pass, since Enum.Parse is case-sensitive and keeps them as written.
                    if (val.ToLower() == "n") val = "None";
                    if (val.ToLower() == "e") val = "Even";
                    if (val.ToLower() == "o") val = "Odd";
                    if (val.ToLower() == "m") val = "Mark";
                    if (val.ToLower() == "s") val = "Space";
                    serialPort.Parity = (Parity)Enum.Parse(typeof(Parity), val);//Parity
                }
                if (param.Length > 4)
                {
                    string val = param[4];
                    // "0" maps to StopBits.None, which SerialPort rejects when it is assigned, so
                    // it ends in the wrapped exception.
                    if (val.ToLower() == "0") val = "None";
                    if (val.ToLower() == "1") val = "One";
                    if (val.ToLower() == "1.5") val = "OnePointFive";
                    if (val.ToLower() == "2") val = "Two";
                    serialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), val);//Stop bits
                }
                if (param.Length > 5)
                {
                    string val = param[5];
                    if (val.ToLower() == "n") val = "None";
                    // Both "h" and "hw" mean RTS hardware handshaking, and "sw" means XOn/XOff.
                    if (val.ToLower() == "rts") val = "RequestToSend";
                    if (val.ToLower() == "h") val = "RequestToSend";
                    if (val.ToLower() == "hw") val = "RequestToSend";
                    if (val.ToLower() == "xonxoff") val = "XOnXOff";
                    if (val.ToLower() == "sw") val = "XOnXOff";
                    serialPort.Handshake = (Handshake)Enum.Parse(typeof(Handshake), val);//Hardware, Software, None
                }
                // DTR is always asserted after the optional fields are set. RTS is asserted too,
                // unless an RTS handshake controls it.
                serialPort.DtrEnable = true;
                if (serialPort.Handshake != Handshake.RequestToSend && serialPort.Handshake != Handshake.RequestToSendXOnXOff)
                {
                    serialPort.RtsEnable = true;
                }
                serialPort.ReadBufferSize = 4096;
                serialPort.WriteBufferSize = 4096;
                serialPort.WriteTimeout = 30000;
                serialPort.ReadTimeout = 30000;
                
                serialPort.Open();
            }
            catch (Exception ex)
            {
                // Any failure, including parse errors and failing to open the port, comes out as
                // this one usage message, with the cause kept as the inner exception.
                throw new Exception("Invalid port parameter, use: PortName; BaudRate; DataBits; Parity; StopBits; Handshake", ex);
            }
        }

        /// <summary>
        /// Closes the telnet connection.
        /// </summary>
        public void Close()
        {
            if (serialPort != null)
            {
                serialPort.Close();
            }
        }

        /// <summary>
        /// Send buffer of bytes to the host.
        /// </summary>
        /// <param name="buffer">The byte buffer to be sent.</param>
        public void Send(byte[] buffer)
        {
            if (serialPort != null)
            {
                serialPort.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Read data into the byte buffer.
        /// </summary>
        /// <param name="buffer">Buffer to hold the data.</param>
        /// <returns></returns>
        public int Receive(byte[] buffer)
        {
            // Blocks for up to the 30-second ReadTimeout and then throws TimeoutException. It
            // returns as soon as at least one byte is read.
            return serialPort.Read(buffer, 0, buffer.Length);
        }
    }
}
