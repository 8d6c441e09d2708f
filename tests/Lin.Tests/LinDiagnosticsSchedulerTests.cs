/*
 * Drives the LIN program on the two-line simulated bench through its remote Interface and checks
 * node simulation, diagnostic requests and responses, the scheduler and row highlighting, plus
 * direct checks of the diagnostic layer's segmenting and reassembly. Most tests start a LinBench,
 * open windows with Show, set values or fire events by name, and then read a trace whose lines are
 * tab separated, with the direction in column 1 and the message in column 2. Writes, Quiet,
 * Request and WaitFor poll that trace, since the bus runs on other threads. SlaveEcu opens its own
 * driver port and plays a slave answering 0x3D headers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Controlling;
using LORREVEX.Forms;
using LORREVEX.Framework.Tools;
using vxlapi_NET;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// Nodes, diagnostics, scheduler and highlighting on the bench: "LIN 1" master, "LIN 2" slave.
    /// </summary>
    public class LinDiagnosticsSchedulerTests
    {
        [Fact]
        public void Nodes_SimulatedNodeIsAnsweredByTheSlaveLineAndItsAttributesAreRemote()
        {
            using (var bench = new LinBench())
            {
                var i = bench.Interface;
                Show(bench, "LIN 1", "LIN 2");
                // The slave line loaded the same LDF, so it lists all three nodes including the
                // master.
                Assert.Equal(new[] {"Gateway", "Seat", "Mirror"}, i.GetStringStream("LIN 2_Nodes.GetNodeNames"));
                // No line simulates Seat yet, so the master's header gets no answer.
                Assert.Equal("NOANS", Request(bench, "SeatStatus"));

                // Simulated before the slave line sent anything, and kept when its port reopens.
                i.SetValue("LIN 2_Nodes.Simulate.Seat", "1");
                Assert.Equal(1, i.GetValue("LIN 2_Nodes.Simulate.Seat"));
                Assert.Equal("OK", Request(bench, "SeatStatus"));
                // Turning LIN 2 into a slave reopens its port; the following OK shows the Seat
                // simulation set before survived that.
                i.SetValue("LIN 2.IsMaster", "0");
                Assert.Equal("OK", Request(bench, "SeatStatus"));
                i.SetValue("LIN 2_Frames.SetFrame.SeatStatus", "42 00");
                Assert.Equal("OK", Request(bench, "SeatStatus"));
                // Data set on the slave line is what the master reads back, as hex without spaces.
                Assert.Equal("4200", i.GetString("LIN 1_Frames.GetFrame.SeatStatus"));
                i.SetValue("LIN 2_Nodes.Simulate.Seat", "0");
                Assert.Equal("NOANS", Request(bench, "SeatStatus"));

                string[] attributes = {"NAD", "StMin", "P2Min", "P2Max"};
                // Seat's values as read from the LDF: NAD 1, StMin 0, P2Min 50 and P2Max 1000.
                Assert.Equal(new[] {1d, 0, 50, 1000}, attributes.Select(a => i.GetValue("LIN 1_Nodes." + a + ".Seat")));
                foreach (string a in attributes)
                    i.SetValue("LIN 1_Nodes." + a + ".Seat", "7");
                Assert.All(attributes, a => Assert.Equal(7, i.GetValue("LIN 1_Nodes." + a + ".Seat")));
            }
        }

        [Fact]
        public void Diagnostics_RequestIsSegmentedOn3CAndTheSimulatedSlavesResponseIsShown()
        {
            using (var bench = new LinBench())
            {
                var i = bench.Interface;
                Show(bench, "LIN 1", "LIN 2");
                // The slave line answers 0x3D with a single frame: NAD 1, three bytes, SID 0x62.
                i.SetValue("LIN 2.SendType", "Simulate");
                i.SetValue("LIN 2.ID", "61");
                i.SetValue("LIN 2.Data", "01 03 62 F1 90");
                i.SetEvent("LIN 2.Send");

                int from = Trace(bench, "LIN 1").Length;
                // SID 34 is 0x22; the written frame shows NAD 1, PCI 3 (SID plus two data bytes),
                // padding FF, then a 0x3D request whose answer is shown without NAD and PCI.
                Assert.Equal("62 F1 90", Diag(bench, "SendReceive", "34", "F1 90"));
                Assert.Equal(new[] {"Send Classic (3C) 01 03 22 F1 90 FF FF FF", "Request Classic (3D)"}, Writes(bench, from));

                from = Trace(bench, "LIN 1").Length;
                // SID 46 is 0x2E with 11 data bytes, 12 in all: first frame 10 0C holds the SID
                // and four bytes, consecutive frames 21 and 22 hold six and one, padded with FF.
                // Send mode writes no 0x3D request and shows no response.
                Assert.Equal("", Diag(bench, "Send", "46", "01 02 03 04 05 06 07 08 09 0A 0B"));
                Assert.Equal(new[]
                {
                    "Send Classic (3C) 01 10 0C 2E 01 02 03 04", "Send Classic (3C) 01 21 05 06 07 08 09 0A",
                    "Send Classic (3C) 01 22 0B FF FF FF FF FF"
                }, Writes(bench, from));

                from = Trace(bench, "LIN 1").Length;
                // SID 62 is 0x3E with no data: a single frame with PCI 01 holding only the SID.
                Diag(bench, "Send", "62", "");
                Assert.Equal(new[] {"Send Classic (3C) 01 01 3E FF FF FF FF FF"}, Writes(bench, from));

                from = Trace(bench, "LIN 1").Length;
                // Receive mode only polls 0x3D and still shows the slave line's loaded response.
                Assert.Equal("62 F1 90", Diag(bench, "Receive", "34", ""));
                Assert.Equal(new[] {"Request Classic (3D)"}, Writes(bench, from));

                // The window keeps the last request's settings, with the NAD shown by node name
                // and the SID in decimal.
                Assert.Equal("Seat", i.GetString("LIN 1_Diagnostics.NAD"));
                Assert.Equal("Receive", i.GetString("LIN 1_Diagnostics.Mode"));
                Assert.Equal(34, i.GetValue("LIN 1_Diagnostics.SID"));
                i.SetValue("LIN 1_Diagnostics.Data", "F1 90");
                Assert.Equal("F1 90", i.GetString("LIN 1_Diagnostics.Data"));
                string[] timings = {"StMin", "P2Min", "P2Max"};
                foreach (string t in timings)
                    i.SetValue("LIN 1_Diagnostics." + t, "30");
                Assert.All(timings, t => Assert.Equal(30, i.GetValue("LIN 1_Diagnostics." + t)));
            }
        }

        [Fact]
        public void Diagnostics_NoAnswerOn3DEndsThePollAndAMultiFrameResponseIsPolledToItsEnd()
        {
            using (var bench = new LinBench())
            {
                Show(bench, "LIN 1");
                // P2Max of 5000 ms; finishing well under 2500 ms shows the poll ends on NOANS
                // instead of waiting out P2Max.
                bench.Interface.SetValue("LIN 1_Nodes.P2Max.Seat", "5000");
                var watch = Stopwatch.StartNew();
                Assert.Equal("", Diag(bench, "SendReceive", "34", "F1 90"));
                Assert.True(watch.ElapsedMilliseconds < 2500, "the poll waited for P2max despite NOANS");
                Assert.Contains(Trace(bench, "LIN 1"), l => l.Contains("\tRead\tNOANS"));

                bench.Interface.SetValue("LIN 1_Nodes.StMin.Seat", "50");
                // StMin of 50 ms spaces the polls; the three frames form a 12-byte response, first
                // frame 10 0C with SID 0x62, then consecutive frames 21 and 22.
                using (new SlaveEcu("01 10 0C 62 01 02 03 04", "01 21 05 06 07 08 09 0A", "01 22 0B FF FF FF FF FF"))
                {
                    Assert.Equal("62 01 02 03 04 05 06 07 08 09 0A 0B", Diag(bench, "SendReceive", "34", "F1 90"));
                }
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(6)]
        [InlineData(12)]
        [InlineData(18)]
        [InlineData(24)]
        [InlineData(256)]
        public void Diagnostics_SegmentsOfEveryLengthCarryTheLengthAndJoinBackWhole(int length)
        {
            // Data is length minus one bytes, since the SID adds one; for 256 that is bytes 1 to
            // 255.
            byte[] data = Enumerable.Range(1, length - 1).Select(b => (byte)b).ToArray();
            List<byte[]> frames = new LINDiagnosticLayer().GetDiagDataForTransmission(1, 0x62, data);

            // A single frame holds up to 6 bytes with the SID, a first frame 5, each consecutive frame 6.
            Assert.Equal(length <= 6 ? 1 : 1 + (int)Math.Ceiling((length - 5) / 6.0), frames.Count);
            // A single frame holds the length in byte 1; a first frame spreads it over the low
            // nibble of byte 1 and byte 2, so 256 is 0x10 | 1, then 0x00.
            Assert.Equal(length, length <= 6 ? frames[0][1] : (frames[0][1] & 0x0F) << 8 | frames[0][2]);
            // The controller only accepts responses for the NAD it last sent to, so it is set to
            // the NAD used to build the frames.
            var controller = new ReceivedMessagesController {LastSentDiagnosticsNAD = 1};
            controller.HandleReceivedMessages(frames.Select(Response).ToList());
            Assert.Equal(new byte[] {0x62}.Concat(data), controller.LastReceivedFinishedDiagnosticsMessages.Single().Data);
        }

        [Fact]
        public void Diagnostics_FlowControlFrameGivesItsStatusBlockSizeAndSeparationTime()
        {
            var controller = new ReceivedMessagesController {LastSentDiagnosticsNAD = 1};
            // PCI 0x32 is a flow control frame with state 2 in the low nibble, then block size 4
            // and separation time 0x14, which is 20.
            controller.HandleReceivedMessages(new List<XLClass.xl_lin_msg> {Response(new byte[] {1, 0x32, 0x04, 0x14, 0xFF, 0xFF, 0xFF, 0xFF})});
            var flowControl = controller.LastReceivedAllDiagnosticsMessages.Single();
            Assert.Equal(new[] {2, 4, 20}, new[] {flowControl.FlowState, flowControl.BlockSize, flowControl.SeparationTimeMin});
            // Flow control is recorded among all messages but never completes a diagnostic
            // message.
            Assert.Empty(controller.LastReceivedFinishedDiagnosticsMessages);
        }

        [Fact]
        public void Scheduler_RunsAnLdfScheduleOnceCyclicPausedStoppedAndAbortedAndTheTesterPresent()
        {
            using (var bench = new LinBench())
            {
                var i = bench.Interface;
                Show(bench, "LIN 1");
                // The first table of the LDF is selected before the window was ever shown.
                i.SetEvent("LIN 1_Scheduler.StartOnce");
                // The Normal table runs one pass, writing one message for each of its four
                // entries.
                Assert.Equal(4, Quiet(bench).Length);

                Show(bench, "LIN 1_Scheduler");
                i.SetValue("LIN 1_Scheduler.Select", "Diagnostic");
                Assert.Equal("Diagnostic", i.GetString("LIN 1_Scheduler.Select"));
                string[] pass = {"Send Classic (3C) 00 00 00 00 00 00 00 00", "Request Classic (3D) 00 00 00 00 00 00 00 00"};

                i.SetEvent("LIN 1_Scheduler.StartOnce");
                Assert.Equal("StartOnce", i.GetString("LIN 1_Scheduler.Status"));
                // Skip(4) drops the Normal pass, leaving the Diagnostic table's two entries, a
                // 0x3C write and a 0x3D request.
                Assert.Equal(pass, Quiet(bench).Skip(4));

                i.SetEvent("LIN 1_Scheduler.Start");
                WaitFor(() => Writes(bench, 0).Length > 10);
                i.SetEvent("LIN 1_Scheduler.Pause");
                Assert.Equal("Pause", i.GetString("LIN 1_Scheduler.Status"));
                // Count once writing has settled after Pause, so the wait below needs four writes
                // beyond that.
                int paused = Quiet(bench).Length;
                i.SetEvent("LIN 1_Scheduler.Start");
                WaitFor(() => Writes(bench, 0).Length > paused + 4);
                i.SetEvent("LIN 1_Scheduler.StopCycle");
                Assert.Equal("StopCycle", i.GetString("LIN 1_Scheduler.Status"));
                // StopCycle ends at the end of a cycle, so the last write is the cycle's final
                // entry, the 0x3D request.
                Assert.Equal(pass[1], Quiet(bench).Last());

                // The first byte names the frame ID 0x3C and the rest is its data, as the expected
                // writes below show.
                i.SetValue("LIN 1_Scheduler.TesterPresent", "3C 7F 06 B2 00 FF FF FF FF");
                i.SetValue("LIN 1_Scheduler.TesterPresentCycleTime", "30");
                Assert.Equal("3C 7F 06 B2 00 FF FF FF FF", i.GetString("LIN 1_Scheduler.TesterPresent"));
                Assert.Equal(30, i.GetValue("LIN 1_Scheduler.TesterPresentCycleTime"));
                i.SetValue("LIN 1_Scheduler.Select", "TesterPresent");
                int from = Writes(bench, 0).Length;
                i.SetEvent("LIN 1_Scheduler.Start");
                // More than one matching write proves the tester present frame is repeated, not
                // just sent once.
                WaitFor(() => Writes(bench, 0).Skip(from).Count(w => w == "Send Classic (3C) 7F 06 B2 00 FF FF FF FF") > 1);
                i.SetEvent("LIN 1_Scheduler.Abort");
                Assert.Equal("Abort", i.GetString("LIN 1_Scheduler.Status"));
                // Waits for the bus to go quiet after Abort so no write is still running when the
                // bench closes.
                Quiet(bench);
            }
        }

        [Fact]
        public void RemoteNames_UnknownScheduleOrNodeReportAnErrorAndChangeNothing()
        {
            using (var bench = new LinBench())
            {
                var i = bench.Interface;
                i.SetValue("LIN 1_Scheduler.Select", "Nope");
                // An unknown schedule name sets an error and leaves the selection on Normal.
                Assert.EndsWith("Schedule not found", i.GetString("Toolmonitor.GetLastError"));
                Assert.Equal("Normal", i.GetString("LIN 1_Scheduler.Select"));
                // Cleared so the next check sees only the error of the node call.
                i.SetEvent("Toolmonitor.ClearLastError");
                i.SetValue("LIN 1_Nodes.Simulate.Nope", "1");
                Assert.EndsWith("Could not find node Nope", i.GetString("Toolmonitor.GetLastError"));
                // A failed node name changes no node's simulation, Seat included.
                Assert.Equal(0, i.GetValue("LIN 1_Nodes.Simulate.Seat"));
            }
        }

        [Fact]
        public void Highlight_SelectingANodeFrameOrSignalMarksTheRelatedRowsInTheOtherWindows()
        {
            using (var bench = new LinBench())
            {
                Show(bench, "LIN 1_Nodes", "LIN 1_Frames", "LIN 1_Signals");
                DataGridView nodes = bench.Run(() => Form<FormNodes>(bench).GetListView());
                DataGridView frames = bench.Run(() => Form<FormFrames>(bench).GetListView());
                DataGridView signals = bench.Run(() => Form<FormSignals>(bench).GetListView());
                // Sets the current cell on the form thread, then collects, for each of the three
                // grids, the first-cell values of every row painted in the mark colour.
                Func<DataGridView, int, string[][]> select = (grid, row) => bench.Run(() =>
                {
                    grid.CurrentCell = grid.Rows[row].Cells[0];
                    return new[] {nodes, frames, signals}.Select(g => g.Rows.Cast<DataGridViewRow>()
                        .Where(r => r.DefaultCellStyle.BackColor == HighlightController.MarkColor).Select(r => (string)r.Cells[0].Value).ToArray()).ToArray();
                });

                // Frame row 2 is MirrorStatus: its sender and both its signals are marked, and the
                // frame itself is too.
                Assert.Equal(new[] {new[] {"Mirror"}, new[] {"MirrorStatus"}, new[] {"MirrorX", "MirrorY"}}, select(frames, 2));
                Assert.Equal(new[] {new[] {"Seat"}, new[] {"SeatStatus"}, new[] {"SeatPos"}}, select(nodes, 1));
                Assert.Equal(new[] {new[] {"Gateway"}, new[] {"SeatControl"}, new[] {"SeatHeat"}}, select(signals, 1));
            }
        }

        /// <summary>
        /// A slave device on the simulated bus that answers each 0x3D header with the next of its
        /// frames, as a slave sends a segmented response.
        /// </summary>
        private class SlaveEcu : IDisposable
        {
            /// <summary>
            /// A driver instance separate from the program's, opening its own port on the simulated
            /// bus.
            /// </summary>
            private readonly XLDriver driver = new XLDriver();
            private readonly byte[][] frames;
            private readonly Thread thread;
            private int port = -1;
            /// <summary>
            /// Index of the frame currently loaded as the 0x3D response.
            /// </summary>
            private int next;
            /// <summary>
            /// Volatile so the answer thread sees the stop set by Dispose.
            /// </summary>
            private volatile bool stop;

            public SlaveEcu(params string[] frames)
            {
                this.frames = frames.Select(f => f.HexStringToByteArray()).ToArray();
                ulong mask = 1;
                // Access mask 1 selects the first channel, with a receive queue of 256 events.
                driver.XL_OpenPort(ref port, "ECU", 1, ref mask, 256, XLDefine.XL_InterfaceVersion.XL_INTERFACE_VERSION, XLDefine.XL_BusTypes.XL_BUS_TYPE_LIN);
                driver.XL_ActivateChannel(port, 1, XLDefine.XL_BusTypes.XL_BUS_TYPE_LIN, XLDefine.XL_AC_Flags.XL_ACTIVATE_NONE);
                // The first frame is loaded before the thread starts, so the first 0x3D header
                // already gets it.
                driver.XL_LinSetSlave(port, 1, 0x3D, this.frames[0], 8, XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM);
                thread = new Thread(Answer) {IsBackground = true};
                thread.Start();
            }

            private void Answer()
            {
                var received = new XLClass.xl_event();
                while (!stop)
                {
                    // A failed receive means an empty queue here, so the loop sleeps 1 ms rather
                    // than spin.
                    if (driver.XL_Receive(port, ref received) != XLDefine.XL_Status.XL_SUCCESS)
                        Thread.Sleep(1);
                    else if (received.tag == XLDefine.XL_EventTags.XL_LIN_MSG && received.tagData.linMsgApi.linMsg.id == 0x3D && ++next < frames.Length)
                        driver.XL_LinSetSlave(port, 1, 0x3D, frames[next], 8, XLDefine.XL_LIN_CalcChecksum.XL_LIN_CALC_CHECKSUM);
                }
            }

            public void Dispose()
            {
                // Stop and join before closing the port, so the thread no longer receives on it
                // once it closes.
                stop = true;
                thread.Join();
                driver.XL_ClosePort(port);
            }
        }

        /// <summary>
        /// Wraps eight bytes as a 0x3D slave response for feeding the controller directly.
        /// </summary>
        private static XLClass.xl_lin_msg Response(byte[] frame)
        {
            return new XLClass.xl_lin_msg {id = 0x3D, dlc = 8, data = frame};
        }

        /// <summary>
        /// Opens the windows as the Windows menu does.
        /// </summary>
        private static void Show(LinBench bench, params string[] titles)
        {
            bench.Run(() =>
            {
                // Clicking each window's menu item opens it as a user would, on the form thread.
                foreach (var form in bench.MainForm.GetLORREVEXForms().Where(f => titles.Contains(f.Text)))
                    form.MainMenuItem.PerformClick();
            });
        }

        private static T Form<T>(LinBench bench)
        {
            return bench.MainForm.GetLORREVEXForms().OfType<T>().First();
        }

        private static string[] Trace(LinBench bench, string card)
        {
            return bench.Interface.GetStringStream(card + ".Trace");
        }

        /// <summary>
        /// The messages "LIN 1" wrote to the bus from trace line <paramref name="from"/> on.
        /// </summary>
        private static string[] Writes(LinBench bench, int from)
        {
            // Keeps only lines with "Write" in column 1 and returns their message text.
            return Trace(bench, "LIN 1").Skip(from).Select(l => l.Split('\t')).Where(l => l[1] == "Write").Select(l => l[2]).ToArray();
        }

        /// <summary>
        /// Waits until "LIN 1" writes nothing more for 300 ms and returns all it wrote.
        /// </summary>
        private static string[] Quiet(LinBench bench)
        {
            string[] writes;
            // Takes a snapshot, waits 300 ms and repeats while the count has grown.
            do
            {
                writes = Writes(bench, 0);
                Thread.Sleep(300);
            } while (Writes(bench, 0).Length != writes.Length);
            return writes;
        }

        /// <summary>
        /// Requests the frame with the master's Frames window and returns its status after the
        /// answer or NOANS is read.
        /// </summary>
        private static string Request(LinBench bench, string frame)
        {
            // Trace lines before this point are skipped, so only the read belonging to this
            // request ends the wait.
            int from = Trace(bench, "LIN 1").Length;
            bench.Interface.SetValue("LIN 1_Frames.SendFrame", frame);
            WaitFor(() => Trace(bench, "LIN 1").Skip(from).Any(l => l.Contains("\tRead\t")));
            return bench.Interface.GetString("LIN 1_Frames.FrameStatus." + frame);
        }

        /// <summary>
        /// Sends a request of the diagnostics window to Seat and returns the response it shows.
        /// </summary>
        private static string Diag(LinBench bench, string mode, string sid, string data)
        {
            bench.Interface.SetValue("LIN 1_Diagnostics.Mode", mode);
            bench.Interface.SetValue("LIN 1_Diagnostics.SID", sid);
            bench.Interface.SetValue("LIN 1_Diagnostics.Data", data);
            bench.Interface.SetEvent("LIN 1_Diagnostics.Send");
            // Read as soon as the Send event returns, with no wait; a last line other than a read
            // yields an empty string.
            string[] last = Trace(bench, "LIN 1_Diagnostics").Last().Split('\t');
            return last[1] == "Read" ? last[2] : "";
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails the test after 5 s; the condition is checked every 20 ms.
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
