/*
 * Exercises framework helpers directly rather than through the running program: image resizing and
 * text drawing, simulated serial adapters, firmware upload to an in-memory card, the serial telnet
 * socket's refusals, code compiled at run time and a retry helper. AnswerMessageBoxes is the
 * shared piece. It runs an action while a background thread polls the open forms and presses OK on
 * every message box, so code that asks the user can run unattended and the texts it showed can be
 * checked afterwards. The firmware test combines it with a LinBench and EepromCard, a fake card
 * that answers the card commands from a byte array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Hardware;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using Xunit;
using TraceLevel = LORREVEX.Framework.Options.TraceLevel;

namespace Lin.Tests
{
    /// <summary>
    /// Library tools that nothing in the LIN program calls.
    /// </summary>
    public class LibraryToolsTests
    {
        /// <summary>
        /// Runs action and answers each message box it shows with OK; returns their texts.
        /// </summary>
        internal static List<string> AnswerMessageBoxes(Action action)
        {
            // Texts are added on the message box's UI thread through a synchronous Invoke and read
            // only after Join, so every Add has finished before the list is returned.
            var texts = new List<string>();
            // Set in the finally block once action returns or throws; the poller sees it at the
            // top of its next pass and stops.
            bool done = false;
            var answer = new Thread(() =>
            {
                while (!done)
                {
                    // The message box form type is matched by its name. The open forms are copied
                    // to an array so the collection can change on the UI thread during the pass.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                        box.Invoke((Action)(() =>
                        {
                            // The same box can be seen on several passes, so a box that is not yet
                            // visible or already answered is skipped and each text is recorded
                            // once.
                            if (!box.Visible || box.DialogResult != DialogResult.None) return;
                            // Mono's message box keeps its text in this field.
                            texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            // Setting DialogResult on a modal form closes it, so the
                            // MessageBox.Show call inside action returns OK.
                            box.DialogResult = DialogResult.OK;
                        }));
                    // Polling interval: a box waits at most about 50 ms before it is answered.
                    Thread.Sleep(50);
                }
            });
            answer.Start();
            try
            {
                // Runs on the calling thread. A message box shown here blocks until the poller
                // answers it.
                action();
            }
            finally
            {
                // Setting done and joining in finally stops the poller even when action throws, so
                // no answering thread outlives the call.
                done = true;
                answer.Join();
            }
            // Texts are in the order the boxes were answered.
            return texts;
        }

        /// <summary>
        /// The source's left half, columns 0 to 3, is red and its right half, columns 4 to 7, is
        /// blue. Scaling 8 to 40 is a factor of 5, so x 8 maps to source x 1.6 (red) and x 32 maps
        /// to 6.4 (blue). Both points lie well away from the colour boundary at x 20, so smoothing
        /// cannot blend them.
        /// </summary>
        [Fact]
        public void ImageHelper_ResizesKeepingTheResolutionAndWritesTextOnACopy()
        {
            var source = new Bitmap(8, 8);
            source.SetResolution(150, 150);
            using (Graphics g = Graphics.FromImage(source))
            {
                g.Clear(Color.Red);
                g.FillRectangle(Brushes.Blue, 4, 0, 4, 8);
            }
            Bitmap resized = ImageHelper.ResizeImage(source, 40, 20);
            Assert.Equal(new Size(40, 20), resized.Size);
            Assert.Equal(150, resized.HorizontalResolution);
            Assert.Equal(Color.Red.ToArgb(), resized.GetPixel(8, 10).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), resized.GetPixel(32, 10).ToArgb());

            var white = new Bitmap(64, 32);
            using (Graphics g = Graphics.FromImage(white)) g.Clear(Color.White);
            // AddText must put a dark glyph near the centre of the copy, with x 24 to 39 and y 8
            // to 23. The corner must stay light, and the white original must have no dark pixel at
            // all.
            var written = (Bitmap)ImageHelper.AddText(white, "8", "DejaVu Sans", Brushes.Black);
            Func<Bitmap, int, int, bool> dark = (b, x, y) => b.GetPixel(x, y).GetBrightness() < 0.5;
            Assert.Contains(Enumerable.Range(24, 16), x => Enumerable.Range(8, 16).Any(y => dark(written, x, y)));
            Assert.False(dark(written, 2, 2));
            Assert.DoesNotContain(Enumerable.Range(0, 64), x => Enumerable.Range(0, 32).Any(y => dark(white, x, y)));
        }

        // The simulated devices stay attached for the rest of the run: a test that expects no
        // FTDI device must not run after this one.
        [Fact]
        public void FtdiHardware_OpensASimulatedDeviceByIndexSerialDescriptionOrListEntryAndExchangesLines()
        {
            // Devices other tests attached stay in the list before these two.
            int attached = FtdiHardware.GetDeviceList().Length;
            // Both devices are added after any already attached, so the zero-based index attached
            // + 1 opens the second one, FT0002.
            Ftdi.AttachSimulatedDevice("FT0001", "Bench Adapter A");
            Ftdi.AttachSimulatedDevice("FT0002", "Bench Adapter B");
            // The filter matches part of the description, and the entry has the form serial, bar,
            // description. The entry is reused later to open the device.
            string entry = Assert.Single(FtdiHardware.GetDeviceListAsStrings("Adapter B"));
            Assert.Equal("FT0002 | Bench Adapter B", entry);

            var byIndex = new FtdiHardware(attached + 1, 2, 1000, 100, 100, 500);
            Assert.Equal("FT0002", byIndex.GetSerialNumber());
            // Lines are split on the terminator, which is not returned. The char read with a 200
            // timeout finds no newline after "rest" and throws. The following read of 4 then still
            // returns "rest", so the failed read left the bytes waiting.
            byIndex.Send("ping\r\nrest", 0);
            Assert.Equal("ping", byIndex.ReceiveLine("\r\n", true, 0));
            Assert.Throws<FtdiHardware.EndOfLineNotReceivedException>(() => byIndex.ReceiveLine('\n', true, 200));
            Assert.Equal("rest", byIndex.ReceiveLine(4, true, 0));
            byIndex.Close();

            // True selects by serial number and false selects by description, as the two calls
            // here show.
            var bySerial = new FtdiHardware("FT0001", true, 2, 1000, 100, 100, 500);
            Assert.Equal("Bench Adapter A", bySerial.GetDescription());
            bySerial.Close();
            var byDescription = new FtdiHardware("Bench Adapter B", false, 2, 1000, 100, 100, 500);
            Assert.Equal("FT0002", byDescription.GetSerialNumber());
            byDescription.Close();

            // The simulated device echoes what is sent, so three bytes written come back as the
            // same three bytes.
            var byEntry = new FtdiHardware(entry, 2, 1000, 100, 100, 500, new RS232Parameter(115200, 8, 0, 0, 0, true, true));
            byEntry.Send(new byte[] {1, 2, 3}, 0);
            Assert.Equal(new byte[] {1, 2, 3}, byEntry.Receive(3, true, 0));
            Assert.True(byEntry.IsOpen());
            Assert.Equal("FT0002", byEntry.GetSerialNumber());
            byEntry.Close();
            // An entry for another device type is refused, and an unattached serial is not found.
            // Each exception is thrown while the object is built or opened.
            Assert.Throws<FtdiHardware.NotSupportedDeviceException>(() => new FtdiHardware("[FT000]", 2, 1000, 100, 100, 500, null, "Other").Open());
            Assert.Throws<FtdiHardware.DeviceNotFoundException>(() => new FtdiHardware("FT0009", true, 2, 1000, 100, 100, 500).Open());
        }

        /// <summary>
        /// An EEPROM of 264-byte pages behind a card: 0x84 writes the page buffer, 0x82 also
        /// programs the buffer into the page, 0xE8 reads 66 bytes of a page.
        /// </summary>
        private class EepromCard : IFirmwareCard
        {
            /// <summary>
            /// Eight pages of 264 bytes, the card's programmed contents that the test compares
            /// against the firmware.
            /// </summary>
            public readonly byte[] Memory = new byte[8 * 264];
            /// <summary>
            /// Page buffer kept across calls. Writes fill it at their offset, and a programming
            /// command copies all 264 bytes, including bytes left over from earlier writes.
            /// </summary>
            private readonly byte[] buffer = new byte[264];
            /// <summary>
            /// Returned for the ID query; the firmware test changes it to make the device check
            /// fail.
            /// </summary>
            public string DeviceId = "201F2800";

            public LineOptions LineOptions => null;
            public LORREVEX.Framework.Logger.Logger Logger { get; set; }
            public Trace Trace { get; set; }

            /// <summary>
            /// Only the first message is looked at. Fixed queries get fixed answers, and every
            /// other command is decoded as hex: the first byte is dropped, then come an opcode and
            /// a 24-bit address, followed by any data.
            /// </summary>
            public string[] Send(TraceLevel traceLevel, string[] sendMessage, string comment, bool ack, int ackLen, bool clearBeforeSend, bool checkConnectBeforeSend, byte[] addData)
            {
                string command = sendMessage[0];
                if (command.StartsWith("2F")) return new[] {"2F"};
                if (command == "209F000000") return new[] {DeviceId};
                if (command == "20D700") return new[] {"20D794"};
                byte[] bytes = command.Substring(2).HexStringToByteArray();
                int address = bytes[1] << 16 | bytes[2] << 8 | bytes[3];
                // The low 9 bits of the address are the offset in the page. For example, address
                // 0x000442 gives page 2 and offset 66.
                int page = address >> 9, offset = address & 0x1ff;
                if (bytes[0] == 0xE8)
                    return new[] {command.Substring(0, 18) + Memory.Skip(page * 264 + offset).Take(66).ToArray().ByteArrayToHexString().Replace(" ", "")};
                // The data after the 4-byte header goes into the buffer at the offset; for 0x84
                // that is all that happens.
                Array.Copy(bytes, 4, buffer, offset, bytes.Length - 4);
                if (bytes[0] == 0x82) Array.Copy(buffer, 0, Memory, page * 264, 264);
                // Write commands are acknowledged by echoing the command.
                return new[] {command};
            }
        }

        /// <summary>
        /// 600 bytes are two full 264-byte pages plus 72 bytes. The first message box asks to start
        /// and the last one reports the result; both are answered with OK.
        /// </summary>
        [Fact]
        public void FirmwareHelper_WritesAndVerifiesEveryPageOfACardAndReportsAWrongDevice()
        {
            using (var bench = new LinBench())
            {
                var card = new EepromCard {Logger = bench.MainForm.Logger, Trace = bench.MainForm.Trace};
                // Two full pages and 72 bytes of a third.
                byte[] firmware = Enumerable.Range(0, 600).Select(i => (byte)(i * 7 + 1)).ToArray();
                var texts = AnswerMessageBoxes(() => bench.Run(() => FirmwareHelper.UpdateFirmwareFromBuffer(card, firmware, "201F28XX", "20XX94")));
                Assert.StartsWith("Start firmware update?", texts[0]);
                Assert.StartsWith("Firmware update finished.", texts.Last());
                Assert.Equal(firmware, card.Memory.Take(600));

                byte[] small = firmware.Skip(100).Take(80).ToArray();   // under 100 bytes
                texts = AnswerMessageBoxes(() => bench.Run(() => FirmwareHelper.UpdateFirmwareFromBuffer(card, small, "201F28XX", "20XX94")));
                Assert.StartsWith("Firmware update finished.", texts.Last());
                // Only the first 80 bytes are compared, because the rest of the memory still holds
                // the earlier firmware.
                Assert.Equal(small, card.Memory.Take(80));

                // This ID no longer fits the expected device ID passed to the update, so the
                // update ends with a failure message instead of writing.
                card.DeviceId = "201F3300";
                texts = AnswerMessageBoxes(() => bench.Run(() => FirmwareHelper.UpdateFirmwareFromBuffer(card, firmware, "201F28XX", "20XX94")));
                Assert.StartsWith("Firmware update failed.", texts.Last());
            }
        }

        [Fact]
        public void SerialTelnetSocket_ReportsABadFieldOrAMissingPortWithTheUsageMessage()
        {
            // Mono cannot open a pseudo-terminal as a serial port, so only the refusals run here.
            var socket = new SerialTelnetSocket();
            // "Q" in the fourth field cannot be parsed. The ArgumentException is wrapped in an
            // Exception whose message starts with the usage text.
            var bad = Assert.Throws<Exception>(() => socket.Connect(null, "ttyLinBench; 9600; 8; Q"));
            Assert.StartsWith("Invalid port parameter, use: PortName; BaudRate;", bad.Message);
            Assert.IsType<ArgumentException>(bad.InnerException);

            // The fields are valid but the port does not exist. The open error arrives as an inner
            // IOException, and the socket stays disconnected.
            var missing = Assert.Throws<Exception>(() => socket.Connect(null, "/dev/ttyLinBenchMissing; 19200; 8; e; 2; hw"));
            Assert.IsAssignableFrom<System.IO.IOException>(missing.InnerException);
            Assert.False(socket.Connected);
        }

        [Fact]
        public void DynamicCode_CompilesOnceCallsWithParametersAndWritesBackRefParameters()
        {
            var code = new DynamicCode();
            // An expression without a statement is evaluated as a return value: 21 times 2 is 42.
            Assert.Equal(42, code.Calculate("a * 2", new[] {new DynamicParameter("a", 21)}));
            var total = new DynamicParameter("total", 5, true);
            // A parameter built with true is written back after the call. Total becomes 5 plus 2,
            // which is 7, and the call returns 7 times 10, which is 70.
            Assert.Equal(70, code.Calculate("total = total + a; return total * 10;", new[] {new DynamicParameter("a", 2), total}));
            Assert.Equal(7, total.Value);
            var method = code.BuildMethod("Half(x)", new[] {new DynamicParameter("x", typeof(double))}, "static double Half(double v) { return v / 2; }");
            // Building again with the same key and code returns the same method object, so the
            // code is compiled once.
            Assert.Same(method, code.BuildMethod("Half(x)", new[] {new DynamicParameter("x", typeof(double))}, "static double Half(double v) { return v / 2; }"));
            Assert.Equal(4.5, code.Calculate(method, new[] {new DynamicParameter("x", 9.0)}));
            // A parameter can carry any object; here Count on a two-name list is 2.
            Assert.Equal(2, code.Calculate("names.Count", new[] {new DynamicParameter("names", new List<string> {"a", "b"})}));

            // Sum on an array needs System.Linq and System.Core, and without them this call would
            // not compile.
            code.SetUsings(new[] {"System", "System.Linq"});
            code.SetReferences(new[] {"System.Core.dll"});
            Assert.Equal(7, code.Calculate("new[] {3, 4}.Sum()"));
            // A syntax error is reported as an Exception starting with "Error in code:".
            Assert.StartsWith("Error in code:", Assert.Throws<Exception>(() => code.Calculate("Sum(")).Message);
        }

        [Fact]
        public void MethodeHelper_TryRepeatRetriesUntilSuccessAndRethrowsTheLastFailure()
        {
            int calls = 0;
            // Calls 1 and 2 throw and call 3 returns 3, so 2 allows two retries after the first
            // try.
            Assert.Equal(3, MethodeHelper.TryRepeat(2, 10, () => ++calls < 3 ? throw new InvalidOperationException() : calls));
            calls = 0;
            // With 1, there are two tries in all, and the exception of the last one ("try 2") is
            // rethrown unchanged.
            var ex = Assert.Throws<InvalidOperationException>(() => MethodeHelper.TryRepeat(1, 0, () => throw new InvalidOperationException("try " + ++calls)));
            Assert.Equal("try 2", ex.Message);
        }
    }
}
