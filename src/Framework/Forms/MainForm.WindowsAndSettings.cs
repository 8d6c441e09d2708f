/*
 * Window, layout and settings operations of the main form: positioning and top-most state of the
 * main window and its dock forms, embedding the main window or single dock forms into a foreign
 * parent window and undoing that, routing test-manager events into per-remote queues, and storing
 * values as XML strings in the current user's registry. Dock forms are found in the shared
 * registered form list by persist string or caption, and AddDockForm refuses a second DockForm
 * with the same persist string. Embedding saves border style, bounds and window state, which the
 * matching un-embed branch restores. DeinitializeForms empties the lists, after which title
 * lookups find nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.UserSettings;
using LORREVEX.Framework.WinFormsUI.Docking;
using LORREVEX.Framework.Controls;
using LORREVEX.RunTime;
using LORREVEX.Framework.Interface;
using System.Net.Sockets;
using System.Xml;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

namespace LORREVEX.Framework.Forms
{
    public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
        /// <summary>
        /// Location is assigned only when it differs from (x, y), so repeated calls with the same
        /// position leave the form untouched.
        /// </summary>
        public void SetPos(int x, int y)
        {
            Point location = new Point(x, y);
            if (Location != location)
            {
                Location = location;
            }
        }

        /// <summary>
        /// Changes the priority class of the whole current process, not just this window; the
        /// setter can throw, for example on an undefined enum value or missing rights, and nothing
        /// here catches that.
        /// </summary>
        public void SetPriorityViaInterface(ProcessPriorityClass value)
        {
            Process.GetCurrentProcess().PriorityClass = value;
        }

        public void SetSafeInvoke(InvokeLevel mode)
        {
            SafeInvoke = mode;
        }

        /// <summary>
        /// Same pattern as SetPos: Size is assigned only when it differs from (w, h).
        /// </summary>
        public void SetSize(int w, int h)
        {
            Size size = new Size(w, h);
            if (Size != size)
            {
                Size = size;
            }
        }

        #region Set test manager event

        /// <summary>
        /// The event reaches the script engine only when the program reports a test manager;
        /// without one the call does nothing at all.
        /// </summary>
        public void SetTestManagerEvent(ushort processIdent, string remoteIdent, ushort eventNumber, string eventName, int intInfo, string stringInfo)
        {
            if (this.Program.TestManagerPresent)
            {
                this.ScriptEngine.SetTestManagerEvent(processIdent, remoteIdent, eventNumber, eventName, intInfo, stringInfo);
                // After forwarding, the registration-failure event also drops that remote ident
                // from RegisteredTestManagers, so it no longer stays listed beside the managers
                // added through SetTestManagerInfo.
                if (eventNumber == 514) // BE_RegisterFailed
                {
                    RegisteredTestManagers.Remove(remoteIdent);
                }
            }
        }

        // value is remoteId.eventName (or eventName only)
        public void SetTestManagerEvent(string value)
        {
            // With a dot, GetAttribute splits at the first dot: "R1.Start" leaves value as "R1"
            // and returns "Start". Later dots stay in the event name, so "R1.A.B" gives remote
            // "R1" and event "A.B".
            string eventName;
            string remoteId;
            if (value.Contains("."))
            {
                eventName = GetAttribute(ref value).Trim();
                remoteId = value;
                remoteId = remoteId.Trim();
            }
            else
            {
                // Without a dot the whole text is the event name and the remote ident is empty,
                // which first matches a queue registered under the empty key and otherwise
                // triggers the single-queue fallback below.
                remoteId = "";
                eventName = value.Trim();
            }

            object eventQueue = null;
            // Keys are trimmed in SetTestManagerEventQueue and the ident is trimmed above, so " R1
            // " and "R1" address the same queue.
            if (testManagerEventQueue.ContainsKey(remoteId))
            {
                eventQueue = testManagerEventQueue[remoteId];
            }
            else
            {
                // remoteIdent is optional, take it from collection if not specified and only one test manager connected
                if ((remoteId == "") && (0x01 == testManagerEventQueue.Count))
                {
                    // The count check allows exactly one entry, so the loop takes it and stops;
                    // with two or more queues an empty ident finds none and the call throws below.
                    foreach (KeyValuePair<string, object> entry in testManagerEventQueue)
                    {
                        eventQueue = entry.Value;
                        break;
                    }
                }
            }

            if (eventQueue == null)
            {
                // Raised when no queue is registered for the ident, and also when the ident is
                // empty while zero or several queues exist.
                throw new Exception("TestManager event queue not initialized");
            }

            // The queue is held as object and its Add method is found by reflection at run time,
            // so any queue object with an Add method taking the event name string works; a missing
            // Add surfaces as an exception from InvokeMember.
            eventQueue.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, eventQueue, new object[] { eventName });
        }

        /// <summary>
        /// Registers or replaces the queue for a remote ident; a later call with the same trimmed
        /// ident overwrites the earlier queue.
        /// </summary>
        public void SetTestManagerEventQueue(string remoteId, object eventQueue)
        {
            remoteId = remoteId.Trim();
            testManagerEventQueue[remoteId] = eventQueue;
        }

        #endregion

        /// <summary>
        /// The info reaches RegisteredTestManagers only when a test manager is present; otherwise
        /// it is dropped.
        /// </summary>
        public void SetTestManagerInfo(TestManagerInfo testManager)
        {
            if (this.Program.TestManagerPresent)
            {
                RegisteredTestManagers.Set(testManager);
            }
        }
  
        /// <summary>
        /// UpdateRemoteMode runs only on an actual change, and only after the new mode is stored,
        /// so it sees the new value.
        /// </summary>
        public void SetTestMode(TestMode value)
        {
            if (TestMode != value)
            {
                TestMode = value;
                UpdateRemoteMode();
            }
        }

        /// <summary>
        /// Spreads one TopMost value over every window the main form can show: itself, each
        /// floating pane's window, each registered form, and the window holding each DockForm's
        /// pane.
        /// </summary>
        public void SetTopMost(bool value)
        {
            if (TopMost != value)
            {
                TopMost = value;
            }

            foreach (DockPane dockPane in dockPanel.Panes)
            {
                if (dockPane == null)
                {
                    continue;
                }

                // Docked panes live inside the main window; only floating panes have a separate
                // window whose TopMost is set here.
                if (dockPane.IsFloat)
                {
                    Form floatWindow = dockPane.FloatWindow;
                    if (floatWindow == null)
                    {
                        continue;
                    }

                    if (floatWindow.TopMost != value)
                    {
                        floatWindow.TopMost = value;
                    }
                }
            }

            // The registered form list is walked separately because the pane loop above only
            // reaches float windows, not the forms themselves.
            foreach (LORREVEXForm dockForm in LORREVEXForms)
            {
                if (dockForm == null)
                {
                    continue;
                }

                if (dockForm.TopMost != value)
                {
                    dockForm.TopMost = value;
                }

                // Only DockForms live in a pane whose parent form can be a separate float window.
                // Other LORREVEXForms only get their own TopMost set above.
                if (!(dockForm is DockForm))
                {
                    continue;
                }

                // The pane's ParentForm also receives the value; the equality check skips windows
                // already set, such as float windows handled in the pane loop.
                DockForm df = dockForm as DockForm;
                DockPane pane = df.Pane;
                if (pane != null)
                {
                    Form floatWindow = pane.ParentForm;
                    if (floatWindow != null)
                    {
                        if (floatWindow.TopMost != value)
                        {
                            floatWindow.TopMost = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UpdateRemoteMode runs only when the level really changes, after the new level is stored.
        /// </summary>
        public void SetUserLevel(UserLevel value)
        {
            if (UserLevel != value)
            {
                UserLevel = value;
                UpdateRemoteMode();
            }
        }

        /// <summary>
        /// The value is looked up by setup name and value name and assigned untyped through
        /// RawValue, leaving conversion to SetupValue. A missing setup and a missing value end in
        /// the same exception, e.g. "User setting not found for Serial:Baud".
        /// </summary>
        public void SetUserSettingsValue(string settingsName, string valueName, object value)
        {
            NamedSetup setup = Options.UserSettings.GetNamedSetupByName(settingsName);
            if (setup != null)
            {
                SetupValue setupValue = setup.GetSetupValueByName(valueName);
                if (setupValue != null)
                {
                    setupValue.RawValue = value;
                    return;
                }
            }
            throw new Exception(String.Format("User setting not found for {0}:{1}", settingsName, valueName));
        }

        /// <summary>
        /// Renames every DockForm whose persist string or caption equals title, setting tab text
        /// and caption alike. After a rename the old caption no longer matches, so later calls by
        /// title need the persist string, which the rename leaves unchanged.
        /// </summary>
        public void SetWindowTitle(string title, string value)
        {
            foreach (LORREVEXForm dockForm in LORREVEXForms)
            {
                if (dockForm is DockForm)
                {
                    DockForm df = dockForm as DockForm;
                    if (((df.GetPersistString() == title) || (dockForm.Text == title)))
                    {
                        df.TabText = value;
                        dockForm.Text = value;
                    }
                }
            }
        }

        /// <summary>
        /// IsEmbedded is read here, so it has to be set before Show runs; ShowToolmonitorEmbedded
        /// relies on that to open an embedded window with end-user docking off. This method hides
        /// Form.Show instead of overriding it, so the docking flag is refreshed only when Show is
        /// called through a MainForm reference.
        /// </summary>
        public void Show()
        {
            dockPanel.AllowEndUserDocking = !IsEmbedded;
            base.Show();
        }

        public void ShowDockForm(DockForm dockForm)
        {
            dockForm.Show(dockPanel);
        }

        /// <summary>
        /// While statusLineUsed is true the message is silently ignored. Showing the strip changes
        /// the client area, so label width and dock panel size are recomputed right after; Update
        /// paints the strip at once instead of waiting for the next message loop pass.
        /// </summary>
        public void ShowInfo(string message)
        {
            if (!statusLineUsed)
            {
                toolStripStatusLabel.Text = message;
                statusStrip.Visible = true;
                statusStrip.SendToBack();
                AdjustStatusLabel();
                AdjustDockPanelSize();
                statusStrip.Update();
            }
        }

        /// <summary>
        /// Does nothing when the overview form was never created.
        /// </summary>
        public void ShowLogicDesignersOverview()
        {
            if (LogicDesignersOverview != null)
            {
                LogicDesignersOverview.Show(dockPanel);
            }
        }

        /// <summary>
        /// Does nothing when the control form was never created.
        /// </summary>
        public void ShowLogicDesignersControl()
        {
            if (LogicDesignersControl != null)
            {
                LogicDesignersControl.Show(dockPanel);
            }
        }

        /// <summary>
        /// The menu is always shown; updateOptions only decides whether the choice is also written
        /// into the layout options. ShowToolmonitorEmbedded passes false when restoring, so leaving
        /// embedded mode does not touch the stored layout.
        /// </summary>
        public void ShowMainMenu(bool updateOptions)
        {
            SetMainMenuVisible(true);
            if (updateOptions)
            {
                Options.MainFormLayout.ShowMainMenu = true;
            }
            showMainMenuToolStripMenuItem.Checked = true;
            AdjustDockPanelSize();
        }

        #region ShowModalWindow
        
        /// <summary>
        /// Runs the options dialog in a loop: OK applies and ends, Cancel ends without applying,
        /// Retry applies and reopens the dialog, and any other result reopens it without applying.
        /// OnShowOptions can veto the whole dialog before it opens.
        /// </summary>
        public void ShowOptions()
        {
            if (!OnShowOptions())
            {
                return;
            }

            // loadedSetup keeps the setup from the first pass only, so after one or more Retry
            // rounds lastLoadedOptions still holds the state from before the dialog first opened.
            string loadedSetup = "";
            while (true)
            {
                string setup = GetSetup();
                if (loadedSetup == "")
                {
                    loadedSetup = setup;
                }

                // The preset name is captured before the dialog runs and handed to
                // LoadPresetFromString together with the edited setup.
                string tempPreset = CurrentPreset;

                // The dialog type comes from Program.OptionsDialogType and must have a constructor
                // taking (MainForm, string); the string passed is the current setup from GetSetup.
                ConstructorInfo ci = Program.OptionsDialogType.GetConstructor(new Type[] { typeof(MainForm), typeof(string) });
                if (ci == null)
                {
                    throw new Exception("Constructor not found for options dialog");
                }
                OptionsDialog options = (OptionsDialog)ci.Invoke(new Object[] { this, setup });

                // The dialog follows the main window's TopMost so it is not hidden behind a
                // top-most main window.
                if (options.TopMost != TopMost)
                {
                    options.TopMost = TopMost;
                }
                DialogResult result = options.ShowOptionsDialog(Program.OptionsType);
                if (result == DialogResult.Cancel)
                {
                    return;
                }
                if (result == DialogResult.OK)
                {
                    ClearLastError();
                    LoadPresetFromString(options.Setup, tempPreset);
                    lastLoadedOptions = loadedSetup;
                    // Embedded tools skip both the change check and the save prompt.
                    if (!Program.IsEmbeddedTool)
                    {
                        CheckOptionsChanged();
                        if (optionsChanged)
                        {
                            // onlyLayoutChanged picks the wording, giving either "The Layout was
                            // changed. Save changes to X?" or "The Options were changed. ...";
                            // only Yes saves the preset.
                            if (MessageBox.Show((onlyLayoutChanged ? "The Layout was" : "The Options were") + " changed" + ". Save changes to " + CurrentPreset + "?", "Options changed", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                TrySaveCurrentPreset();
                            }
                        }
                    }
                    return;
                }
                // Retry applies the edited setup without any save prompt and loops, so the next
                // dialog is built from GetSetup with those changes already in it.
                if (result == DialogResult.Retry)
                {
                    ClearLastError();
                    LoadPresetFromString(options.Setup, tempPreset);
                }
            }
        }

        public void ShowScriptEngine()
        {
            this.ScriptEngine.Show(dockPanel);
        }
                
        /// <summary>
        /// Embeds the whole main window into a foreign parent window or returns it to the desktop.
        /// The first call with show true saves the normal window state; later calls with show true
        /// only reparent, move or resize; show false restores only when currently embedded.
        /// </summary>
        public void ShowToolmonitorEmbedded(IntPtr parent, int left, int top, int width, int height, bool setSize, bool show)
        {
            if (show)
            {
                if (!IsEmbedded)
                {
                    // FillLayoutOptions runs before any window property is changed, while the form
                    // still has its normal layout; the restore branch below reads Location and
                    // Size back from Options.MainFormLayout.
                    FillLayoutOptions();
                    // IsEmbedded is set before Show so that the Show method of this class turns
                    // end-user docking off.
                    IsEmbedded = true;
                    // Border style, taskbar flag, visibility and window state go into fields only
                    // the restore branch reads; this branch runs only when not embedded, so
                    // repeated embed calls cannot overwrite them.
                    formBorderStyle = this.FormBorderStyle;
                    FormBorderStyle = FormBorderStyle.None;
                    showInTaskBar = ShowInTaskbar;
                    ShowInTaskbar = false;
                    visible = Visible;
                    formWindowState = WindowState;
                    ParentWindow = parent;
                    Show();
                    WindowState = FormWindowState.Normal;

                    // Floating dock forms are hidden and every DockForm loses its close button;
                    // the restore branch turns close buttons back on but does not show the hidden
                    // float forms again.
                    foreach (LORREVEXForm dockForm in LORREVEXForms)
                    {
                        if (dockForm is DockForm)
                        {
                            DockForm df = dockForm as DockForm;
                            if (df.IsFloat)
                            {
                                df.Hide();
                            }
                            df.CloseButton = false;
                        }
                    }

                    if (Location.X != left || Location.Y != top)
                    {
                        Location = new Point(left, top);
                    }

                    // Without setSize the host only positions the window and its size stays as it
                    // was.
                    if (setSize)
                    {
                        if (Size.Width != width || Size.Height != height)
                        {
                            Size = new Size(width, height);
                        }
                    }

                    // False here matches ShowMainMenu(false) on restore; in ShowMainMenu that flag
                    // decides whether the layout options are written.
                    HideMainMenu(false);
                    contextMenuStrip.Enabled = false;
                    this.ContextMenuStrip = null;
                    dockPanel.AllowEndUserDocking = false;
                    dockPanel.AllowEndUserNestedDocking = false;
                }
                else
                {
                    // Already embedded: parent, visibility, position and size are brought up to
                    // date, each only when it differs.
                    if (ParentWindow != parent)
                    {
                        ParentWindow = parent;
                    }
                    if (!Visible)
                    {
                        Show();
                    }
                    if (Location.X != left || Location.Y != top)
                    {
                        Location = new Point(left, top);
                    }
                    if (setSize)
                    {
                        if (Size.Width != width || Size.Height != height)
                        {
                            Size = new Size(width, height);
                        }
                    }
                }
            }
            else
            {
                if (IsEmbedded)
                {
                    // The parent becomes the desktop window again and the form is hidden while
                    // border style, bounds and window state are put back; it is shown again only
                    // if it was visible before embedding.
                    IsEmbedded = false;
                    ParentWindow = GetDesktopWindow();
                    Hide();
                    FormBorderStyle = formBorderStyle;
                    Location = new Point(Options.MainFormLayout.Location.X, Options.MainFormLayout.Location.Y);
                    Size = new Size(Options.MainFormLayout.Size.Width, Options.MainFormLayout.Size.Height);
                    WindowState = formWindowState;
                    if (visible)
                    {
                        Show();
                    }
                    ShowInTaskbar = showInTaskBar;
                    ShowMainMenu(false);
                    ContextMenuStrip = contextMenuStrip;
                    contextMenuStrip.Enabled = true;
                    dockPanel.AllowEndUserDocking = true;
                    dockPanel.AllowEndUserNestedDocking = true;

                    foreach (LORREVEXForm dockForm in LORREVEXForms)
                    {
                        if (dockForm is DockForm)
                        {
                           DockForm df = dockForm as DockForm;
                           df.CloseButton = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a display request to every DockForm whose persist string or caption equals
        /// title, handling each match. Forms marked ShowModalFromToolsMenu always open as modal
        /// dialogs and ignore mode; the others follow mode: 0 plain docking, 1 to 10 that
        /// DockState, 11 embedding into parent. Any other mode does nothing.
        /// </summary>
        public void ShowWindow(string title, int mode, bool activate, int x, int y, int w, int h, bool setPos, bool setSize, bool dockFull, IntPtr parent)
        {
            foreach (LORREVEXForm dockForm in LORREVEXForms)
            {
                if (dockForm is DockForm)
                {
                    DockForm df = dockForm as DockForm;
                    if (((df.GetPersistString() == title) || (dockForm.Text == title)))
                    {
                        // ShowDialog blocks until the modal form closes, so neither this call nor
                        // the handling of further matching forms continues before then.
                        if (df.ShowModalFromToolsMenu)
                        {
                            df.Hide();
                            df.UnDock();
                            // An embedded form is brought back to the desktop with its saved
                            // border, location and size before the requested position and size are
                            // applied.
                            if (df.IsEmbedded)
                            {
                                df.ParentWindow = GetDesktopWindow();
                                df.FormBorderStyle = df.OldFormBorderStyle;
                                df.Location = df.OldLocation;
                                df.Size = df.OldSize;
                                df.IsEmbedded = false;
                                df.IsDockFull = false;
                            }
                            if (setPos)
                            {
                                Point newPos = new Point(x, y);
                                if (df.Location != newPos)
                                {
                                    df.Location = newPos;
                                }
                            }
                            if (setSize)
                            {
                                Size newSize = new Size(w, h);
                                if (df.Size != newSize)
                                {
                                    df.Size = newSize;
                                }
                            }
                            df.ShowDialog();
                        }
                        else
                        {
                            switch (mode)
                            {
                                case 0:
                                    {
                                        // Mode 0 first undoes embedding, then uses the plain
                                        // Show(dockPanel) overload without a dock state.
                                        if (df.IsEmbedded)
                                        {
                                            df.Hide();
                                            df.ParentWindow = GetDesktopWindow();
                                            df.FormBorderStyle = df.OldFormBorderStyle;
                                            df.Location = df.OldLocation;
                                            df.Size = df.OldSize;
                                            df.IsEmbedded = false;
                                            df.IsDockFull = false;
                                        }
                                        df.Show(dockPanel);
                                        // Position and size apply to the window holding the pane,
                                        // such as a float window, not to the dock form itself;
                                        // with no pane or no parent form they are skipped.
                                        if (setPos)
                                        {
                                            if (df.Pane != null)
                                            {
                                                if (df.Pane.ParentForm != null)
                                                {
                                                    Point newPos = new Point(x, y);
                                                    if (newPos != df.Pane.ParentForm.Location)
                                                    {
                                                        df.Pane.ParentForm.Location = newPos;
                                                    }
                                                }
                                            }
                                        }
                                        if (setSize)
                                        {
                                            if (df.Pane != null)
                                            {
                                                if (df.Pane.ParentForm != null)
                                                {
                                                    Size newSize = new Size(w, h);
                                                    if (newSize != df.Pane.ParentForm.Size)
                                                    {
                                                        df.Pane.ParentForm.Size = newSize;
                                                    }
                                                }
                                            }
                                        }
                                        if (activate)
                                        {
                                            Activate(df);
                                        }
                                        break;
                                    }
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 7:
                                case 8:
                                case 9:
                                case 10:
                                    {
                                        if (df.IsEmbedded)
                                        {
                                            df.ParentWindow = GetDesktopWindow();
                                            df.FormBorderStyle = df.OldFormBorderStyle;
                                            df.Location = df.OldLocation;
                                            df.Size = df.OldSize;
                                            df.IsEmbedded = false;
                                            df.IsDockFull = false;
                                        }
                                        // The mode number is cast straight to DockState, so values
                                        // 1 to 10 must line up with that enumeration; mode 1, for
                                        // example, becomes (DockState)1.
                                        df.Show(dockPanel, (DockState)mode);
                                        if (setPos)
                                        {
                                            if (df.Pane != null)
                                            {
                                                if (df.Pane.ParentForm != null)
                                                {
                                                    Point newPos = new Point(x, y);
                                                    if (newPos != df.Pane.ParentForm.Location)
                                                    {
                                                        df.Pane.ParentForm.Location = newPos;
                                                    }
                                                }
                                            }
                                        }
                                        if (setSize)
                                        {
                                            if (df.Pane != null)
                                            {
                                                if (df.Pane.ParentForm != null)
                                                {
                                                    Size newSize = new Size(w, h);
                                                    if (newSize != df.Pane.ParentForm.Size)
                                                    {
                                                        df.Pane.ParentForm.Size = newSize;
                                                    }
                                                }
                                            }
                                        }
                                        if (activate)
                                        {
                                            Activate(df);
                                        }
                                        break;
                                    }
                                // Mode 11 embeds the form into parent. Old border, location and
                                // size are saved only when the form is not yet embedded, so
                                // repeated mode 11 calls keep the original values for a later
                                // restore.
                                case 11:
                                    {
                                        if (df.IsEmbedded)
                                        {
                                            df.UnDock();
                                        }
                                        else
                                        {
                                            // Makes DotNet framework internal initialization happen before change of parent
                                            if (df.FirstEmbedding)
                                            {
                                                df.Show(dockPanel, DockState.Float);
                                                df.FirstEmbedding = false;
                                            }

                                            df.UnDock();
                                            df.OldFormBorderStyle = df.FormBorderStyle;
                                            df.OldLocation = df.Location;
                                            df.OldSize = df.Size;
                                            df.FormBorderStyle = FormBorderStyle.None;
                                            df.IsEmbedded = true;
                                        }
                                        if (df.ParentWindow != parent)
                                        {
                                            df.ParentWindow = parent;
                                        }
                                        df.IsDockFull = dockFull;
                                        // The single | evaluates both sides; dockFull alone also
                                        // forces the given bounds, e.g. setPos false with dockFull
                                        // true still moves the form to (x, y).
                                        if (setPos | dockFull)
                                        {
                                            Point newPos = new Point(x, y);
                                            if (df.Location != newPos)
                                            {
                                                df.Location = newPos;
                                            }
                                        }
                                        if (setSize | dockFull)
                                        {
                                            Size newSize = new Size(w, h);
                                            if (df.Size != newSize)
                                            {
                                                df.Size = newSize;
                                            }
                                        }
                                        // Show without the dock panel displays the form as a plain
                                        // window inside parent.
                                        df.Show();
                                        if (activate)
                                        {
                                            Activate(df);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        public void StopScriptFromMainForm()
        {
            ScriptEngine.TryStopScript();
        }

        /// <summary>
        /// Empty in the base class; derived main forms override it to react to a trace view double
        /// click.
        /// </summary>
        public virtual void TraceViewDoubleClick(Object sender, TraceViewDoubleClickEventArgs e)
        {
        }

        /// <summary>
        /// The file goes into Program.DataPath and is written only when it does not yet exist;
        /// every error, including a bad data path, is swallowed, so the caller cannot tell whether
        /// the file was created.
        /// </summary>
        public void TryCreateFileFromRessource(string fileName, byte[] buffer)
        {
            try
            {
                tryCreateFileFromRessourceStatic(Program.DataPath + "\\" + fileName, buffer);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the bundled report and chart libraries next to the executable, each only if
        /// missing. The helper has its own try, so one failed write does not stop the others.
        /// </summary>
        public static void ExtractFastReportDlls()
        {
            try
            {
                string path = Path.GetDirectoryName(Application.ExecutablePath);
                tryCreateFileFromRessourceStatic(path + "\\FastReport.Bars.dll", RunTimeResource.FastReport_Bars);
                tryCreateFileFromRessourceStatic(path + "\\FastReport.Editor.dll", RunTimeResource.FastReport_Editor);
                tryCreateFileFromRessourceStatic(path + "\\FastReport.dll", RunTimeResource.FastReport);
                tryCreateFileFromRessourceStatic(path + "\\System.Windows.Forms.DataVisualization.dll", RunTimeResource.System_Windows_Forms_DataVisualization);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The resource bytes pass through Decompress before writing; an existing file is never
        /// overwritten, even if its content differs.
        /// </summary>
        private static void tryCreateFileFromRessourceStatic(string fullPath, byte[] buffer)
        {
            try
            {
                if (!File.Exists(fullPath))
                {
                    byte[] bufferCopy = Decompress(buffer);
                    using (Stream stream = File.Create(fullPath))
                    {
                        // GetLength(0) is the length of the one-dimensional array, so the whole
                        // decompressed buffer is written.
                        stream.Write(bufferCopy, 0, bufferCopy.GetLength(0));
                        stream.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the object stored by the four-argument TrySaveToRegistry, deserialized as type,
        /// or null when the key or value is missing or anything throws, including stored XML that
        /// does not match type.
        /// </summary>
        public object TryLoadFromRegistry(string scope, string control, string property, Type type)
        {
            object value = null;
            try
            {
                // The key path is Software\LORREVEX Elektronik\<AssemblyTitle>\scope\control, and
                // it must match the path used by the four-argument TrySaveToRegistry.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\LORREVEX Elektronik\{0}\{1}\{2}", AssemblyTitle, scope, control), false);
                if (key != null)
                {
                    // The value is read as a string; a value of any other registry kind makes s
                    // null and the method returns null.
                    string s = key.GetValue(property) as string;
                    key.Close();
                    if (s != null)
                    {
                        XmlSerializer s2 = new XmlSerializer(type);
                        System.IO.StringReader reader = new System.IO.StringReader(s);
                        value = s2.Deserialize(reader);
                    }
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Counterpart of the three-argument TrySaveToRegistry: the key is scope directly below the
        /// vendor key under Software, without AssemblyTitle in the path. Missing keys, missing
        /// values and any exception all give null.
        /// </summary>
        public object TryLoadFromRegistry(string scope, string name, Type type)
        {
            object value = null;
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\LORREVEX Elektronik\{0}", scope), false);
                if (key != null)
                {
                    string s = key.GetValue(name) as string;
                    key.Close();
                    if (s != null)
                    {
                        // Strings come back as stored because the matching save writes them raw;
                        // every other type is read as XML.
                        if (type == typeof(string))
                        {
                            value = s;
                        }
                        else
                        {
                            XmlSerializer s2 = new XmlSerializer(type);
                            System.IO.StringReader reader = new System.IO.StringReader(s);
                            value = s2.Deserialize(reader);
                        }
                    }
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Serializes value as XML and stores it as a string value named property; returns true
        /// only when the write reached the registry. A null value writes nothing and returns false.
        /// </summary>
        public bool TrySaveToRegistry(object value, string scope, string control, string property)
        {
            bool ret = false;
            try
            {
                StringBuilder s = new StringBuilder();
                if (value != null)
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(value.GetType());
                    // No XML declaration, an empty default namespace mapping and entitized
                    // newlines keep the stored text short and on one line; a bool true, for
                    // example, is stored as <boolean>true</boolean>.
                    using (XmlWriter xmlWriter = XmlWriter.Create(s, new XmlWriterSettings
                        {
                            OmitXmlDeclaration = true,
                            NewLineHandling = NewLineHandling.Entitize
                        }))
                    {
                        xmlSerializer.Serialize(xmlWriter, value, new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) }));
                    }
                    // CreateSubKey opens the key or creates the whole path; this path has to stay
                    // in step with the four-argument TryLoadFromRegistry.
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(String.Format(@"Software\LORREVEX Elektronik\{0}\{1}\{2}", AssemblyTitle, scope, control), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        key.SetValue(property, s.ToString(), RegistryValueKind.String);
                        key.Close();
                        ret = true;
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Strings are stored as they are and everything else as XML, which the three-argument
        /// TryLoadFromRegistry reverses. A null value reaches value.GetType(), ends in the catch,
        /// and the method returns false.
        /// </summary>
        public bool TrySaveToRegistry(object value, string scope, string name)
        {
            bool ret = false;
            try
            {
                StringBuilder s = new StringBuilder();
                if (value is string)
                {
                    s.Append(value);
                }
                else
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(value.GetType());
                    using (XmlWriter xmlWriter = XmlWriter.Create(s, new XmlWriterSettings
                        {
                            OmitXmlDeclaration = true,
                            NewLineHandling = NewLineHandling.Entitize
                        }))
                    {
                        xmlSerializer.Serialize(xmlWriter, value, new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) }));
                    }
                }
                RegistryKey key = Registry.CurrentUser.CreateSubKey(String.Format(@"Software\LORREVEX Elektronik\{0}", scope), RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (key != null)
                {
                    key.SetValue(name, s.ToString(), RegistryValueKind.String);
                    key.Close();
                    ret = true;
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Failures while starting auto save are logged as warnings and not passed on; without a
        /// Logger they are dropped silently.
        /// </summary>
        public void TryStartAutoSave()
        {
            try
            {
                StartAutoSave();
            }
            catch (Exception ex)
            {
                if (Logger != null)
                {
                    Logger.Log(GetType().ToString(), LogLevel.Warning, ex);
                }
            }
        }

        /// <summary>
        /// UpdateMenuMode runs after the flag is cleared so the menus reflect the unlocked state.
        /// </summary>
        public void UnlockProjectChangesAndExit()
        {
            lockProjectChangesAndExit = false;
            UpdateMenuMode();
        }

        /// <summary>
        /// Builds the caption in fixed order: title "Tool", instance "2", preset "C:\p\a.xml" and
        /// only layout changes give "Tool 2 a.xml+", with "*" instead of "+" when options changed.
        /// extention and TitleExtension follow without a separating space, then any test-version
        /// warning.
        /// </summary>
        public virtual void UpdateTitle(string extention)
        {
            StringBuilder title = new StringBuilder();
            title.Append(Options.GeneralOptions.ApplicationTitle);
            if (Program.Instance != string.Empty)
            {
                title.Append(" ");
                title.Append(Program.Instance);
            }
            if (CurrentPreset != string.Empty)
            {
                title.Append(" ");
                title.Append(Path.GetFileName(CurrentPreset));
            }
            if (optionsChanged)
            {
                title.Append(onlyLayoutChanged ? "+" : "*");
            }

            if (!string.IsNullOrEmpty(extention))
            {
                title.Append(extention);
            }

            if (TitleExtension != string.Empty)
            {
                title.Append(TitleExtension);
            }

            // The description appears only for a program test version; a framework test version
            // alone gets the generic warning.
            if (Program.ProgramTestVersion || Program.FrameworkTestVersion)
            {
                if (Program.ProgramTestVersion && !string.IsNullOrEmpty(Program.ProgramTestVersionDescription))
                {
                    title.Append(" - Internal test version (");
                    title.Append(Program.ProgramTestVersionDescription);
                    title.Append("), not suitable for production use!");
                }
                else
                {
                    title.Append(" - Internal test version, not suitable for production use!");
                }
            }

            Text = title.ToString();
            // NotifyIcon accepts at most 63 characters of text and throws on longer text, so a
            // caption of 64 characters or more falls back to AssemblyTitle.
            notifyIcon.Text = Text.Length < 64 ? Text : AssemblyTitle;
        }

        /// <summary>
        /// Control.Update paints already invalidated areas of each matching form right away;
        /// nothing is invalidated here, so only pending paints are done.
        /// </summary>
        public void UpdateWindow(string title)
        {
            foreach (LORREVEXForm dockForm in LORREVEXForms)
            {
                if (dockForm is DockForm)
                {
                    DockForm df = dockForm as DockForm;
                    if (((df.GetPersistString() == title) || (dockForm.Text == title)))
                    {
                        df.Update();
                    }
                }
            }
        }

        /// <summary>
        /// True once one or more user screens are configured in the script engine options.
        /// </summary>
        public virtual bool VisualizationActive()
        {
            return (Options.ScriptEngineOptions.NumberUserScreens > 0);
        }
        #endregion

        #region Helper
        /// <summary>
        /// Splits at the first dot only: "a.b.c" leaves name as "a" and returns "b.c"; without a
        /// dot, name is just trimmed and an empty string is returned. Both parts are trimmed.
        /// </summary>
        protected static string GetAttribute(ref string name)
        {
            string[] protoName = name.Split(new[] { '.' }, 2);
            name = protoName[0].Trim();
            return protoName.Length > 1 ? protoName[1].Trim() : string.Empty;
        }

        /// <summary>
        /// Splits into up to three parts: "a.b.c" gives name "a", attribute1 "b", attribute2 "c";
        /// "a.b" gives "a", "b" and empty; further dots stay in attribute2, so "a.b.c.d" gives
        /// "c.d".
        /// </summary>
        protected static void GetAttributes(ref string name, out  string attribute1, out string attribute2)
        {
            attribute1 = GetAttribute(ref name);
            attribute2 = GetAttribute(ref attribute1);
        }
 
        /// <summary>
        /// Reparents the form into a foreign window without a border at the given bounds; hiding
        /// does not restore parent or border, so the caller has to handle that.
        /// </summary>
        protected static void ShowEmbeddedForm(LORREVEXForm embeddedForm, IntPtr parent, int left, int top, int width, int height, bool show)
        {
            if (show)
            {
                embeddedForm.ParentWindow = parent;
                embeddedForm.FormBorderStyle = FormBorderStyle.None;
                embeddedForm.Location = new Point(left, top);
                embeddedForm.Size = new Size(width, height);
                embeddedForm.Show();
            }
            else
            {
                embeddedForm.Hide();
            }
        }
        #endregion
        #region Misc

        /// <summary>
        /// Registers with the card name check on; a null form is ignored.
        /// </summary>
        protected void AddDockForm(LORREVEXForm lorrevexForm)
        {
            if (lorrevexForm != null)
            {
                AddDockForm(lorrevexForm, true);
            }
        }

        /// <summary>
        /// Adds the form to the registered list once; a form already listed is skipped with no
        /// checks and no error. A DockForm must not reuse the persist string of a registered
        /// DockForm, since title lookups such as ShowWindow match on it. With checkCardName, a Card
        /// with a non-empty default name must not reuse another Card's name. Both rules throw
        /// before the list changes.
        /// </summary>
        protected void AddDockForm(LORREVEXForm lorrevexForm, bool checkCardName)
        {
            if (lorrevexForm != null)
            {
                if (!LORREVEXForms.Contains(lorrevexForm))
                {
                    if (lorrevexForm is DockForm)
                    {
                       DockForm DockForm1 = lorrevexForm as DockForm;
                       string PersistString1 = DockForm1.GetPersistString();
                       foreach (LORREVEXForm DockForm2 in LORREVEXForms)
                       {
                          if (DockForm2 is DockForm)
                          {
                             DockForm DockForm = (DockForm)DockForm2;
                             string persistString = DockForm.GetPersistString();
                             if (PersistString1 == persistString)
                             {
                                throw new Exception(String.Format("Duplicate persist string defined: {0} for forms: {1} and {2}", PersistString1, lorrevexForm.Text, DockForm2.Text));
                             }
                          }
                       }
                    }
                    if (checkCardName)
                    {
                       if (lorrevexForm is Card)
                       {
                          Card DockCard = lorrevexForm as Card;
                          if (DockCard.CardParameter != null)
                          {
                             string DefaultName = DockCard.CardParameter.DefaultName;
                             // Empty default names are exempt from the uniqueness check on both
                             // sides of the comparison.
                             if (DefaultName != string.Empty)
                             {
                                foreach (LORREVEXForm DockForm2 in LORREVEXForms)
                                {
                                   if (DockForm2 is Card)
                                   {
                                      Card DockCard2 = (Card)DockForm2;
                                      if (DockCard2.CardParameter != null)
                                      {
                                         string cardName = DockCard2.CardParameter.DefaultName;
                                         if (cardName != string.Empty)
                                         {
                                            if (DefaultName == cardName)
                                            {
                                               throw new Exception(String.Format("Duplicate default card name defined: {0} for forms: {1} and {2}", DefaultName, lorrevexForm.Text, DockForm2.Text));
                                            }
                                         }
                                      }
                                   }
                                }
                             }
                          }
                       }
                    }
                    LORREVEXForms.Add(lorrevexForm);
                }
            }
        }

        protected void AddDockForm(LORREVEXForm lorrevexForm, ToolStripItem menuItem)
        {
            if (lorrevexForm != null)
            {
                AddDockForm(lorrevexForm, menuItem, true);
            }
        }

        /// <summary>
        /// After registering, the menu item gets the form in Tag, the shared click handler and the
        /// form's caption, and the form gets the item as MainMenuItem, which DeinitializeForms uses
        /// to detach the handler again.
        /// </summary>
        protected void AddDockForm(LORREVEXForm lorrevexForm, ToolStripItem menuItem, bool checkCardName)
        {
            if (lorrevexForm != null)
            {
                AddDockForm(lorrevexForm, checkCardName);
                menuItem.Tag = lorrevexForm;
                menuItem.Click += new EventHandler(DockFormToolStripMenuItemClick);
                menuItem.Text = lorrevexForm.Text;
                lorrevexForm.MainMenuItem = menuItem;
            }
        }

        protected void AddDockForm(LORREVEXForm dockForm, ToolStripItem menuItem, string menuText)
        {
            if (dockForm != null)
            {
                AddDockForm(dockForm, menuItem, menuText, true);
            }
        }

        /// <summary>
        /// Unlike the overload without menuText, this one puts menuText on the item and does not
        /// set the form's MainMenuItem.
        /// </summary>
        protected void AddDockForm(LORREVEXForm dockForm, ToolStripItem menuItem, string menuText, bool checkCardName)
        {
            if (dockForm != null)
            {
                AddDockForm(dockForm, checkCardName);
                menuItem.Tag = dockForm;
                menuItem.Click += new EventHandler(DockFormToolStripMenuItemClick);
                menuItem.Text = menuText;
            }
        }

        /// <summary>
        /// Registers a new DeviceList form on its menu item, then makes that item and its separator
        /// visible and usable.
        /// </summary>
        protected void AddFtdiDeviceList()
        {
            AddDockForm(new DeviceList(Logger, "FTDI device list", 10000), fTDIDeviceListToolStripMenuItem);
            fTDIDeviceListSpaceToolStripMenuItem.Visible = true;
            fTDIDeviceListToolStripMenuItem.Visible = true;
            fTDIDeviceListToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Hands the message to the trace view; the string overload below wraps its text in a
        /// coloured TraceBoxMessage before calling this.
        /// </summary>
        protected void AddLogLine(object message)
        {
            Trace.AddLogLine(message);
        }

        /// <summary>
        /// Prefixes the message with a tenth-of-second timestamp and its direction, e.g.
        /// "14:03:07.4 Write ABC", and colours writes green and reads blue.
        /// </summary>
        protected void AddLogLine(string message, bool send)
        {
            DateTime now = DateTime.Now;
            string time = now.ToString("HH:mm:ss.f");
            string direction = send ? "Write" : "Read";

            string msg = String.Format("{0} {1} {2}", time, direction, message);
            AddLogLine(new TraceBoxMessage(msg, send ? Color.Green : Color.Blue));
        }

        /// <summary>
        /// Keeps the dock panel filling MainFormPanel's client area; callers run it after changes
        /// to that space, such as showing the status strip or the main menu.
        /// </summary>
        protected void AdjustDockPanelSize()
        {
            if (dockPanel.Size != MainFormPanel.ClientSize)
            {
                dockPanel.Size = MainFormPanel.ClientSize;
            }
        }

        /// <summary>
        /// The label is kept 52 pixels narrower than the strip's client area, so a 400 pixel strip
        /// gives a 348 pixel label.
        /// </summary>
        protected void AdjustStatusLabel()
        {
            toolStripStatusLabel.Width = statusStrip.ClientSize.Width - 52;
        }

        /// <summary>
        /// Acts only when hardware is inactive: logs a critical warning naming the host system, or
        /// the words "host system" when none is set, and sets the global disabled flag and the
        /// executed marker. With hardware active nothing is set, not even the marker.
        /// </summary>
        protected void CheckAndSetHardwareGenerallyDisabled()
        {
            if (!Program.HardwareActive)
            {
                string s1 = Program.HostSystem == string.Empty ? "host system" : Program.HostSystem;
                Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, String.Format("Hardware generally disabled from {0}", s1));
                CheckHardwareGenerallyDisabledExecuted = true;
                Framework.Program.HardwareGenerallyDisabled = true;
            }
        }

        /// <summary>
        /// Tears down in fixed order: extra menus, designers and registered forms only while
        /// initialized; tool monitors and remoting channels on every call; then a forced garbage
        /// collection.
        /// </summary>
        protected virtual void DeinitializeForms()
        {
            if (IsInitialized)
            {
                // IsInitialized is cleared first, so a second call, even a reentrant one, skips
                // the list teardown.
                IsInitialized = false;

                // Each extra user-screen menu is emptied before it is removed from the main menu
                // strip, and the tracking list is cleared afterwards.
                foreach (ToolStripMenuItem mainMenu in additionalUserScreenMainMenus)
                {
                    mainMenu.DropDownItems.Clear();
                    mainMenuStrip.Items.Remove(mainMenu);
                }

                additionalUserScreenMainMenus.Clear();


               // Deinitialize UserScreens
                for (int i = 0; i < designers.Count; i++)
                {
                    Designer designer = designers[i];
                    // Disposed designers are not deinitialized again, but their slot is still
                    // nulled before the list is cleared.
                    if (designer != null)
                    {
                        if (!designer.IsDisposed)
                        {
                            designer.Deinitialize();
                        }
                        designers[i] = null;
                    }
                }
                designers.Clear();

                // Deinitialize Monitors (Forms) [LORREVEX.Framework.Forms.LORREVEXForm]
                for (int i = 0; i < LORREVEXForms.Count; i++)
                {
                    // Each form is torn down inside its own try, so an exception from one form is
                    // logged and the loop goes on with the next; the slot is nulled either way.
                    try
                    {
                        LORREVEXForm lorrevexForm = LORREVEXForms[i];
                        // The shared click handler and the Tag set by AddDockForm are removed so
                        // the menu item no longer refers to the form.
                        if (lorrevexForm.MainMenuItem is ToolStripMenuItem)
                        {
                            ToolStripMenuItem menuItem = (ToolStripMenuItem)lorrevexForm.MainMenuItem;
                            menuItem.Click -= DockFormToolStripMenuItemClick;
                            menuItem.Tag = null;
                        }
                        lorrevexForm.Deinitialize();
                    }
                    catch (Exception e)
                    {
                        Logger.Log(GetType().ToString(), LogLevel.Error, e);
                        Logger.Log(GetType().ToString(), LogLevel.Debug, e.StackTrace);
                    }
                    LORREVEXForms[i] = null;
                }
                LORREVEXForms.Clear();
            }

            // Deinitialize Tools [LORREVEX.RunTime.Tool]
            if (ToolMonitors != null)
            {
                // Tool monitors are disposed one by one with the same log-and-continue handling,
                // and the whole array is dropped afterwards.
                for (int i = 0; i < ToolMonitors.Length; i++)
                {
                    Tool tool = ToolMonitors[i];
                    if (tool != null)
                    {
                        try
                        {
                            tool.Dispose();
                        }
                        catch (Exception e)
                        {
                            Logger.Log(GetType().ToString(), LogLevel.Error, e);
                            Logger.Log(GetType().ToString(), LogLevel.Debug, e.StackTrace);

                        }
                    }
                    ToolMonitors[i] = null;
                }
            }
            ToolMonitors = null;

           // ipc channel for Logical designers overview, see CreateDesignerOverview()
            if (ipcChannel != null)
            {
                try
                {
                    // A failed unregister is logged as a warning; the field is cleared either way,
                    // so a later call does not try again.
                    ChannelServices.UnregisterChannel(ipcChannel);

                }
                catch (Exception e1)
                {
                    Logger.Log(this.GetType().ToString(), LogLevel.Warning, "Can't unregsiter channel: " + e1.Message);
                }
                ipcChannel = null;
            }

            // tcp channel for LogicDesignersControl, see CreateLogicDesignersControl()
            if (tcpChannel != null)
            {
                try
                {
                    ChannelServices.UnregisterChannel(tcpChannel);
                }
                catch (Exception e1)
                {
                    Logger.Log(this.GetType().ToString(), LogLevel.Warning, "Can't unregsiter channel: " + e1.Message);
                }
                tcpChannel = null;
            }

            // Forces a full collection after every reference to forms, designers and tools has
            // been dropped from the lists and the array.
            System.GC.Collect();
        }

        /// <summary>
        /// Derived main forms can override this to add their own teardown around DeinitializeForms.
        /// </summary>
        protected virtual void DeinitializeMainForm()
        {
            DeinitializeForms();
        }

        /// <summary>
        /// Empty in the base class; derived main forms supply their own form setup here.
        /// </summary>
        protected virtual void InitializeForms()
        {
        }
        #endregion
    }
}
