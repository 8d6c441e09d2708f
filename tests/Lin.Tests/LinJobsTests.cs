/*
 * Drives the LIN program end to end on a LinBench. Each test builds a fresh bench, optionally with
 * adjusted options, and then acts either as a user, through menus, dialogs and grid cells run on
 * the form's thread with bench.Run, or as a remote caller, through Interface names such as "LIN
 * 1.Send" or "LIN 1_Frames.GetFrame.SeatStatus". Bus traffic and some window updates arrive later,
 * so checks poll with Until and UntilTrace, which give up after about five seconds and print the
 * program log that Bench collects. Modal dialogs are opened with BeginInvoke so the test thread is
 * free to find them with WaitForForm and press their buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Options;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// The LIN jobs as a user and a remote caller use them, on the bench setup: "LIN 1" master and
    /// "LIN 2" slave on the simulated bus, both with bench.ldf.
    /// </summary>
    public class LinJobsTests
    {
        [Fact]
        public void Ldf_LoadsAtStartFromTheMenuAndRemotelyIntoEveryWindowOfItsLine()
        {
            using (var bench = Bench())
            {
                var i = bench.Interface;
                foreach (string line in new[] {"LIN 1", "LIN 2"})
                {
                    // Each line loaded bench.ldf at start, and its frame, signal and node windows
                    // list the file's names in file order.
                    Assert.Equal(bench.File("bench.ldf"), i.GetString("LoadedLDFFile." + line));
                    Assert.Equal(new[] {"SeatStatus", "SeatControl", "MirrorStatus", "MirrorControl", "MasterReq", "SlaveResp"}, i.GetStringStream(line + "_Frames.GetFrameNames"));
                    Assert.Equal(new[] {"SeatPos", "SeatHeat", "MirrorX", "MirrorY", "MirrorCmd"}, i.GetStringStream(line + "_Signals.GetSignalNames"));
                    Assert.Equal(new[] {"Gateway", "Seat", "Mirror"}, i.GetStringStream(line + "_Nodes.GetNodeNames"));
                    // The scheduler window's list holds the schedule tables of the file.
                    Assert.Equal(new[] {"Normal", "Diagnostic"}, bench.Run(() => Find<ListView>(Window(bench, line + "_Scheduler")).First(l => l.Name == "selectionLorrevexListView").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));
                }

                // LDF -> Load file... -> LIN 2, a file whose frame has an unknown sender: it loads
                // on LIN 2 only and its warning is shown.
                string warned = bench.File("warned.ldf");
                // The copy names a sender, Door, that is not among the nodes, so MirrorControl
                // cannot be kept.
                File.WriteAllText(warned, File.ReadAllText(bench.File("bench.ldf")).Replace("MirrorControl: 0x21, Gateway", "MirrorControl: 0x21, Door"));
                OpenFile(bench, () => MenuItem(bench.MainForm.MainMenuStrip.Items, "LDF", "Load file...", "LIN 2").PerformClick(), warned);
                // The warning dialog is modal and must be dismissed before the load finishes.
                Click(bench, WaitForForm(bench, "Warning in LDF file"), "OK");
                Assert.Equal(warned, i.GetString("LoadedLDFFile.LIN 2"));
                // The faulty frame is dropped only on LIN 2; LIN 1 keeps its own copy of the file.
                Assert.DoesNotContain("MirrorControl", i.GetStringStream("LIN 2_Frames.GetFrameNames"));
                Assert.Contains("MirrorControl", i.GetStringStream("LIN 1_Frames.GetFrameNames"));
                Assert.Contains("Missing node: Door", i.GetStringStream("GetLDFFileWarnings"));

                // A remote load of the clean file replaces the warned one, clears the warning list
                // and restores the frame.
                i.SetValue("LoadLDFFile.LIN 2", bench.File("bench.ldf"));
                Assert.Equal(bench.File("bench.ldf"), i.GetString("LoadedLDFFile.LIN 2"));
                Assert.Empty(i.GetStringStream("GetLDFFileWarnings"));
                Assert.Contains("MirrorControl", i.GetStringStream("LIN 2_Frames.GetFrameNames"));
            }
        }

        [Fact]
        public void Ldf_WithoutUseLdfTheLineGetsTheDummyNodesAndTheTesterPresentFrame()
        {
            using (var bench = Bench(options =>
            {
                options.LDFSelectionOptions[0].UseLDF = false;
                options.LDFSelectionOptions[0].TesterPresent = "3C 7F 06 B2 00 FF FF FF FF";
                options.LDFSelectionOptions[0].TesterPresentCycleTime = 500;
            }))
            {
                var i = bench.Interface;
                // Without an LDF the line reports no loaded file.
                Assert.Equal("", i.GetString("LoadedLDFFile.LIN 1"));
                Assert.Equal(new[] {"MasterNode", "SlaveNode"}, i.GetStringStream("LIN 1_Nodes.GetNodeNames"));
                Assert.Equal(new[] {"TesterPresent", "TesterPresent Response"}, i.GetStringStream("LIN 1_Frames.GetFrameNames"));
                // The first byte of the TesterPresent option, 3C, is not part of the frame data;
                // the remaining eight bytes are.
                Assert.Equal("7F06B200FFFFFFFF", i.GetString("LIN 1_Frames.GetFrame.TesterPresent"));
                // Only the TesterPresent frame is offered in the scheduler.
                Assert.Equal(new[] {"TesterPresent"}, bench.Run(() => Find<ListView>(Window(bench, "LIN 1_Scheduler")).First(l => l.Name == "selectionLorrevexListView").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));
                // The option changed only the first line; LIN 2 still uses bench.ldf.
                Assert.Contains("SeatStatus", i.GetStringStream("LIN 2_Frames.GetFrameNames"));
            }
        }

        [Fact]
        public void Ldf_FaultyFilesShowTheirErrorOrWarningsAndTheProgramRunsOn()
        {
            // LIN 2 is pointed at a file that does not exist, so start-up must go on with a
            // warning.
            using (var bench = Bench(options => options.LDFSelectionOptions[1].PathToLDF = "missing.ldf"))
            {
                var i = bench.Interface;
                // One warning names the missing file, LIN 2 has no frames, and LIN 1 still loads
                // all six.
                Assert.Contains("missing.ldf", i.GetStringStream("GetLDFFileWarnings").Single());
                Assert.Empty(i.GetStringStream("LIN 2_Frames.GetFrameNames"));
                Assert.Equal(6, i.GetStringStream("LIN 1_Frames.GetFrameNames").Length);

                string broken = bench.File("broken.ldf");
                // The extra closing brace makes the file fail to parse, and an error dialog is
                // shown instead of a warning.
                File.WriteAllText(broken, File.ReadAllText(bench.File("bench.ldf")) + "}");
                OpenFile(bench, () => MenuItem(bench.MainForm.MainMenuStrip.Items, "LDF", "Load file...", "LIN 1").PerformClick(), broken);
                Click(bench, WaitForForm(bench, "Error in LDF file"), "OK");
                // After the failed load the warning list holds exactly one entry.
                Assert.Single(i.GetStringStream("GetLDFFileWarnings"));

                // No Master line: the file loads with the slaves only.
                string noMaster = bench.File("nomaster.ldf");
                // A minimal file with Nodes, Signals and Frames, but without a Master entry.
                File.WriteAllText(noMaster, "LIN_description_file;\nNodes {\n  Slaves: Seat;\n}\nSignals {\n  SeatPos: 8, 0, Seat;\n}\nFrames {\n  SeatStatus: 0x10, Seat, 1 {\n    SeatPos, 0;\n  }\n}\n");
                i.SetValue("LoadLDFFile.LIN 1", noMaster);
                Assert.Equal(noMaster, i.GetString("LoadedLDFFile.LIN 1"));
                Assert.Equal(new[] {"Seat"}, i.GetStringStream("LIN 1_Nodes.GetNodeNames"));
                Assert.Equal(new[] {"SeatStatus"}, i.GetStringStream("LIN 1_Frames.GetFrameNames"));

                // A signal without publisher is dropped with a warning.
                string noPublisher = bench.File("nopublisher.ldf");
                // SeatHeat keeps its size and start value but loses its publisher and subscriber.
                File.WriteAllText(noPublisher, File.ReadAllText(bench.File("bench.ldf")).Replace("SeatHeat: 2, 1, Gateway, Seat;", "SeatHeat: 2, 1;"));
                i.SetValue("LoadLDFFile.LIN 1", noPublisher);
                Assert.Contains("Missing node: ", i.GetStringStream("GetLDFFileWarnings"));
                Assert.DoesNotContain("SeatHeat", i.GetStringStream("LIN 1_Signals.GetSignalNames"));

                // Unknown line and card names are refused, and the program still answers.
                i.SetValue("LoadLDFFile.LIN 9", bench.File("bench.ldf"));
                // An unknown line is refused with an error the caller can read, rather than by
                // throwing.
                Assert.Contains("LIN Modul not found: LIN 9", i.GetLastError());
                i.GetStringStream("LIN 9_Frames.GetFrameNames");
                // Windows exist only for configured lines, so the name is not defined.
                Assert.Contains("Name \"LIN 9_Frames.GetFrameNames\" not defined", i.GetLastError());
                // A valid load afterwards still works, which shows the errors left the program
                // usable.
                i.SetValue("LoadLDFFile.LIN 1", bench.File("bench.ldf"));
                Assert.Equal(6, i.GetStringStream("LIN 1_Frames.GetFrameNames").Length);
            }
        }

        [Fact]
        public void LdfEditor_NewOpenSaveSaveAsAndCloseWithTreeAndWarningsFollowingTheText()
        {
            using (var bench = Bench())
            {
                ToolStripItemCollection main = bench.MainForm.MainMenuStrip.Items;
                bench.Run(() => MenuItem(main, "LDF", "LDFEditor").PerformClick());
                Form editor = WaitForForm(bench, "LDF editor");
                TextBox text = bench.Run(() => Find<TextBox>(editor).Single());
                TreeView tree = bench.Run(() => Find<TreeView>(editor).Single());
                ListBox warnings = bench.Run(() => Find<ListBox>(editor).Single());
                // Names of the children of the tree's root node, read on the form's thread.
                Func<string[]> treeTop = () => bench.Run(() => tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

                bench.Run(() => MenuItem(editor.MainMenuStrip.Items, "Editor", "New").PerformClick());
                // New shows an empty document titled "New" at the root.
                Assert.Equal("New", bench.Run(() => tree.Nodes[0].Text));
                bench.Run(() => text.Text = File.ReadAllText(bench.File("bench.ldf")));
                // The tree is rebuilt some time after the text changes, so the test polls for it.
                Until(() => treeTop().Contains("Frames"));
                Assert.Equal(0, bench.Run(() => warnings.Items.Count));
                bench.Run(() => text.Text += "}");
                // The trailing brace turns the warning list into a single "Error: " entry.
                Until(() => bench.Run(() => warnings.Items.Count == 1 && warnings.Items[0].ToString().StartsWith("Error: ")));

                string saved = bench.File("saved.ldf");
                // Save as writes the text, errors included, and puts the path in the title.
                SaveFile(bench, () => MenuItem(editor.MainMenuStrip.Items, "Editor", "Save as...").PerformClick(), saved);
                Until(() => File.Exists(saved));
                Assert.EndsWith("}", File.ReadAllText(saved));
                Assert.Equal("LDF editor (" + saved + ")", bench.Run(() => editor.Text));

                // Open replaces the text, and the title then names the opened file.
                OpenFile(bench, () => MenuItem(editor.MainMenuStrip.Items, "Editor", "Open").PerformClick(), bench.File("bench.ldf"));
                Until(() => bench.Run(() => editor.Text) == "LDF editor (" + bench.File("bench.ldf") + ")");
                Assert.Contains("Signals", treeTop());
                Assert.Equal(0, bench.Run(() => warnings.Items.Count));

                bench.Run(() => text.Text = text.Text.Replace("SeatStatus:", "SeatState:"));
                // An unsaved change is shown as " *" after the path in the title.
                Assert.Equal("LDF editor (" + bench.File("bench.ldf") + " *)", bench.Run(() => editor.Text));
                bench.Run(() => MenuItem(editor.MainMenuStrip.Items, "Editor", "Save").PerformClick());
                // Save writes back to the opened file without a dialog.
                Assert.Contains("SeatState:", File.ReadAllText(bench.File("bench.ldf")));

                bench.Run(() => MenuItem(editor.MainMenuStrip.Items, "Editor", "Close").PerformClick());
                // Close only hides the editor, so the same form could be shown again.
                Assert.False(bench.Run(() => editor.Visible));

                // The main form's reset disposes the editor; the menu then opens a new one.
                bench.Run(() => bench.MainForm.ReInit());
                bench.Run(() => MenuItem(main, "LDF", "LDFEditor").PerformClick());
                // After the reset the menu creates a new editor instead of showing the disposed
                // one.
                Assert.NotSame(editor, WaitForForm(bench, "LDF editor"));
            }
        }

        [Fact]
        public void Line_SendRequestSimulateWakeUpSleepAutoReadAndLogThroughTheCardsNames()
        {
            using (var bench = Bench())
            {
                var i = bench.Interface;
                // LIN 1 starts as master and LIN 2 as slave, with the bench's baud rate and
                // version and with auto read on.
                Assert.Equal(new[] {1.0, 0.0}, new[] {i.GetValue("LIN 1.IsMaster"), i.GetValue("LIN 2.IsMaster")});
                Assert.Equal("19200", i.GetString("LIN 1.Baudrate"));
                Assert.Equal("2.1", i.GetString("LIN 1.LINVersion"));
                Assert.Equal(1.0, i.GetValue("LIN 1.AutoRead"));

                // Slave: simulate 0x10 with the classic checksum; master: request it.
                Line(i, "LIN 2", "Simulate", "Classic", 0x10, "05 06");
                Line(i, "LIN 1", "Request", "Enhanced", 0x10, "");
                Assert.Equal("Request", i.GetString("LIN 1.SendType"));
                Assert.Equal("Enhanced", i.GetString("LIN 1.Checksum"));
                Assert.Equal(16.0, i.GetValue("LIN 1.ID"));
                i.SetEvent("LIN 1.Send");
                // The master reads the slave's answer with the classic checksum the slave used.
                // The trace shows eight data bytes, with the unset ones as 00.
                UntilTrace(i, "LIN 1", "Read\tClassic (10) 05 06 00 00 00 00 00 00");
                // The request itself is traced as a write with the requested checksum.
                Assert.Contains(Trace(i, "LIN 1"), l => l.Contains("Write\tRequest Enhanced (10)"));

                // Master send with the enhanced checksum: both lines read the frame.
                Line(i, "LIN 1", "Send", "Enhanced", 0x11, "0A");
                i.SetEvent("LIN 1.Send");
                // A master send is read back on the sending line as well as on the slave line.
                UntilTrace(i, "LIN 1", "Read\tEnhanced (11) 0A");
                UntilTrace(i, "LIN 2", "Read\tEnhanced (11) 0A");

                // A slave can simulate a diagnostic response (0x3D) and the last LIN ID (0x3F).
                foreach (int id in new[] {0x3D, 0x3F})
                {
                    Line(i, "LIN 2", "Simulate", "Classic", id, "01 02 03 04 05 06 07 08");
                    Line(i, "LIN 1", "Request", "Classic", id, "");
                    i.SetEvent("LIN 1.Send");
                    // id.ToString("X2") gives "3D" and "3F", the form in which the trace prints
                    // IDs.
                    UntilTrace(i, "LIN 1", "Read\tClassic (" + id.ToString("X2") + ") 01 02 03 04 05 06 07 08");
                }
                Assert.Contains(Trace(i, "LIN 2"), l => l.Contains("Write\tSimulate Classic (3D) 01 02 03 04 05 06 07 08"));

                // No slave answers 0x20: NOANS in the trace and as the last error, read once.
                i.SetValue("LIN 1.ID", "32");
                i.SetEvent("LIN 1.Send");
                UntilTrace(i, "LIN 1", "Read\tNOANS");
                Assert.Equal("NOANS", i.GetString("LIN 1.LastError"));
                // Reading LastError clears it, so a second read gives an empty string.
                Assert.Equal("", i.GetString("LIN 1.LastError"));

                i.SetEvent("LIN 1.WakeUp");
                i.SetValue("LIN 1.Sleep", "5");
                // The slave line traces both the wake-up and the sleep.
                UntilTrace(i, "LIN 2", "Read\tSLEEP");
                Assert.Contains(Trace(i, "LIN 2"), l => l.Contains("Read\tWAKEUP"));

                string log = bench.File("lin1.log");
                i.SetValue("LIN 1.LogToFile", log);
                Assert.Equal(log, i.GetString("LIN 1.LogToFile"));
                Line(i, "LIN 1", "Send", "Classic", 0x11, "0B");
                i.SetEvent("LIN 1.Send");
                // The log file gets the sent frame once logging is on.
                Until(() => File.ReadAllText(log).Contains("Send (11) 0B"));
                i.SetEvent("LIN 1.StopLogToFile");
                i.SetEvent("LIN 1.Send");
                // After stopping, the frame still reaches the trace (a second read of it) but the
                // log file keeps its one line.
                UntilTrace(i, "LIN 1", "Read\tClassic (11) 0B", 2);
                Assert.Single(File.ReadAllLines(log));

                // Without auto read nothing is read until it is switched on again.
                i.SetValue("LIN 1.AutoRead", "0");
                Assert.Equal(0.0, i.GetValue("LIN 1.AutoRead"));
                // The pause lets a read still under way land before the count is taken.
                Thread.Sleep(100);
                int lines = Trace(i, "LIN 1").Length;
                i.SetEvent("LIN 1.Send");
                Thread.Sleep(500);
                // With auto read off, one send adds exactly one trace line, the write, and no
                // read.
                Assert.True(lines + 1 == Trace(i, "LIN 1").Length, string.Join("\n", Trace(i, "LIN 1")));
                i.SetValue("LIN 1.AutoRead", "1");
                // Switching auto read back on delivers the waiting read, the third one in the
                // trace.
                UntilTrace(i, "LIN 1", "Read\tClassic (11) 0B", 3);

                i.SetValue("LIN 1.SendType", "Simulate");
                // A master line only accepts Send or Request as its send type.
                Assert.Contains("\"Send\" or \"Request\" was expected", i.GetLastError());
                i.SetValue("LIN 2.Baudrate", "9600");
                i.SetValue("LIN 2.LINVersion", "1.3");
                Assert.Equal(new[] {"9600", "1.3"}, new[] {i.GetString("LIN 2.Baudrate"), i.GetString("LIN 2.LINVersion")});
                i.SetValue("LIN 2.IsMaster", "1");
                Assert.Equal(1.0, i.GetValue("LIN 2.IsMaster"));
                // Turning LIN 2 into a master replaces its earlier Simulate send type with Send.
                Assert.Equal("Send", i.GetString("LIN 2.SendType"));
            }
        }

        [Fact]
        public void Frames_FollowTheBusAndAreSentDefinedResetDeletedAndEditedOntoTheBus()
        {
            using (var bench = Bench())
            {
                var i = bench.Interface;
                // LIN 2 simulates Seat, LIN 1 requests SeatStatus: both windows show the value.
                i.SetValue("LIN 2_Nodes.Simulate.Seat", "1");
                Line(i, "LIN 2", "Simulate", "Enhanced", 0x10, "05 06");
                i.SetValue("LIN 1_Frames.SendFrame", "SeatStatus");
                UntilTrace(i, "LIN 1", "Read\tEnhanced (10) 05 06");
                Assert.Equal("0506", i.GetString("LIN 1_Frames.GetFrame.SeatStatus"));
                // The slave's own window shows the value too, but only after its update arrives,
                // so it is polled.
                Until(() => i.GetString("LIN 2_Frames.GetFrame.SeatStatus") == "0506");
                Assert.Equal("OK", i.GetString("LIN 1_Frames.FrameStatus.SeatStatus"));

                // Editing the Current cell of the simulated frame on LIN 2 changes its answer.
                FormFrames frames2 = (FormFrames)Window(bench, "LIN 2_Frames");
                // Column 6 is the frame's Current data cell.
                EditCell(bench, frames2.GetListView(), "SeatStatus", 6, "09 00");
                i.SetValue("LIN 1_Frames.SendFrame", "SeatStatus");
                UntilTrace(i, "LIN 1", "Read\tEnhanced (10) 09 00");

                // The Send menu sends the selected frame, Reset and Reset All restore init values.
                FormFrames frames1 = (FormFrames)Window(bench, "LIN 1_Frames");
                EditCell(bench, frames1.GetListView(), "SeatControl", 6, "03");
                // Send acts on the row of the current cell, here SeatControl.
                bench.Run(() => MenuItem(Find<MenuStrip>(frames1).Single().Items, "Send").PerformClick());
                UntilTrace(i, "LIN 2", "Read\tEnhanced (11) 03");
                bench.Run(() => MenuItem(Find<MenuStrip>(frames1).Single().Items, "Reset").PerformClick());
                // Reset restores the frame's init value from the LDF, 01.
                Assert.Equal("01", i.GetString("LIN 1_Frames.GetFrame.SeatControl"));
                i.SetValue("LIN 1_Frames.SetFrame.MirrorControl", "0F");
                i.SetValue("LIN 1_Frames.SetFrame.SeatControl", "02");
                bench.Run(() => MenuItem(Find<MenuStrip>(frames1).Single().Items, "Reset All").PerformClick());
                // Reset All restores every frame, so MirrorControl returns to 00 as well.
                Assert.Equal(new[] {"01", "00"}, new[] {i.GetString("LIN 1_Frames.GetFrame.SeatControl"), i.GetString("LIN 1_Frames.GetFrame.MirrorControl")});
                i.SetValue("LIN 1_Frames.SetFrame.SeatControl", "02");
                i.SetValue("LIN 1_Frames.ResetFrame", "SeatControl");
                Assert.Equal("01", i.GetString("LIN 1_Frames.GetFrame.SeatControl"));
                i.SetValue("LIN 1_Frames.SetFrame.SeatControl", "02");
                i.SetValue("LIN 1_Frames.ResetAllFrames", "");
                Assert.Equal("01", i.GetString("LIN 1_Frames.GetFrame.SeatControl"));

                // Define in the dialog, then send it.
                bench.MainForm.BeginInvoke(new Action(() => { frames1.GetListView().ClearSelection(); MenuItem(Find<MenuStrip>(frames1).Single().Items, "Define").PerformClick(); }));
                Form add = WaitForForm(bench, "Add Frame");
                bench.Run(() =>
                {
                    Find<TextBox>(add).First(t => t.Name == "nameLorrevexTextBox").Text = "Lamp";
                    // 0x30 is the new frame's ID.
                    Find<NumericUpDown>(add).Single().Value = 0x30;
                    Find<ComboBox>(add).Single().Text = "Gateway";
                    // Data that is not hex keeps the dialog open.
                    Find<TextBox>(add).First(t => t.Name == "dataLorrevexTextBox").Text = "AA BQ";
                    Find<Button>(add).First(b => b.Text == "Define").PerformClick();
                    // The invalid hex keeps the dialog open without accepting it.
                    Assert.False(((FormAddFrame)add).WasOKClicked);
                    Find<TextBox>(add).First(t => t.Name == "dataLorrevexTextBox").Text = "AA BB";
                    Find<Button>(add).First(b => b.Text == "Define").PerformClick();
                });
                Until(() => i.GetStringStream("LIN 1_Frames.GetFrameNames").Contains("Lamp"));
                i.SetValue("LIN 1_Frames.SendFrame", "Lamp");
                // The new frame goes out with the enhanced checksum and is read on LIN 2.
                UntilTrace(i, "LIN 2", "Read\tEnhanced (30) AA BB");

                // Remote Define takes the name, the ID in hex, the publisher and then the data
                // bytes.
                i.SetStringStream("LIN 1_Frames.Define", new[] {"Horn", "31", "Gateway", "01", "02"});
                Assert.Equal("0102", i.GetString("LIN 1_Frames.GetFrame.Horn"));

                // Delete in the window asks first; remote delete does not. No answer is NOANS.
                bench.Run(() => frames1.GetListView().CurrentCell = frames1.GetListView().Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == "Lamp").Cells[0]);
                bench.MainForm.BeginInvoke(new Action(() => MenuItem(Find<MenuStrip>(frames1).Single().Items, "Delete").PerformClick()));
                // Deleting from the window asks for confirmation, and the frame goes only after
                // Yes.
                Click(bench, WaitForForm(bench, "Delete frame"), "Yes");
                Until(() => !i.GetStringStream("LIN 1_Frames.GetFrameNames").Contains("Lamp"));
                i.SetValue("LIN 1_Frames.DeleteFrame", "Horn");
                Assert.DoesNotContain("Horn", i.GetStringStream("LIN 1_Frames.GetFrameNames"));
                i.SetValue("LIN 1_Frames.SendFrame", "MirrorStatus");
                // No node on LIN 2 simulates Mirror in this test, so MirrorStatus gets no answer
                // and keeps its zero data.
                Until(() => i.GetString("LIN 1_Frames.FrameStatus.MirrorStatus") == "NOANS");
                Assert.Equal("0000", i.GetString("LIN 1_Frames.GetFrame.MirrorStatus"));

                i.GetString("LIN 1_Frames.GetFrame.Lamp");
                // Reading a deleted frame sets an error instead of throwing.
                Assert.Contains("Frame not found", i.GetLastError());
            }
        }

        [Fact]
        public void Signals_DecodeFromFramesAndAreDefinedDeletedAndEditedOntoTheBus()
        {
            using (var bench = Bench())
            {
                var i = bench.Interface;
                i.SetValue("LIN 2_Nodes.Simulate.Mirror", "1");
                Line(i, "LIN 2", "Simulate", "Classic", 0x20, "34 12");
                i.SetValue("LIN 1_Frames.SendFrame", "MirrorStatus");
                // MirrorStatus 34 12 decodes into MirrorX 0x34 and MirrorY 0x12.
                Until(() => i.GetValue("LIN 1_Signals.GetSignal.MirrorY") == 0x12);
                Assert.Equal(0x34, i.GetValue("LIN 1_Signals.GetSignal.MirrorX"));
                FormSignals signals1 = (FormSignals)Window(bench, "LIN 1_Signals");
                // Column 6 of the signal grid shows the value in decimal: 0x34 is 52.
                Assert.Equal("52", bench.Run(() => Row(signals1.GetListView(), "MirrorX").Cells[6].Value.ToString()));

                // Editing the simulated signal on LIN 2, in the grid and remotely, changes its answer.
                Until(() => i.GetValue("LIN 2_Signals.GetSignal.MirrorX") == 0x34);
                // Typing 200, which is 0xC8, changes the first byte of the slave's answer.
                EditCell(bench, ((FormSignals)Window(bench, "LIN 2_Signals")).GetListView(), "MirrorX", 6, "200");
                i.SetValue("LIN 1_Frames.SendFrame", "MirrorStatus");
                UntilTrace(i, "LIN 1", "Read\tClassic (20) C8 12");
                i.SetValue("LIN 2_Signals.SetSignal.MirrorY", "7");
                i.SetValue("LIN 1_Frames.SendFrame", "MirrorStatus");
                UntilTrace(i, "LIN 1", "Read\tClassic (20) C8 07");

                // A master signal set remotely goes out with its frame.
                i.SetValue("LIN 1_Signals.SetSignal.SeatHeat", "3");
                // Setting a master signal rewrites its frame's data at once; SeatHeat 3 gives
                // SeatControl 03.
                Assert.Equal("03", i.GetString("LIN 1_Frames.GetFrame.SeatControl"));
                i.SetValue("LIN 1_Frames.SendFrame", "SeatControl");
                UntilTrace(i, "LIN 2", "Read\tEnhanced (11) 03");

                // Define in the dialog: a value above 100 and a whole 8-bit signal.
                bench.MainForm.BeginInvoke(new Action(() => { signals1.GetListView().ClearSelection(); MenuItem(Find<MenuStrip>(signals1).Single().Items, "Define").PerformClick(); }));
                Form add = WaitForForm(bench, "Add Signal");
                bench.Run(() =>
                {
                    Find<TextBox>(add).First(t => t.Name == "nameLorrevexTextBox").Text = "MirrorZ";
                    Find<ComboBox>(add).Single().Text = "MirrorControl";
                    // The numeric fields are taken left to right. The rightmost one holds the
                    // value, as the later check on Last shows.
                    NumericUpDown[] numbers = Find<NumericUpDown>(add).OrderBy(n => n.Left).ToArray();
                    numbers[1].Value = 8;
                    numbers[2].Value = 200;
                    Find<Button>(add).First(b => b.Text == "Define").PerformClick();
                });
                Until(() => i.GetStringStream("LIN 1_Signals.GetSignalNames").Contains("MirrorZ"));
                Assert.Equal(200, i.GetValue("LIN 1_Signals.GetSignal.MirrorZ"));
                // The whole-byte value 200 appears in MirrorControl as C8.
                Assert.Equal("C8", i.GetString("LIN 1_Frames.GetFrame.MirrorControl"));

                // Editing the selected signal in the dialog shows its value.
                bench.Run(() => Row(signals1.GetListView(), "MirrorZ").Selected = true);
                bench.MainForm.BeginInvoke(new Action(() => MenuItem(Find<MenuStrip>(signals1).Single().Items, "Define").PerformClick()));
                add = WaitForForm(bench, "Add Signal");
                // With a row selected, Define opens filled with that signal, and its value field
                // shows 200.
                Assert.Equal(200, bench.Run(() => Find<NumericUpDown>(add).OrderBy(n => n.Left).Last().Value));
                Click(bench, add, "Cancel");

                // Remote Define takes the name, the frame and three numbers, the last of which is
                // read back as the value.
                i.SetStringStream("LIN 1_Signals.Define", new[] {"MirrorLow", "MirrorControl", "0", "4", "5"});
                Assert.Equal(5, i.GetValue("LIN 1_Signals.GetSignal.MirrorLow"));

                bench.Run(() => signals1.GetListView().CurrentCell = Row(signals1.GetListView(), "MirrorZ").Cells[0]);
                bench.MainForm.BeginInvoke(new Action(() => MenuItem(Find<MenuStrip>(signals1).Single().Items, "Delete").PerformClick()));
                Click(bench, WaitForForm(bench, "Delete signal"), "Yes");
                Until(() => !i.GetStringStream("LIN 1_Signals.GetSignalNames").Contains("MirrorZ"));
                i.SetValue("LIN 1_Signals.DeleteSignal", "MirrorLow");
                // After both deletes, only the LDF's own signals are left.
                Assert.Equal(new[] {"SeatPos", "SeatHeat", "MirrorX", "MirrorY", "MirrorCmd"}, i.GetStringStream("LIN 1_Signals.GetSignalNames"));
                i.GetValue("LIN 1_Signals.GetSignal.MirrorLow");
                Assert.Contains("Signal not found", i.GetLastError());
            }
        }

        [Fact]
        public void Options_ShowOnePagePerLineApplyAreSavedAndAnAddedLineGetsItsWindows()
        {
            using (var bench = Bench())
            {
                bench.MainForm.BeginInvoke(new Action(() => MenuItem(bench.MainForm.MainMenuStrip.Items, "Setup", "Options...").PerformClick()));
                Form dialog = WaitForForm(bench, "Options");
                TreeView tree = bench.Run(() => Find<TreeView>(dialog).Single());
                Assert.Equal(new[] {"General", "LIN"}, bench.Run(() => tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
                Assert.Equal(new[] {"LIN 1", "LIN 2"}, bench.Run(() => tree.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
                bench.Run(() =>
                {
                    // Each tree node carries its options page in Tag.
                    var page = (OptionsControl)tree.Nodes[1].Nodes[1].Tag;
                    Assert.Contains(LinBench.Channel, Find<ComboBox>(page).First(c => c.Name == "deviceLorrevexComboBox").Items.Cast<string>());
                    // The bench's channel is both offered and selected as LIN 2's device.
                    Assert.Equal(LinBench.Channel, Find<ComboBox>(page).First(c => c.Name == "deviceLorrevexComboBox").Text);
                    Assert.False(Find<CheckBox>(page).First(c => c.Name == "masterCheckBox").Checked);
                    Find<CheckBox>(page).First(c => c.Name == "masterCheckBox").Checked = true;
                    Find<ComboBox>(page).First(c => c.Name == "baudRateComboBox").Text = "9600";
                    Find<ComboBox>(page).First(c => c.Name == "lorrevexComboBox1").Text = "1.3";
                    Find<NumericUpDown>(page).First(c => c.Name == "numericUpDown1").Value = 7;
                    Find<CheckBox>(page).First(c => c.Name == "useLDFmcdCheckBox").Checked = false;
                    Find<TextBox>(page).First(c => c.Name == "testerPresentLorrevexTextBox").Text = "3C 01";
                    // A line whose title is emptied is named after its 1-based position.
                    Find<TextBox>(page).First(c => c.Name == "titleTextBox").Text = "";
                    var general = (OptionsControl)tree.Nodes[1].Tag;
                    // The single number on the LIN page sets the line count to 3.
                    Find<NumericUpDown>(general).Single().Value = 3;
                    Find<Button>(dialog).First(b => b.Text == "Apply").PerformClick();
                });
                // Apply rebuilds the dialog, so the new instance is awaited, with the old one
                // excluded.
                dialog = WaitForForm(bench, "Options", dialog);
                tree = bench.Run(() => Find<TreeView>(dialog).Single());
                Assert.Equal(new[] {"LIN 1", "LIN 2", "LIN 3"}, bench.Run(() => tree.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
                bench.Run(() => Find<Button>(dialog).First(b => b.Text == "OK").PerformClick());
                // After OK, the program asks about the changed options, and the answer is No.
                Click(bench, WaitForForm(bench, "Options changed"), "No");

                var options = (LinOptionsData)bench.MainForm.Options;
                LineOptions line2 = options.LinesOptions.LineOptions[1];
                // LIN 2's empty title came back as "LIN 2", and every changed field was stored.
                Assert.Equal(new object[] {"LIN 2", true, "9600", "1.3", 7, false, "3C 01"}, new object[] {line2.CardName, line2.Master, line2.Baudrate, line2.LINVersion, line2.STMin, options.LDFSelectionOptions[1].UseLDF, options.LDFSelectionOptions[1].TesterPresent});
                var titles = bench.Run(() => bench.MainForm.GetLORREVEXForms().Select(f => f.Text).ToList());
                foreach (string window in new[] {"", "_Diagnostics", "_Frames", "_Signals", "_Nodes", "_Scheduler"})
                    Assert.Contains("LIN 3" + window, titles);
                Assert.Equal(1.0, bench.Interface.GetValue("LIN 2.IsMaster"));
                // LIN 2 is now master, and without an LDF it has the dummy nodes.
                Assert.Equal(new[] {"MasterNode", "SlaveNode"}, bench.Interface.GetStringStream("LIN 2_Nodes.GetNodeNames"));

                string preset = bench.File("saved.xml");
                bench.Run(() => bench.MainForm.SavePreset(preset, true));
                // Saving and loading the preset keeps three lines and LIN 2's settings.
                bench.Run(() => bench.MainForm.LoadPresetFromFile(preset, true));
                options = (LinOptionsData)bench.MainForm.Options;
                Assert.Equal(3, options.LinesOptions.Count);
                Assert.Equal(new object[] {"LIN 2", true, "9600", "1.3", false}, new object[] {options.LinesOptions.LineOptions[1].CardName, options.LinesOptions.LineOptions[1].Master, options.LinesOptions.LineOptions[1].Baudrate, options.LinesOptions.LineOptions[1].LINVersion, options.LDFSelectionOptions[1].UseLDF});
                Assert.Contains("LIN 3_Frames", bench.Run(() => bench.MainForm.GetLORREVEXForms().Select(f => f.Text).ToList()));
            }
        }

        /// <summary>
        /// What the program logged, shown when a wait times out.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentQueue<string> logged;

        /// <summary>
        /// Each bench gets a fresh log queue, so a timeout shows only this test's log.
        /// </summary>
        private static LinBench Bench(Action<LinOptionsData> adjust = null)
        {
            var bench = new LinBench(adjust);
            logged = new System.Collections.Concurrent.ConcurrentQueue<string>();
            bench.MainForm.Logger.LogEvent += (sender, e) => logged.Enqueue(e.Message);
            return bench;
        }

        /// <summary>
        /// Sets the four line fields in this order through the Interface. A slave's Simulate is
        /// also sent at once so the answer is armed; Send and Request are left for the caller to
        /// trigger.
        /// </summary>
        private static void Line(LORREVEX.Framework.Interface.Interface i, string line, string type, string checksum, int id, string data)
        {
            i.SetValue(line + ".SendType", type);
            i.SetValue(line + ".Checksum", checksum);
            i.SetValue(line + ".ID", id.ToString());
            i.SetValue(line + ".Data", data);
            if (type == "Simulate")
                i.SetEvent(line + ".Send");
        }

        private static string[] Trace(LORREVEX.Framework.Interface.Interface i, string line)
        {
            return i.GetStringStream(line + ".Trace");
        }

        /// <summary>
        /// Waits until the line's trace holds a line containing text (at least count times).
        /// </summary>
        private static void UntilTrace(LORREVEX.Framework.Interface.Interface i, string line, string text, int count = 1)
        {
            // The failure text holds the whole trace, to show what did arrive.
            Until(() => Trace(i, line).Count(l => l.Contains(text)) >= count, line + " trace: " + text + " in\n" + string.Join("\n", Trace(i, line)));
        }

        /// <summary>
        /// Polls up to 100 times with 50 ms pauses, about five seconds. A last check then fails
        /// with the log.
        /// </summary>
        private static void Until(Func<bool> condition, string what = "condition")
        {
            for (int t = 0; t < 100; t++)
            {
                if (condition())
                    return;
                Thread.Sleep(50);
            }
            Assert.True(condition(), "timed out waiting for " + what + "\nlog:\n" + string.Join("\n", logged));
        }

        private static LORREVEXForm Window(LinBench bench, string title)
        {
            // Matches the window title exactly, and the window must exist.
            return bench.Run(() => bench.MainForm.GetLORREVEXForms().First(f => f.Text == title));
        }

        /// <summary>
        /// Depth first, with parents before their children. Called inside bench.Run, because it
        /// reads controls of the forms.
        /// </summary>
        private static List<T> Find<T>(Control parent) where T : Control
        {
            var found = new List<T>();
            foreach (Control control in parent.Controls)
            {
                if (control is T)
                    found.Add((T)control);
                found.AddRange(Find<T>(control));
            }
            return found;
        }

        private static ToolStripMenuItem MenuItem(ToolStripItemCollection items, params string[] path)
        {
            ToolStripMenuItem item = items.OfType<ToolStripMenuItem>().First(m => m.Text == path[0]);
            // Walks one menu level per path entry, and throws if an entry is missing.
            return path.Length == 1 ? item : MenuItem(item.DropDownItems, path.Skip(1).ToArray());
        }

        private static DataGridViewRow Row(DataGridView grid, string name)
        {
            // Rows are found by the name in their first cell.
            return grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == name);
        }

        /// <summary>
        /// Types value into the cell as a user does and leaves it.
        /// </summary>
        private static void EditCell(LinBench bench, DataGridView grid, string row, int column, string value)
        {
            bench.Run(() =>
            {
                // BeginEdit(true) selects the cell text, the new text replaces it, and EndEdit
                // commits it, so the grid raises its normal value-change handling.
                grid.CurrentCell = Row(grid, row).Cells[column];
                grid.BeginEdit(true);
                grid.EditingControl.Text = value;
                grid.EndEdit();
            });
        }

        /// <summary>
        /// Waits for a visible form with this title (a modal dialog or message box), other than
        /// the one given.
        /// </summary>
        private static Form WaitForForm(LinBench bench, string title, Form other = null)
        {
            Form form = null;
            // LastOrDefault takes the newest matching form. StartsWith also matches titles that
            // carry a path, such as "LDF editor (...)".
            Until(() => (form = bench.Run(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != other && f.Text.StartsWith(title)))) != null, title);
            return form;
        }

        private static void Click(LinBench bench, Form form, string button)
        {
            bench.Run(() => Find<Button>(form).First(b => b.Text == button).PerformClick());
        }

        /// <summary>
        /// Runs open (which shows a file dialog) and picks the file in the dialog.
        /// </summary>
        private static void OpenFile(LinBench bench, Action open, string file, string title = "Open", string button = "Open")
        {
            // The file dialog is modal, so it is opened with BeginInvoke and the test thread waits
            // for it.
            bench.MainForm.BeginInvoke(open);
            Form dialog = WaitForForm(bench, title);
            bench.Run(() =>
            {
                // The file name box is the plain ComboBox with the DropDown style, since derived
                // combo types are excluded.
                Find<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox)).Text = file;
                Find<Button>(dialog).First(b => b.Text == button).PerformClick();
            });
        }

        private static void SaveFile(LinBench bench, Action open, string file)
        {
            // The same dialog handling as OpenFile, with the dialog's Save title and button.
            OpenFile(bench, open, file, "Save", "Save");
        }
    }
}
