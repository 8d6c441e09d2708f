/*
 * Drives the LIN program and a plain framework program through their menus, dialogs, remote
 * interface and script editor, and asserts on forms, setup files and interface values. Each test
 * owns one bench for its whole run, inside a using block except the exit test, which closes the
 * program itself through Project > Exit. Control access goes through bench.Run; helpers find menu
 * items by a text path, controls by walking the control tree, and modal windows by polling
 * Application.OpenForms. A modal window blocks the action that opened it, so Modal starts that
 * action with BeginInvoke, answers the window, then waits with EndInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LORREVEX.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Remoting;
using LORREVEX.Framework.WinFormsUI.Docking;
using LORREVEX.Options;
using VelneNo.Editor;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// The framework's jobs as a user does them from the LIN program's menus (or, where the LIN
    /// program offers no menu for them, from a plain framework program), and the error paths they
    /// rest on.
    /// </summary>
    public class FrameworkJobsTests
    {
        /// <summary>
        /// Bench for the framework's own MainForm rather than the LIN form, used where a test needs
        /// a bare Program or one with presets, help or a change log filled in.
        /// </summary>
        private class FrameworkBench : Bench<MainForm>
        {
            /// <summary>
            /// defaultSetup is put beside the program (in its data folder) before the start.
            /// </summary>
            public FrameworkBench(Program program, string defaultSetup = null)
            {
                // The copy comes before Start so the file is there for the program's first load;
                // File.Copy throws if a file of that name already exists.
                if (defaultSetup != null)
                {
                    Directory.CreateDirectory(DataPath);
                    System.IO.File.Copy(defaultSetup, File("LinOptions.xml"));
                }
                Start(program);
            }
        }

        /// <summary>
        /// The LIN program started on a setup file without "-noconfirm", so it asks before it
        /// drops changes.
        /// </summary>
        private class ConfirmingLinBench : Bench<LinMainForm>
        {
            public ConfirmingLinBench(string setup)
            {
                // The setup path is the second entry of the argument array, after an empty first
                // one.
                Start(new LinProgram(new[] {"", setup}));
            }
        }

        /// <summary>
        /// Walks the menu by visible text, one level per path entry, and returns the last item
        /// found. First throws if a level has no match, so a renamed menu item fails here; an empty
        /// path returns null.
        /// </summary>
        private static ToolStripMenuItem Menu(MainForm form, params string[] path)
        {
            ToolStripItemCollection items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// Run waits for the click handler to finish, which is why menus that open a modal window
        /// go through Modal instead of this helper.
        /// </summary>
        private static void Click<T>(Bench<T> bench, params string[] path) where T : MainForm
        {
            bench.Run(() => Menu(bench.MainForm, path).PerformClick());
        }

        /// <summary>
        /// Yields the control tree depth first, each child before its own descendants, and leaves
        /// out the starting control itself.
        /// </summary>
        private static IEnumerable<Control> All(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Reads the first TraceView in depth-first order; a second view under the same window
        /// would be ignored.
        /// </summary>
        private static string[] Lines(Control window)
        {
            return All(window).OfType<TraceView>().First().GetAllLogLines();
        }

        /// <summary>
        /// Starts a menu action that opens a modal window, answers the window titled title (the
        /// answer runs on the test's thread) and waits until the action is done.
        /// </summary>
        private static void Modal<T>(Bench<T> bench, Action open, string title, Action<Form> answer) where T : MainForm
        {
            // BeginInvoke queues the action on the form's thread and returns at once, so the loop
            // below can look for the window while the modal window still holds the action.
            IAsyncResult done = bench.MainForm.BeginInvoke(open);
            Form dialog = null;
            // Polls every 50 ms up to 200 times, about ten seconds, matching exact title and
            // visibility so a hidden window of that title is skipped.
            for (int i = 0; i < 200 && dialog == null; i++)
            {
                Thread.Sleep(50);
                dialog = bench.Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible));
            }
            Assert.True(dialog != null, "no window " + title);
            // The answer has to close the window, for example by pressing a button through
            // bench.Run, or EndInvoke below keeps waiting on the still-open modal action.
            answer(dialog);
            // Control.EndInvoke waits until open has returned and rethrows an exception it raised.
            bench.MainForm.EndInvoke(done);
        }

        /// <summary>
        /// Button text is compared with ampersands removed, so a mnemonic caption such as &amp;OK
        /// matches OK; the first match in tree order wins.
        /// </summary>
        private static void Press(Control window, string button)
        {
            All(window).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        /// <summary>
        /// Clicks through bench.Run, for answers that run on the test's thread.
        /// </summary>
        private static void Press<T>(Bench<T> bench, Control window, string button) where T : MainForm
        {
            bench.Run(() => Press(window, button));
        }

        /// <summary>
        /// Polls every 50 ms for seconds × 20 tries (5 s gives 100 tries) and asserts once more at
        /// the end, so a condition that turns true just after the last try still passes.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 5)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void Project_SaveLoadAutoSaveRestoreAndWindowPositions()
        {
            using (var bench = new LinBench())
            {
                string file = bench.File("saved.xml");
                Rectangle floatBounds = new Rectangle(120, 130, 400, 300);
                // Saving first makes file the current preset, so the later Project > Save writes
                // to the same path and the final CurrentPreset check expects it.
                bench.Run(() =>
                {
                    bench.MainForm.SavePreset(file, true);
                    bench.MainForm.Options.GeneralOptions.ApplicationTitle = "Saved bench";
                    bench.MainForm.Trace.Show(bench.MainForm.DockPanel, DockState.Float);
                    // The bounds are set after Show so the pane has a float window to size.
                    bench.MainForm.Trace.Pane.FloatWindow.Bounds = floatBounds;
                });
                Click(bench, "Project", "Save");
                Assert.Contains("Saved bench", File.ReadAllText(file));

                // Reset window positions puts the float window back into the main window; Load
                // window positions takes them from a setup file.
                Click(bench, "Project", "Presets", "Reset window positions");
                Assert.Equal(DockState.Document, bench.Run(() => bench.MainForm.Trace.DockState));
                // Loading only the dock layout from the saved file must give back the exact float
                // bounds, 400 × 300 at 120, 130.
                bench.Run(() => bench.MainForm.LoadDockContentFromFile(file));
                Assert.Equal(floatBounds, bench.Run(() => bench.MainForm.Trace.Pane.FloatWindow.Bounds));
                Click(bench, "Project", "Presets", "Reset window positions");

                // A full load restores the options and the layout together, and keeps the LIN card
                // window LIN 1_Frames among the framework forms.
                bench.Run(() => bench.MainForm.LoadPresetFromFile(file, true));
                Assert.Equal("Saved bench", bench.Run(() => bench.MainForm.Options.GeneralOptions.ApplicationTitle));
                Assert.Equal(DockState.Float, bench.Run(() => bench.MainForm.Trace.DockState));
                Assert.Equal(floatBounds, bench.Run(() => bench.MainForm.Trace.Pane.FloatWindow.Bounds));
                Assert.Contains("LIN 1_Frames", bench.Run(() => bench.MainForm.GetLORREVEXForms().Select(f => f.Text).ToList()));

                // Auto-save writes the setup into AutoSave\<preset>.xml; Restore loads it back.
                string autoSaved = Path.Combine(bench.DataPath, "AutoSave", "saved.xml");
                // TryStartAutoSave is called right after the title change so the auto-saved file
                // should end up holding the new title.
                bench.Run(() =>
                {
                    bench.MainForm.Options.GeneralOptions.ApplicationTitle = "Auto-saved";
                    bench.MainForm.TryStartAutoSave();
                });
                // The save that loading started may still hold the file: the program then tries
                // again after ten seconds (and so does this wait while a save writes it).
                WaitFor(() =>
                {
                    try { return File.ReadAllText(autoSaved).Contains("Auto-saved"); }
                    catch (IOException) { return false; }
                }, 15);
                bench.Run(() =>
                {
                    bench.MainForm.Options.GeneralOptions.ApplicationTitle = "Changed";
                    // The auto-saved text is loaded under the current preset's name, so
                    // CurrentPreset stays the saved.xml path rather than the AutoSave path, as the
                    // last assertion checks.
                    bench.MainForm.LoadPresetFromString(File.ReadAllText(autoSaved), bench.MainForm.CurrentPreset);
                });
                Assert.Equal("Auto-saved", bench.Run(() => bench.MainForm.Options.GeneralOptions.ApplicationTitle));
                Assert.Equal(file, bench.MainForm.CurrentPreset);
            }
        }

        [Fact]
        public void Project_DefaultSetupBesideTheProgramIsWrittenOnExitAndLoadedAtStart()
        {
            string defaultSetup;
            // Disposing the first bench ends the program, which must leave LinOptions.xml in its
            // data folder; a fresh bench then gets a copy of that file before it starts.
            using (var bench = new FrameworkBench(new Program()))
            {
                defaultSetup = bench.File("LinOptions.xml");
                bench.Run(() => bench.MainForm.Options.GeneralOptions.ApplicationTitle = "Default setup");
            }
            Assert.True(File.Exists(defaultSetup));
            using (var bench = new FrameworkBench(new Program(), defaultSetup))
            {
                Assert.Equal("Default setup", bench.Run(() => bench.MainForm.Options.GeneralOptions.ApplicationTitle));
            }
        }

        [Fact]
        public void Project_PresetsMenuLoadsTheProgramsPreset()
        {
            var preset = new OptionsData();
            preset.GeneralOptions.ApplicationTitle = "From preset";
            var program = new Program();
            // The preset is added before the bench starts the program, so Project > Presets shows
            // the group Benches with the entry Bench A holding the serialized options.
            program.Presets.Add(new ProgramPresets("Benches", "Bench A", preset.SaveToString()));
            using (var bench = new FrameworkBench(program))
            {
                Click(bench, "Project", "Presets", "Benches", "Bench A");
                Assert.Equal("From preset", bench.Run(() => bench.MainForm.Options.GeneralOptions.ApplicationTitle));
                // The window title starts with the application title taken from the preset.
                Assert.StartsWith("From preset", bench.Run(() => bench.MainForm.Text));
            }
        }

        [Fact]
        public void Project_EncryptedSetupLoadsAgainAndDamagedOrWrongFilesAreReported()
        {
            string damaged, wrong;
            using (var bench = new LinBench())
            {
                string encrypted = bench.File("encrypted.xml");
                bench.Run(() =>
                {
                    GeneralOptions general = bench.MainForm.Options.GeneralOptions;
                    general.EncryptSetup = true;
                    // Password and RepeatedPassword are set to the same text, so the encrypted
                    // save goes through.
                    general.Password = general.RepeatedPassword = "secret";
                    bench.MainForm.SavePreset(encrypted, true);
                });
                // The password text must not appear anywhere in the saved file.
                Assert.DoesNotContain("secret", File.ReadAllText(encrypted));
                bench.Run(() => bench.MainForm.LoadPresetFromFile(encrypted, true));
                Assert.True(bench.Run(() => bench.MainForm.Options.GeneralOptions.EncryptSetup));
                // A loaded encrypted setup leaves the program in remote mode, which the interface
                // reports as ToolmonitorTestMode Automatic.
                Assert.Equal("Automatic", bench.Interface.GetString("ToolmonitorTestMode"));

                byte[] data = File.ReadAllBytes(encrypted);
                // Inverting all bits of one byte 40 bytes from the end damages the encrypted
                // content while keeping the file size unchanged.
                data[data.Length - 40] ^= 0xFF;
                File.WriteAllBytes(damaged = bench.File("damaged.xml"), data);
                File.WriteAllText(wrong = bench.File("wrong.xml"), "<Something>not a setup</Something>");
            }

            // Started on a bad setup, the program says so and goes on with its default setup.
            foreach (string bad in new[] {damaged, wrong})
            {
                using (var bench = new ConfirmingLinBench(bad))
                {
                    // A non-empty last error shows the load failure was reported, and the visible
                    // window shows the start went on.
                    Assert.NotEqual(string.Empty, bench.Run(() => bench.MainForm.GetLastError()));
                    Assert.True(bench.Run(() => bench.MainForm.Visible));
                }
            }
        }

        [Fact]
        public void Setup_OptionsDialogLocalRemoteResetAndMainMenu()
        {
            using (var bench = new LinBench())
            {
                // Dialog controls are found by Tag, which holds the bound property as
                // Property:Options.Path, not by their labels.
                Modal(bench, () => Menu(bench.MainForm, "Setup", "Options...").PerformClick(), "Options", dialog =>
                {
                    bench.Run(() =>
                    {
                        All(dialog).OfType<TextBox>().First(t => (string)t.Tag == "Text:GeneralOptions.ApplicationTitle").Text = "Bench title";
                        All(dialog).OfType<CheckBox>().First(c => (string)c.Tag == "Checked:GeneralOptions.EncryptSetup").Checked = true;
                        All(dialog).OfType<TextBox>().First(t => (string)t.Tag == "Text:GeneralOptions.Password").Text = "pw";
                        All(dialog).OfType<TextBox>().First(t => (string)t.Tag == "Text:GeneralOptions.RepeatedPassword").Text = "px";
                    });
                    // Refused, then unticked: OK keeps the other changes.
                    Modal(bench, () => Press(dialog, "OK"), "Password configuration", box => Press(bench, box, "OK"));
                    bench.Run(() => All(dialog).OfType<CheckBox>().First(c => (string)c.Tag == "Checked:GeneralOptions.EncryptSetup").Checked = false);
                    // Answering No in the Options changed box still leaves the new title applied
                    // and encryption off, as the next two assertions check.
                    Modal(bench, () => Press(dialog, "OK"), "Options changed", box => Press(bench, box, "No"));
                });
                Assert.StartsWith("Bench title", bench.Run(() => bench.MainForm.Text));
                Assert.False(bench.Run(() => bench.MainForm.Options.GeneralOptions.EncryptSetup));
                // The password is still pw from the first pass, so only RepeatedPassword needs
                // setting for encryption to stay on.
                Modal(bench, () => Menu(bench.MainForm, "Setup", "Options...").PerformClick(), "Options", dialog =>
                {
                    bench.Run(() =>
                    {
                        All(dialog).OfType<CheckBox>().First(c => (string)c.Tag == "Checked:GeneralOptions.EncryptSetup").Checked = true;
                        All(dialog).OfType<TextBox>().First(t => (string)t.Tag == "Text:GeneralOptions.RepeatedPassword").Text = "pw";
                    });
                    Modal(bench, () => Press(dialog, "OK"), "Options changed", box => Press(bench, box, "No"));
                });
                // With encryption on, the Setup menu shows Remote checked.
                Assert.True(bench.Run(() => Menu(bench.MainForm, "Setup", "Remote").Checked));

                // Local mode needs the setup password; a wrong one keeps the remote mode.
                Modal(bench, () => Menu(bench.MainForm, "Setup", "Local").PerformClick(), "Enter password", dialog =>
                {
                    bench.Run(() => All(dialog).OfType<TextBox>().First().Text = "wrong");
                    Modal(bench, () => Press(dialog, "OK"), "Enter password", box => Press(bench, box, "OK"));
                });
                // After the wrong password, ToolmonitorTestMode stays Automatic, the value seen in
                // remote mode.
                Assert.Equal("Automatic", bench.Interface.GetString("ToolmonitorTestMode"));
                Modal(bench, () => Menu(bench.MainForm, "Setup", "Local").PerformClick(), "Enter password", dialog =>
                {
                    bench.Run(() => All(dialog).OfType<TextBox>().First().Text = "pw");
                    // The right password closes the dialog without a further window, so a plain
                    // Press is enough.
                    Press(bench, dialog, "OK");
                });
                Assert.Equal("None", bench.Interface.GetString("ToolmonitorTestMode"));

                // The form object is kept before Reset so a rebuilt LIN 1_Frames window can be
                // told apart from the old one.
                LORREVEXForm oldFrames = bench.Run(() => bench.MainForm.GetLORREVEXForms().First(f => f.Text == "LIN 1_Frames"));
                Click(bench, "Setup", "Reset");
                Assert.DoesNotContain(oldFrames, bench.Run(() => bench.MainForm.GetLORREVEXForms()));
                Assert.Contains("LIN 1_Frames", bench.Run(() => bench.MainForm.GetLORREVEXForms().Select(f => f.Text).ToList()));

                // The first context-menu item toggles the main menu strip; a second click shows it
                // again.
                ToolStripItem showMainMenu = bench.Run(() => bench.MainForm.ContextMenuStrip.Items[0]);
                bench.Run(() => showMainMenu.PerformClick());
                Assert.False(bench.Run(() => bench.MainForm.MainMenuStrip.Visible));
                bench.Run(() => showMainMenu.PerformClick());
                Assert.True(bench.Run(() => bench.MainForm.MainMenuStrip.Visible));
            }
        }

        [Fact]
        public void Events_LoggerTraceVirtualInterfaceClearAndCloseAll()
        {
            using (var bench = new LinBench())
            {
                MainForm form = bench.MainForm;
                // The Events menu item is found by the log monitor's own window text, so the
                // lookup follows that window's title.
                Click(bench, "Events", form.Logger.LogMonitor.Text);
                Assert.True(bench.Run(() => form.Logger.LogMonitor.Visible));
                bench.Run(() =>
                {
                    ComboBox level = All(form.Logger.LogMonitor).OfType<ComboBox>().First();
                    level.SelectedItem = LogLevel.CriticalWarning;
                });
                // With CriticalWarning selected, each remaining line must name that level; an
                // empty list also passes Assert.All.
                Assert.All(bench.Run(() => Lines(form.Logger.LogMonitor)), line => Assert.Contains("CriticalWarning", line));
                bench.Run(() => Press(form.Logger.LogMonitor, "Clear"));
                Assert.Empty(bench.Run(() => Lines(form.Logger.LogMonitor)));

                // With LogLevel Trace, the virtual interface window lists each call.
                Click(bench, "Events", "Virtual interface");
                bench.Interface.SetValue("LogLevel", "Trace");
                // The call's result is unused; only its line in the virtual interface window is
                // checked.
                bench.Interface.GetStringStream("LIN 1_Frames.GetFrameNames");
                Assert.Contains(bench.Run(() => Lines(form.VirtualInterface)), line => line.Contains("LIN 1_Frames.GetFrameNames"));

                // The trace window shows the line's messages at and above the trace level.
                Click(bench, "Events", "Trace");
                bench.Interface.SetValue("TraceLevel", "Streaming");
                bench.Interface.SetValue("LIN 1_Frames.SendFrame", "SeatStatus");
                // With TraceLevel Streaming the sent frame shows up in the trace window.
                WaitFor(() => bench.Run(() => Lines(form.Trace)).Length > 0);
                bench.Interface.SetValue("TraceLevel", "None");
                // The 300 ms pauses let queued trace lines arrive before counting, so a late line
                // from the first send is not counted against the second.
                Thread.Sleep(300);
                int traced = bench.Run(() => Lines(form.Trace)).Length;
                bench.Interface.SetValue("LIN 1_Frames.SendFrame", "SeatStatus");
                Thread.Sleep(300);
                Assert.Equal(traced, bench.Run(() => Lines(form.Trace)).Length);

                bench.Interface.SetValue("LogLevel", "Error");
                // Logging at Error makes the message the last error; the first drop-down item of
                // the status bar's split button clears it to an empty string.
                bench.Run(() => form.Logger.Log("Bench", LogLevel.Error, "Bench error"));
                Assert.Equal("Bench error", bench.Run(() => form.GetLastError()));
                bench.Run(() => All(form).OfType<StatusStrip>().First().Items.OfType<ToolStripSplitButton>().First().DropDownItems[0].PerformClick());
                Assert.Equal(string.Empty, bench.Run(() => form.GetLastError()));

                bench.Interface.SetEvent("MenuAction.Events.Close all");   // a remote click of the menu item
                // Close all must hide the log monitor, trace and virtual interface windows opened
                // above.
                Assert.False(bench.Run(() => form.Logger.LogMonitor.Visible || form.Trace.Visible || form.VirtualInterface.Visible));
            }
        }

        [Fact]
        public void Events_GlobalVariablesWindowSetsReadsDeletesAndScriptsHearTheChange()
        {
            using (var bench = new LinBench())
            {
                MainForm form = bench.MainForm;
                // The script appends each changed variable's name and a semicolon to Heard, so one
                // change of Speed gives Speed;.
                SetScript(bench, "public string Heard = \"\";\r\n" +
                                 "public override void GlobalVariableChanged(LORREVEX.Framework.Forms.GlobalVariableChangedEventArgs e)\r\n{\r\n   Heard += e.Name + \";\";\r\n}\r\n" +
                                 "public string GetHeard()\r\n{\r\n   return Heard;\r\n}\r\n");
                // Create compiles the script so GlobalVariableChanged is in place before the
                // variable is set.
                Create(bench);
                Click(bench, "Events", "Global variables");
                bench.Run(() =>
                {
                    var boxes = All(form.GlobalVariables).OfType<TextBox>().ToList();
                    // In tree order the first text box takes the name and the second the value.
                    boxes[0].Text = "Speed";
                    boxes[1].Text = "12.5";
                    Press(form.GlobalVariables, "Set");
                });
                Assert.True(bench.Run(() => { form.GetGlobalVariable("Speed", out double value); return value == 12.5; }));
                // ExecuteUserScript answers with a quoted parameter string, hence the escaped
                // quotes around Speed;.
                Assert.Equal("\"Speed;\"", bench.Interface.ExecuteUserScript("GetHeard", ""));
                bench.Run(() =>
                {
                    ListView list = All(form.GlobalVariables).OfType<ListView>().First();
                    // Sub-item 2 of the first row holds the value; selecting the row is what
                    // Delete acts on.
                    Assert.Equal("12.5", list.Items[0].SubItems[2].Text);
                    list.Items[0].Selected = true;
                    Press(form.GlobalVariables, "Delete");
                });
                Assert.False(bench.Run(() => form.ExistsGlobalVariable("Speed")));
            }
        }

        /// <summary>
        /// Binding port 0 lets the operating system pick a free loopback port, which is read back
        /// and released for the program to use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Activator.GetObject builds a .NET Remoting proxy for the URL; no connection is made
        /// until the first call on it.
        /// </summary>
        private static RemotingInterface Connect(string url)
        {
            return (RemotingInterface)Activator.GetObject(typeof(RemotingInterface), url);
        }

        [Fact]
        public void Remote_ClientReadsAndSetsLinValuesOverIpcAndTcp()
        {
            // A fresh GUID in the IPC name keeps repeated or parallel runs from sharing one
            // channel name.
            string name = "LinBench" + Guid.NewGuid().ToString("N");
            int port = FreePort();
            using (var bench = new LinBench(options =>
                   {
                       options.GeneralOptions.Remoting = true;
                       // RemotingChannel takes port:name, giving the TCP port and the IPC channel
                       // name that the two URLs below use.
                       options.GeneralOptions.RemotingChannel = port + ":" + name;
                   }))
            {
                // Both channels run the same sequence; ToolmonitorTestMode is set back to None and
                // the events are cleared, so the second pass starts from the same state as the
                // first.
                foreach (string url in new[] {"ipc://" + name + "/RemotingInterface", "tcp://127.0.0.1:" + port + "/RemotingInterface"})
                {
                    RemotingInterface remote = Connect(url);
                    // LoadLDFFile.LIN 1 loads the bench's LDF file, and LoadedLDFFile.LIN 1
                    // reports that path back.
                    remote.SetValue("LoadLDFFile.LIN 1", bench.File("bench.ldf"));
                    Assert.Equal(bench.File("bench.ldf"), remote.GetString("LoadedLDFFile.LIN 1"));
                    Assert.Contains("SeatStatus", remote.GetStringStream("LIN 1_Frames.GetFrameNames"));
                    remote.SetValue("LIN 1_Frames.SendFrame", "SeatStatus");
                    Assert.Equal("None", remote.GetString("ToolmonitorTestMode"));
                    remote.SetValue("ToolmonitorTestMode", "Automatic");
                    Assert.Equal("Automatic", remote.GetString("ToolmonitorTestMode"));
                    remote.SetValue("ToolmonitorTestMode", "None");
                    remote.SetValue("TraceLevel", "Streaming");
                    remote.SetValue("LogLevel", "Info");
                    // CurrentPreset is bench.xml, the setup the LIN bench started on.
                    Assert.Equal(bench.File("bench.xml"), remote.GetString("CurrentPreset"));
                    // InterfaceNames lists entries as Name:Method followed by a semicolon.
                    Assert.Contains("LIN 1_Frames.GetFrameNames:GetStringStream;", remote.GetString("InterfaceNames"));
                    bench.Run(() => bench.MainForm.SetRemoteEvent("Started"));
                    // One raised event gives a count of 1; NextEvent hands out Started, then Again
                    // is raised and ClearEvents must bring the count to 0.
                    Assert.Equal(1, remote.GetValue("EventCount"));
                    Assert.Equal("Started", remote.GetString("NextEvent"));
                    bench.Run(() => bench.MainForm.SetRemoteEvent("Again"));
                    remote.SetEvent("ClearEvents");
                    Assert.Equal(0, remote.GetValue("EventCount"));
                    // GetInterfaceType returns the enum as an int, so the expected value is cast.
                    Assert.Equal((int)VirtualInterfaceType.SetEvent, remote.GetInterfaceType("ClearEvents"));

                    // ThrowsAny accepts any exception type coming back over the remote call; only
                    // the message text is checked.
                    var unknown = Assert.ThrowsAny<Exception>(() => remote.GetValue("NoSuchName"));
                    Assert.Contains("not defined", unknown.Message);
                }
            }
        }

        /// <summary>
        /// Finds the editor whose parent control carries the given text, such as Base script or
        /// Project 1.
        /// </summary>
        private static SyntaxEdit Editor(MainForm form, string tab)
        {
            return All(form.ScriptEngine).OfType<SyntaxEdit>().First(e => e.Parent.Text == tab);
        }

        /// <summary>
        /// Opens the editor from the Script menu and types the text into the base script.
        /// </summary>
        private static void SetScript<T>(Bench<T> bench, string text) where T : MainForm
        {
            Click(bench, "Script", "Script");
            bench.Run(() => Editor(bench.MainForm, "Base script").Text = text);
        }

        /// <summary>
        /// Adds a project script from the project explorer's context menu and types the text.
        /// </summary>
        private static void AddProjectScript(MainForm form, string text)
        {
            // The first context-menu item of the first ListBox under the script engine adds a
            // project script; the new one is looked up on tab Project 1, so this fits only the
            // first project script added.
            All(form.ScriptEngine).OfType<ListBox>().First().ContextMenuStrip.Items[0].PerformClick();
            Editor(form, "Project 1").Text = text;
        }

        /// <summary>
        /// The editor's Create button compiles the script without running it.
        /// </summary>
        private static void Create<T>(Bench<T> bench) where T : MainForm
        {
            // Create is found by its text on the first ToolStrip; a non-null script afterwards is
            // taken as a successful compile.
            bench.Run(() => All(bench.MainForm.ScriptEngine).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().First(i => i.Text == "Create").PerformClick());
            Assert.NotNull(bench.Run(() => bench.MainForm.ScriptEngine.GetScript()));
        }

        [Fact]
        public void Script_TypedScriptRunsStopsCallsTheLinCardsAndIsSavedWithTheSetup()
        {
            using (var bench = new LinBench())
            {
                MainForm form = bench.MainForm;
                // Main never returns, so the script stays active until Stop; the async call to
                // Remember runs alongside it and sets the global variable Remembered.
                SetScript(bench, "public override void Main()\r\n{\r\n" +
                                 "   Debug(\"Frame\", GetString(\"LIN 1_Frames.GetFrame.SeatControl\"));\r\n" +
                                 "   SetValue(\"LIN 1_Signals.SetSignal.SeatHeat\", 2);\r\n" +
                                 "   Trace(\"Write\", \"from script\");\r\n" +
                                 "   ExecuteUserScriptAsyn(\"Remember\", new object[] {\"from Main\"});\r\n" +
                                 "   while (true) Thread.Sleep(10);\r\n}\r\n" +
                                 "public void Remember(string text)\r\n{\r\n   SetGlobalVariable(\"Remembered\", text);\r\n}\r\n" +
                                 "public string Twice(string text)\r\n{\r\n   return text + text;\r\n}\r\n");
                Click(bench, "Script", "Run");
                // The Debug line ends with the frame's value 01 read before the signal write;
                // SeatHeat 2 then makes the same frame read 02.
                WaitFor(() => bench.Run(() => Lines(form.ScriptEngine)).Any(line => line.EndsWith("Frame 01")));
                Assert.Equal("02", bench.Interface.GetString("LIN 1_Frames.GetFrame.SeatControl"));
                Assert.Contains(bench.Run(() => Lines(form.Trace)), line => line.Contains("from script"));
                Assert.True(bench.Run(() => form.ScriptEngine.GetScript().IsActive));
                WaitFor(() => bench.Run(() => form.GetGlobalVariable("Remembered", out string text) && text == "from Main"));
                Click(bench, "Script", "Stop");
                WaitFor(() => !bench.Run(() => form.ScriptEngine.GetScript().IsActive));

                // The call answers with its arguments and result as a parameter string.
                Assert.Equal("\"ab\",\"abab\"", bench.Interface.ExecuteUserScript("Twice", "\"ab\""));
                // RunUserScriptByNameParameterString returns the bare result xyxy, without quotes
                // or the argument.
                Assert.Equal("xyxy", bench.Interface.Script.RunUserScriptByNameParameterString("Twice", false, "xy"));
                // The ByRef form carries the method name and quoted argument inside the interface
                // name and answers like ExecuteUserScript.
                Assert.Equal("\"cd\",\"cdcd\"", bench.Interface.GetString("Script.ExecuteUserScriptByRef.Twice(\"cd\")"));

                // A project script is kept in the setup and comes back with it.
                bench.Run(() =>
                {
                    AddProjectScript(form, "public int Three() { return 3; }");
                    // The project script has to be in the saved file for tab Project 1 to hold its
                    // text after the load.
                    form.SavePreset(bench.File("script.xml"), true);
                    form.LoadPresetFromFile(bench.File("script.xml"), true);
                });
                Assert.Contains("return 3;", bench.Run(() => Editor(form, "Project 1").Text));
                // The reloaded script is compiled again before Three can be called.
                Create(bench);
                Assert.Equal("3", bench.Interface.ExecuteUserScript("Three", ""));
            }
        }

        [Fact]
        public void Script_ProjectScriptsGoToTheExternalScriptFileAndComeBack()
        {
            using (var bench = new LinBench())
            {
                MainForm form = bench.MainForm;
                Click(bench, "Script", "Script");
                bench.Run(() =>
                {
                    AddProjectScript(form, "public int Five() { return 5; }");
                    // With UseExternalScriptFile, project scripts go to name.Script.xml beside the
                    // setup instead of into it, as the two file checks show.
                    form.Options.UseExternalScriptFile = true;
                    form.SavePreset(bench.File("external.xml"), true);
                });
                Assert.DoesNotContain("Five", File.ReadAllText(bench.File("external.xml")));
                Assert.Contains("Five", File.ReadAllText(bench.File("external.Script.xml")));
                bench.Run(() => form.LoadPresetFromFile(bench.File("external.xml"), true));
                // The editor is reopened after the load before Create compiles the restored
                // project script.
                Click(bench, "Script", "Script");
                Create(bench);
                Assert.Equal("5", bench.Interface.ExecuteUserScript("Five", ""));
            }
        }

        [Fact]
        public void Script_TypingIntoAnEmptyBaseScriptFileGoesOnInsideTheClass()
        {
            using (var bench = new LinBench())
            {
                // An empty base script file (the program saves one) makes the first key wrap the
                // editor's text into the class; typing then goes on there.
                File.WriteAllText(bench.File("Lin.BaseScript.cs"), string.Empty);
                // Reset comes after the file is written, so the program starts from the empty base
                // script.
                Click(bench, "Setup", "Reset");
                Click(bench, "Script", "Script");
                bench.Run(() =>
                {
                    SyntaxEdit editor = Editor(bench.MainForm, "Base script");
                    // The two insertions form public int Four() only if the caret stays after the
                    // p once the first key has wrapped the text.
                    editor.SelectedText = "p";
                    editor.SelectedText = "ublic int Four() { return 4; }";
                });
                Create(bench);
                Assert.Equal("4", bench.Interface.ExecuteUserScript("Four", ""));
            }
        }

        [Fact]
        public void Script_CompileErrorIsShownOnItsTabAndLine()
        {
            using (var bench = new LinBench())
            {
                MainForm form = bench.MainForm;
                // The base script compiles; the error is in project script Project 1, where x is
                // undefined on its third line.
                SetScript(bench, "public int One() { return 1; }");
                bench.Run(() => AddProjectScript(form, "public int Two()\r\n{\r\n   return x;\r\n}\r\n"));
                Click(bench, "Script", "Run");
                // A failed compile leaves no script at all.
                Assert.Null(bench.Run(() => form.ScriptEngine.GetScript()));
                string error = bench.Run(() => Lines(form.ScriptEngine)).First(line => line.Contains("Project script Project 1 line:"));
                SyntaxEdit editor = bench.Run(() => Editor(form, "Project 1"));
                // The caret row is zero-based and the message's line is one-based, so caret row 2
                // appears as line: 3 followed by a space.
                int line = bench.Run(() => editor.Position.Y);
                Assert.Contains("return x;", bench.Run(() => editor.Lines[line]));
                Assert.Contains("line: " + (line + 1) + " ", error);
            }
        }

        [Fact]
        public void Help_GeneralHelpChangeLogInterfaceHelpAndAbout()
        {
            // ChangeLog and InterfaceHelp are set so those menu items have content; GeneralHelp
            // keeps the value the Program gives it.
            var program = new Program {ChangeLog = new byte[] {1, 2, 3}, InterfaceHelp = new Bitmap(20, 10)};
            using (var bench = new FrameworkBench(program))
            {
                Click(bench, "?", "Help", "General help");
                // A help item writes its bytes beside the program as a .chm file, compared here
                // byte for byte.
                Assert.Equal(program.GeneralHelp, File.ReadAllBytes(bench.File("GeneralHelp.chm")));
                Click(bench, "?", "Help", "Change log");
                Assert.Equal(program.ChangeLog, File.ReadAllBytes(bench.File("LinChangeLog.chm")));
                Click(bench, "?", "Help", "Interface help");
                Assert.True(bench.Run(() => bench.MainForm.InterfaceHelp.Visible));
                // The About window is modal, so it goes through Modal; a label starting with
                // Version must be present.
                Modal(bench, () => Menu(bench.MainForm, "?", "About...").PerformClick(), "About Lin", dialog =>
                {
                    Assert.Contains(bench.Run(() => All(dialog).OfType<Label>().Select(label => label.Text).ToList()), text => text.StartsWith("Version "));
                    Press(bench, dialog, "OK");
                });
            }
        }

        [Fact]
        public void Hide_ToTheNotificationAreaAndBackAndExitAsksToSaveChanges()
        {
            // The setup file lies in the temp folder outside any bench, so it is deleted by hand
            // at the end.
            string setup = Path.Combine(Path.GetTempPath(), "linexit" + Guid.NewGuid().ToString("N") + ".xml");
            new LinOptionsData().SaveToFile(setup);
            // No using block: Project > Exit closes the program, and the form is expected to be
            // disposed afterwards.
            var bench = new ConfirmingLinBench(setup);
            MainForm form = bench.MainForm;
            Click(bench, "Project", "Hide");
            Assert.False(bench.Run(() => form.Visible));
            // NotifyIconDoubleClick is private and is called by reflection with a null sender and
            // empty arguments, as a double click on the notification icon would.
            bench.Run(() => typeof(MainForm).GetMethod("NotifyIconDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] {null, EventArgs.Empty}));
            Assert.True(bench.Run(() => form.Visible));

            // The program compares with the setup it takes on its timer's first tick after the load.
            Thread.Sleep(1500);
            // The title is changed only after the pause, so the comparison sees it as a change.
            bench.Run(() => form.Options.GeneralOptions.ApplicationTitle = "Changed before exit");
            // Yes saves into the setup file before the program exits, as the file content check
            // shows.
            Modal(bench, () => Menu(form, "Project", "Exit").PerformClick(), "Options changed", box => Press(bench, box, "Yes"));
            Assert.True(form.IsDisposed);
            Assert.Contains("Changed before exit", File.ReadAllText(setup));
            File.Delete(setup);
        }
    }
}
