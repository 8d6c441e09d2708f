/*
 * Provides part of the main window's services for a virtual interface: a text command dispatcher
 * for "Toolmonitor." keys, the form's constructors, and many accessors over shared form state. The
 * dispatcher can run in query mode, where it only reports whether a key is handled, or in execute
 * mode, where it also carries the command out. Most public methods read or change state held in
 * other parts of the partial class: the LORREVEX form list, the global variable list, Options and
 * its user settings, the status strip and a queue of event strings. The status clearing methods
 * work together through lastError and statusLineUsed, so an error text stays visible until
 * ClearLastError runs. Setup strings are only produced after UpdateOptions and FillLayoutOptions
 * have refreshed Options.
 */
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Options;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
    public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
        /// <summary>
        /// Handles one "Toolmonitor." key and returns how many keys it recognised, which is 0 or 1
        /// because each branch adds at most one. With query set to true only the count is computed
        /// and nothing is changed, so a caller can check a key before applying it. A null name
        /// throws on StartsWith.
        /// </summary>
        private int SetToolmonitorValue(string name, string value, bool query)
        {
            int ret = 0;
            // Keys without this exact, case-sensitive prefix are not handled and the method
            // returns 0.
            if (name.StartsWith("Toolmonitor."))
            {
                // After these two calls, details is compared with the command names and attribute
                // with the sub-mode names, so both must be left in that form by GetAttribute. A
                // command that needs no sub-mode is only accepted when attribute is null or empty.
                string details = GetAttribute(ref name);
                string attribute = GetAttribute(ref details);
                switch (details)
                {
                    // The value must be an integer string; it is cast to InvokeLevel without a
                    // range check. Non-numeric text makes Convert.ToInt32 throw a FormatException.
                    case "InvokeMode":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                SetSafeInvoke((InvokeLevel)Convert.ToInt32(value));
                            }
                        }
                        break;
                    case "TopMost":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                // "0" turns TopMost off and any other integer turns it on. For
                                // example, "1" and "-5" both give true.
                                SetTopMost(Convert.ToInt32(value) != 0);
                            }
                        }
                        break;
                    case "ShowWindow":
                        // The sub-mode chooses the numeric second argument of ShowWindow, and all
                        // other arguments keep their defaults. An attribute that matches no case
                        // leaves ret at 0, so the key is reported as not handled.
                        switch (attribute)
                        {
                            case "":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 0, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "Document":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 6, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "Float":
                                {
                                    ret++;
                                    if (!query)
                                    {
                                        int x = 0;
                                        int y = 0;
                                        int width = 0;
                                        int height = 0;
                                        bool xy = false;
                                        bool wh = false;
                                        // The value has the form name;x;y;width;height. For
                                        // example, "Scope;10;20;300;200" gives five parts: the
                                        // position is 10,20 and the size is 300x200, with both
                                        // flags set. "Scope;10;20" sets only the position.
                                        // "Scope;10" sets neither, because a single coordinate is
                                        // ignored.
                                        string[] floatParams = value.Split(';');
                                        string name2 = floatParams[0];
                                        if (floatParams.Length > 2)
                                        {
                                            x = Convert.ToInt32(floatParams[1]);
                                            y = Convert.ToInt32(floatParams[2]);
                                            xy = true;
                                        }
                                        // A size is only read when both width and height are
                                        // given. "Scope;10;20;300" keeps the default size and wh
                                        // stays false.
                                        if (floatParams.Length > 4)
                                        {
                                            width = Convert.ToInt32(floatParams[3]);
                                            height = Convert.ToInt32(floatParams[4]);
                                            wh = true;
                                        }
                                        ShowWindow(name2, 1, false, x, y, width, height, xy, wh, false, IntPtr.Zero);
                                    }
                                    break;
                                }
                            case "Left":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 8, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "Right":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 10, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "Top":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 7, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "Bottom":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 9, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "LeftAutoHide":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 3, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "RightAutoHide":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 5, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "TopAutoHide":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 2, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                            case "BottomAutoHide":
                                ret++;
                                if (!query)
                                {
                                    ShowWindow(value, 4, false, 0, 0, 0, 0, false, false, false, IntPtr.Zero);
                                }
                                break;
                        }
                        break;
                    case "HideWindow":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                HideWindow(value);
                            }
                        }
                        break;
                    case "LoadPreset":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                // Loads the preset file named by value. The second argument is
                                // always true in this dispatcher.
                                LoadPresetFromFile(value, true);
                            }
                        }
                        break;
                    case "SavePreset":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                SavePreset(value, true);
                                // Runs after saving so that the change-tracking baseline is reset.
                                // Without it, the state that was just saved would still count as
                                // changed.
                                AdjustLastLoadedOptions();
                            }
                        }
                        break;
                    case "SetPos":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                // string.Split always returns at least one element, so the first
                                // part is always parsed, and an empty value throws a
                                // FormatException. For example, "100" moves the form to x=100 and
                                // keeps the current Location.Y.
                                var values = value.Split(';');
                                int x = Location.X;
                                int y = Location.Y;
                                if (values.Length != 0)
                                {
                                    x = Convert.ToInt32(values[0]);
                                }
                                if (values.Length > 1)
                                {
                                    y = Convert.ToInt32(values[1]);
                                }
                                SetPos(x, y);
                            }
                        }
                        break;
                    case "SetSize":
                        if (string.IsNullOrEmpty(attribute))
                        {
                            ret++;
                            if (!query)
                            {
                                // Works the same way as SetPos. "800" changes only the width, and
                                // "800;600" sets both.
                                var values = value.Split(';');
                                int width = Size.Width;
                                int height = Size.Height;
                                if (values.Length != 0)
                                {
                                    width = Convert.ToInt32(values[0]);
                                }
                                if (values.Length > 1)
                                {
                                    height = Convert.ToInt32(values[1]);
                                }
                                SetSize(width, height);
                            }
                        }
                        break;
                    case "SetTestManagerEvent":
                        // This case compares with string.Empty only, so a null attribute does not
                        // match here, while the other cases accept null.
                        if (attribute == string.Empty)
                        {
                            ret++;
                            if (!query)
                            {
                                SetTestManagerEvent(value);
                            }
                        }
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Blocks until the asynchronous operation completes. It polls the wait handle every 1 ms
        /// and calls HandleRemotingInvokeList between polls, so queued remoting invocations keep
        /// being processed while this thread waits. There is no timeout.
        /// </summary>
        private void Wait(IAsyncResult asyncResult)
        {
            while (!asyncResult.AsyncWaitHandle.WaitOne(1, false))
            {
                HandleRemotingInvokeList();
            }
        }

        #region ivirtualinterfacedatacacheprovider
        protected ToolStripMenuItem SetupToolStripMenuItem
        {
            get
            {
                return setupToolStripMenuItem;
            }
        }
        private readonly List<VirtualInterfaceRegisteredName> registeredNames = new List<VirtualInterfaceRegisteredName>();
        private List<ValidVirtualInterfaceName> validVirtualInterfaceNames = null;
        private bool namesRegistered = false;

        protected readonly List<LORREVEXForm> LORREVEXForms = new List<LORREVEXForm>();
        protected TestMode TestMode = TestMode.None;
        protected UserLevel UserLevel = UserLevel.Developer;
        private readonly List<RemotingInvokeListEntry> remotingInvokeList = new List<RemotingInvokeListEntry>();
        private readonly Dictionary<string, object> testManagerEventQueue = new Dictionary<string, object>();
        /// <summary>
        /// Starts empty and is exposed read-only through CurrentPreset.
        /// </summary>
        private string currentPreset = string.Empty;
        /// <summary>
        /// Cleared together with lastLoadedOptionsWithoutLayout by AdjustLastLoadedOptions.
        /// </summary>
        protected string lastLoadedOptions = string.Empty;
        private string lastLoadedOptionsWithoutLayout = string.Empty;

        private System.ComponentModel.IContainer components = null;

        #region Constructor

        /// <summary>
        /// Parameterless constructor. It creates its own Program, does not touch lastError, and
        /// skips all the program-driven menu, splash and preset setup done by the other
        /// constructor.
        /// </summary>
        public MainForm()
        {
            RegisteredTestManagers = new TestManagerCollection();
            ToolMonitors = new Tool[0];
            ToolmonitorLockIdent = string.Empty;

            DesignerUserControls = new List<Type>();
            lastAutoSave = string.Empty;
            firstInit = true;
            Program = new Program();
            SafeInvoke = InvokeLevel.Medium;
            SetTestModeEnabled = true;
            globalVariableList = new GlobalVariableList();
            // The handler is attached before InitializeComponent, so changes to global variables
            // are reported from the start.
            globalVariableList.GlobalVariableChanged += GlobalVariableChanged;
            InitializeComponent();
            ForceInitFastReportRunTime = false;
            designers = new List<Designer>();
            additionalUserScreenMainMenus = new List<ToolStripMenuItem>();
        }

        /// <summary>
        /// Builds the form from the given program's settings: window style, taskbar presence, the
        /// hide and exit menu states, and the Presets menu tree. A null program throws at the first
        /// property read after InitializeComponent.
        /// </summary>
        public MainForm(Program program)
        {
            RegisteredTestManagers = new TestManagerCollection();
            ToolMonitors = new Tool[0];
            ToolmonitorLockIdent = string.Empty;

            DesignerUserControls = new List<Type>();
            lastAutoSave = string.Empty;
            firstInit = true;

            Program = program;
            lastError = string.Empty;
            SetTestModeEnabled = true;
            SafeInvoke = InvokeLevel.Medium;
            globalVariableList = new GlobalVariableList();
            globalVariableList.GlobalVariableChanged += GlobalVariableChanged;
            InitializeComponent();
            // The splash screen appears only when it is requested and the form is not hidden at
            // startup. Otherwise the please-wait panel is hidden at once.
            if ((program.ShowSplashScreen) && (!program.HideOnStartup))
            {
                ShowSplashScreen();
            }
            else
            {
                // Reading Control.Handle creates the native window handle even though the form is
                // not shown. The string result is discarded.
                Handle.ToString();
                pleaseWaitPanel.Visible = false;
            }
            // The hide items are visible and enabled only when hiding is allowed and Exit would
            // not already hide. For example, HideAllowed=true, CanClose=false and HideOnExit=true
            // hides them, because Exit then acts as Hide.
            hideToolStripMenuItem.Visible = program.HideAllowed && (program.CanClose || (!program.HideOnExit));
            hideToolStripMenuItem.Enabled = program.HideAllowed && (program.CanClose || (!program.HideOnExit));

            hideSpaceToolStripMenuItem.Visible = program.HideAllowed && (program.CanClose || (!program.HideOnExit));
            hideSpaceToolStripMenuItem.Enabled = program.HideAllowed && (program.CanClose || (!program.HideOnExit));

            // Exit is usable when the form may close or when exiting only hides it, and its
            // caption changes to match.
            exitToolStripMenuItem.Enabled = program.CanClose || program.HideOnExit;
            exitToolStripMenuItem.Text = program.HideOnExit ? "Hide" : "Exit";
            FormBorderStyle = program.ToolWindow ? FormBorderStyle.SizableToolWindow : FormBorderStyle.Sizable;
            ShowInTaskbar = program.ShowInTaskBar;
            // Each preset becomes a menu item, either at the top level when Root is empty or under
            // a submenu named by Root. Tag holds the preset content for the click handler.
            foreach (ProgramPresets item in program.Presets)
            {
                ToolStripItem tsi;
                if (item.Root == string.Empty)
                {
                    tsi = presetsToolStripMenuItem.DropDownItems.Add(item.Name);
                }
                else
                {
                    // Searches the whole menu tree by item Name, including nested levels, and
                    // reuses the first submenu found for this Root.
                    ToolStripItem[] tsis = presetsToolStripMenuItem.DropDownItems.Find(item.Root, true);
                    ToolStripMenuItem tsmi;
                    if (tsis.Length != 0)
                    {
                        tsmi = (ToolStripMenuItem)tsis[0];
                    }
                    else
                    {
                        tsmi = (ToolStripMenuItem)presetsToolStripMenuItem.DropDownItems.Add(item.Root);
                        // A newly created Root submenu is given a Name so that later presets with
                        // the same Root find it instead of creating a duplicate.
                        tsmi.Name = item.Root;
                    }
                    tsi = tsmi.DropDownItems.Add(item.Name);
                    // Entries without content, except "-", are named so that they can also be
                    // found later as a Root.
                    if ((item.Content == string.Empty) && (item.Name != "-"))
                    {
                        tsi.Name = item.Name;
                    }
                }
                tsi.Tag = item.Content;
                // Entries without content get no click handler, so clicking them does nothing.
                if (item.Content != string.Empty)
                {
                    tsi.Click += PresetToolStripMenuItemClick;
                }
            }
            // The separator and the reset item are added after all presets, so they always appear
            // last at the top level.
            presetsToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
            presetsToolStripMenuItem.DropDownItems.Add("Reset window positions").Click += OnResetWindowPositionsClick;
            Update();
            ForceInitFastReportRunTime = false;
            designers = new List<Designer>();
            additionalUserScreenMainMenus = new List<ToolStripMenuItem>();
        }
        #endregion

        #region Properties
        public string AssemblyDescription
        {
            get
            {
                return GetAssemblyDescription();
            }
        }

        public string AssemblyTitle
        {
            get
            {
                return GetAssemblyTitle();
            }
        }

        public bool CheckHardwareGenerallyDisabledExecuted
        {
            get;
            private set;
        }

        public string CurrentPreset
        {
            get
            {
                return currentPreset;
            }
        }

        public WinFormsUI.Docking.DockPanel DockPanel
        {
            get
            {
                return dockPanel;
            }
        }

        public bool ForceInitFastReportRunTime
        {
            get;
            set;
        }

        public GlobalVariables GlobalVariables
        {
            get;
            private set;
        }

        public ToolStripMenuItem HelpToolStripMenuItem
        {
            get
            {
                return helpToolStripMenuItem;
            }
        }

        public InterfaceHelp InterfaceHelp
        {
            get;
            private set;
        }

        public bool IsClosed
        {
            get;
            private set;
        }

        public Logger.Logger Logger
        {
            get;
            private set;
        }

        public LogicDesigner[] LogicDesigners
        {
            get;
            private set;
        }

        public LogicDesignersOverview LogicDesignersOverview
        {
            get;
            private set;
        }

        public LogicDesignersControl LogicDesignersControl
        {
            get;
            private set;
        }

        public System.Drawing.Icon MainFormDefaultIcon
        {
            get;
            private set;
        }

        public Panel MainFormPanel
        {
            get
            {
                return mainFormBasePanel;
            }
        }

        public Options.OptionsData Options
        {
            get;
            private set;
        }

        public Program Program
        {
            get;
        }

        /// <summary>
        /// Speicher für die TestManager-Daten
        /// </summary>
        public TestManagerCollection RegisteredTestManagers
        {
            // Get-only; both constructors create an empty collection.
            get;
        }

        public ReportView[] ReportView
        {
            get;
            protected set;
        }

        public InvokeLevel SafeInvoke
        {
            get;
            set;
        }

        public ScriptEngine ScriptEngine
        {
            get;
            private set;
        }

        public ScriptCurveDisplay ScriptCurveDisplay
        {
            get;
            private set;
        }

        public FilterDisplay ScriptFilterDisplay
        {
            get;
            private set;
        }

        public bool SetTestModeEnabled
        {
            get;
            protected set;
        }

        /// <summary>
        /// Forwards to the dock panel, so it may only be used after InitializeComponent has created
        /// dockPanel.
        /// </summary>
        public bool ShowDocumentIcon
        {
            get
            {
                return DockPanel.ShowDocumentIcon;
            }
            set
            {
                DockPanel.ShowDocumentIcon = value;
            }
        }
        public StatusLight StatusLight
        {
            get;
            private set;
        }

        public Toolbar ToolbarBase
        {
            get;
            private set;
        }

        public ToolStripSeparator ToolbarSeperatorToolStripMenuItem
        {
            get
            {
                return toolbarSeperatorToolStripMenuItem;
            }
        }

        public ToolStripMenuItem ToolbarToolStripMenuItem
        {
            get
            {
                return toolbarToolStripMenuItem;
            }
        }

        /// <summary>
        /// ToolmonitorLockIdent
        /// </summary>
        public string ToolmonitorLockIdent
        {
            // Both constructors set this to an empty string.
            get;
            private set;
        }
        public Tool[] ToolMonitors
        {
            get;
            private set;
        }

        public Trace Trace
        {
            get;
            private set;
        }
        public UserScreen[] UserScreen
        {
            get;
            private set;
        }

        public VirtualInterface VirtualInterface
        {
            get;
            private set;
        }
        protected ToolStripMenuItem DesignerToolStripMenuItem
        {
            get;
            private set;
        }

        protected List<Type> DesignerUserControls
        {
            get;
        }

        protected bool IsEmbedded
        {
            get;
            private set;
        }

        protected string LastError
        {
            get
            {
                return lastError;
            }
        }

        protected bool ShowOnCriticalWarning
        {
            get;
            set;
        }

        protected bool ShowOnError
        {
            get;
            set;
        }

        /// <summary>
        /// Titel der Form erweitert
        /// </summary>
        protected string TitleExtension
        {
            // Set by derived forms or other parts of the partial class; its use is not shown here.
            get;
            set;
        }
        #endregion

        #endregion

        #region methods
        /// <summary>
        /// Returns raw as a complete GZip stream. An empty array still gives a valid GZip header
        /// and footer.
        /// </summary>
        public static byte[] Compress(byte[] raw)
        {
            using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
            {
                // leaveOpen is true so that memory stays usable after zip is disposed. Disposing
                // zip flushes the compressed data and the footer, so ToArray must run after this
                // block.
                using (GZipStream zip = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    zip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Reverses Compress by reading in 4096-byte chunks until Read returns 0. Data that is not
        /// GZip throws an InvalidDataException from the stream.
        /// </summary>
        public static byte[] Decompress(byte[] gzip)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(gzip))
            {
                using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[4096];
                    using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
                    {
                        int cnt;
                        do
                        {
                            cnt = zip.Read(buffer, 0, 4096);
                            if (cnt > 0)
                            {
                                memory.Write(buffer, 0, cnt);
                            }
                        } while (cnt > 0);
                        return memory.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Serialises the dock layout as XML text using UTF-16 encoding and returns it as a string.
        /// </summary>
        public static string DockContentToString(WinFormsUI.Docking.DockPanel dockPanel)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            dockPanel.SaveAsXml(stream, System.Text.Encoding.Unicode, true);
            // Writing leaves the stream positioned at its end, so without this rewind ReadToEnd
            // would return an empty string.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
            string ret = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            sr.Dispose();
            stream.Dispose();

            return ret;
        }

        /// <summary>
        /// AddExportMenu
        /// </summary>
        /// <param name="toolStripMenuItem"></param>
        public void AddExportMenu(ToolStripMenuItem toolStripMenuItem)
        {
            // Adds the item under the Export menu and makes that menu visible, together with
            // toolStripMenuItem3, which AddImportMenu shows as well.
            exportToolStripMenuItem.DropDownItems.Add(toolStripMenuItem);
            exportToolStripMenuItem.Visible = true;
            exportToolStripMenuItem.Enabled = true;
            toolStripMenuItem3.Visible = true;
            toolStripMenuItem3.Enabled = true;
        }

        /// <summary>
        /// AddImportMenu
        /// </summary>
        /// <param name="toolStripMenuItem"></param>
        public void AddImportMenu(ToolStripMenuItem toolStripMenuItem)
        {
            importToolStripMenuItem.DropDownItems.Add(toolStripMenuItem);
            importToolStripMenuItem.Visible = true;
            importToolStripMenuItem.Enabled = true;
            toolStripMenuItem3.Visible = true;
            toolStripMenuItem3.Enabled = true;
        }

        /// <summary>
        /// AddPresetsMenu
        /// </summary>
        /// <param name="toolStripMenuItem"></param>
        public void AddPresetsMenu(ToolStripMenuItem toolStripMenuItem)
        {
            // Adds a "-" item first, but only while the Presets menu has exactly as many top-level
            // items as the program has presets.
            if (presetsToolStripMenuItem.DropDownItems.Count == Program.Presets.Count)
            {
                presetsToolStripMenuItem.DropDownItems.Add("-");
            }
            presetsToolStripMenuItem.DropDownItems.Add(toolStripMenuItem);
        }

        /// <summary>
        /// Resets the change-tracking baselines and flags, then restarts both timers with a 1 ms
        /// interval so that their Tick events fire almost immediately. Calling Stop before Start
        /// makes an already running timer begin a fresh interval.
        /// </summary>
        public void AdjustLastLoadedOptions()
        {
            lastAutoSave = string.Empty;
            lastLoadedOptions = string.Empty;
            lastLoadedOptionsWithoutLayout = string.Empty;
            optionsChanged = false;
            onlyLayoutChanged = false;
            timer.Stop();
            timer.Interval = 1;
            timer.Start();
            autoSaveTimer.Stop();
            autoSaveTimer.Interval = 1;
            autoSaveTimer.Start();
            UpdateTitle(string.Empty);
        }

        /// <summary>
        /// Re-parents every embedded DockForm, and this form when it is embedded, to the given
        /// window. IntPtr.Zero selects the desktop window instead.
        /// </summary>
        public void ChangeParent(IntPtr handle)
        {
            foreach (LORREVEXForm item in LORREVEXForms)
            {
                if (item is DockForm dockForm)
                {
                    if (dockForm.IsEmbedded)
                    {
                        dockForm.ParentWindow = handle == IntPtr.Zero ? GetDesktopWindow() : handle;
                    }
                }
            }
            if (IsEmbedded)
            {
                ParentWindow = handle == IntPtr.Zero ? GetDesktopWindow() : handle;
            }
        }

        /// <summary>
        /// CheckInterface
        /// </summary>
        public void CheckInterface()
        {
            // Fails only after DisableInterface has stored an exception. The message is logged
            // first, and the original exception is kept as InnerException.
            if (startupException != null)
            {
                string message = "Interface disabled - " + startupException.Message;
                LogException(message);
                throw new Exception(message, startupException);
            }
        }

        public void CheckInvokeMode()
        {
            // Checks against the current SafeInvoke level, which SetToolmonitorValue can change
            // through the InvokeMode key.
            CheckInvokeMode(SafeInvoke);
        }

        /// <summary>
        /// ClearCriticalWarning
        /// </summary>
        public void ClearCriticalWarning()
        {
            // Does nothing while an error is recorded, so clearing a warning never removes an
            // error message from the status strip.
            if (lastError == string.Empty)
            {
                toolStripStatusLabel.Text = string.Empty;
                statusStrip.Visible = false;
                statusStrip.BackColor = System.Drawing.SystemColors.Control;
                toolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
                AdjustDockPanelSize();
            }
        }

        ///<summary>
        /// Event Handling
        ///</summary>
        public void ClearEvents()
        {
            // Empties the event queue and resets the flag that HasEvents reports.
            newEvent = false;
            eventList.Clear();
        }

        /// <summary>
        /// ClearInfo
        /// </summary>
        public void ClearInfo()
        {
            // The status strip is only cleared when the status line is not in use, but the dock
            // panel size is adjusted in both cases.
            if (!statusLineUsed)
            {
                toolStripStatusLabel.Text = string.Empty;
                statusStrip.Visible = false;
                statusStrip.BackColor = System.Drawing.SystemColors.Control;
                toolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
            }
            AdjustDockPanelSize();
        }

        /// <summary>
        /// ClearLastError
        /// </summary>
        public void ClearLastError()
        {
            // The only clearing method that also resets lastError and statusLineUsed, so it
            // unblocks the next ClearCriticalWarning and ClearInfo calls.
            lastError = string.Empty;
            toolStripStatusLabel.Text = string.Empty;
            statusStrip.Visible = false;
            statusStrip.BackColor = System.Drawing.SystemColors.Control;
            toolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
            statusLineUsed = false;
            AdjustDockPanelSize();
        }

        ///<summary>
        ///Daten löschen
        ///</summary>
        public void ClearUserData(string name)
        {
            // Clears only the first ReportView whose card name or default name matches, then
            // returns. If no report matches, an exception is thrown.
            foreach (LORREVEXForm item in LORREVEXForms)
            {
                if (item is ReportView report)
                {
                    if (report.CardParameter != null)
                    {
                        if ((report.CardParameter.CardName == name) || (report.CardParameter.DefaultName == name))
                        {
                            report.ClearUserData();
                            return;
                        }
                    }
                }
            }
            throw new Exception(string.Format("Can't clear user data for \"{0}\"", name));
        }

        /// <summary>
        /// ContentToolStripMenuItemClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void ContentToolStripMenuItemClick(object sender, EventArgs e)
        {
            // The CHM help takes priority over the PDF help. The chosen bytes are written to
            // DataPath and the file is opened. A failed write is ignored, so an existing file from
            // an earlier run can still be opened. If no file can be opened, the exception is
            // logged at Error and ErrorTrace levels.
            try
            {
                string file = null;
                if (Program.Help != null)
                {
                    file = Program.DataPath + "\\" + AssemblyTitle + ".chm";
                    try
                    {
                        using (System.IO.Stream stream = System.IO.File.Create(file))
                        {
                            stream.Write(Program.Help, 0, Program.Help.GetLength(0));
                            stream.Close();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (Program.PdfHelp != null)
                {
                    file = Program.DataPath + "\\" + AssemblyTitle + "Help.pdf";
                    try
                    {
                        using (System.IO.Stream stream = System.IO.File.Create(file))
                        {
                            stream.Write(Program.PdfHelp, 0, Program.PdfHelp.GetLength(0));
                            stream.Close();
                        }
                    }
                    catch
                    {
                    }
                }
                if (file != null)
                {
                    System.Diagnostics.Process.Start(file);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        public void DeleteGlobalVariable(string name)
        {
            globalVariableList.DeleteGlobalVariable(name);
        }

        /// <summary>
        /// Interface deaktivieren
        /// </summary>
        /// <param name="ex"></param>
        public void DisableInterface(Exception ex)
        {
            // Stores the exception that CheckInterface later rethrows. Passing null lets
            // CheckInterface pass again.
            startupException = ex;
        }

        /// <summary>
        /// Ist eine globale Prüfvariable vorhanden
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool ExistsGlobalVariable(string name)
        {
            return globalVariableList.ExistsGlobalVariable(name);
        }

        /// <summary>
        /// Returns true only when both the named setup and the value inside it exist.
        /// </summary>
        public bool ExistsUserSettingsValue(string settingsName, string valueName)
        {
            LORREVEX.Framework.UserSettings.NamedSetup settings = Options.UserSettings.GetNamedSetupByName(settingsName);
            if (settings != null)
            {
                LORREVEX.Framework.UserSettings.SetupValue setupValue = settings.GetSetupValueByName(valueName);
                if (setupValue != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Interface extern schließen
        /// </summary>
        public void ForceClose()
        {
            // The IsClosed guard turns repeated calls into no-ops. Close raises the closing events
            // synchronously, so the Program flags are set beforehand and any closing logic that
            // reads them sees a permitted exit that does not hide.
            if (!IsClosed)
            {
                IsClosed = true;
                ignoreChanges = true;
                Program.CanClose = true;
                Program.HideOnExit = false;
                Close();
            }
        }

        public Control GetDockPanel()
        {
            return dockPanel;
        }

        ///<summary>
        /// Event Handling
        ///</summary>
        public int GetEventCount()
        {
            return eventList.Count;
        }

        public bool GetGlobalVariable(string name, out double value)
        {
            return globalVariableList.GetGlobalVariable(name, out value);
        }

        public bool GetGlobalVariable(string name, out string value)
        {
            return globalVariableList.GetGlobalVariable(name, out value);
        }

        public bool GetGlobalVariable(string name, out double[] value)
        {
            return globalVariableList.GetGlobalVariable(name, out value);
        }

        public bool GetGlobalVariable(string name, out string[] value)
        {
            return globalVariableList.GetGlobalVariable(name, out value);
        }

        public bool GetGlobalVariable(string name, out object value)
        {
            return globalVariableList.GetGlobalVariable(name, out value);
        }

        public GlobalVariableType GetGlobalVariableType(string name)
        {
            return globalVariableList.GetGlobalVariableType(name);
        }

        /// <summary>
        /// GetLastError
        /// </summary>
        public string GetLastError()
        {
            return LastError;
        }

        public ToolStripMenuItem GetLoadMenu()
        {
            return loadToolStripMenuItem;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect this form directly.
        /// </summary>
        public List<LORREVEXForm> GetLORREVEXForms()
        {
            return LORREVEXForms;
        }

        ///<summary>
        ///Event Handling
        ///</summary>
        public string GetNextEvent()
        {
            // Returns events in first-in, first-out order, and an empty string when the queue is
            // empty. If events remain after removing one, newEvent is set again so that the next
            // HasEvents call reports them.
            string ret;
            if (eventList.Count > 0)
            {
                ret = eventList[0];
                eventList.RemoveAt(0);
                if (eventList.Count > 0)
                {
                    newEvent = true;
                }
            }
            else
            {
                ret = string.Empty;
            }
            return ret;
        }

        public ToolStripMenuItem GetOptionsMenu()
        {
            return optionsToolStripMenuItem;
        }

        public ToolStripMenuItem GetPresetsMenu()
        {
            return presetsToolStripMenuItem;
        }

        public virtual DataSet GetReportData()
        {
            return null;
        }

        public ToolStripMenuItem GetSaveMenu()
        {
            return saveToolStripMenuItem;
        }

        /// <summary>
        /// GetSetup
        /// </summary>
        public string GetSetup()
        {
            // Refreshes Options from the live state, including layout, before serialising it.
            // Without these calls the string would reflect stale options.
            UpdateOptions(true);
            FillLayoutOptions();
            return Options.SaveToString();
        }

        /// <summary>
        /// GetSetupWithoutLayout
        /// </summary>
        public string GetSetupWithoutLayout()
        {
            // Produces the same string as GetSetup but with an empty MainFormLayout in place of
            // the current one.
            UpdateOptions(false);
            FillLayoutOptions();

            // Layoutinformationen entfernen

            // Workaround: Hier wird temporär ein anderes MainFormLayout reinkopiert
            MainFormLayout oldMainFormLayout = Options.MainFormLayout;
            // The real layout is swapped out only for the SaveToString call and then put back, so
            // Options keeps its layout afterwards.
            Options.MainFormLayout = new MainFormLayout();
            string ret = Options.SaveToString();
            Options.MainFormLayout = oldMainFormLayout;

            return ret;
        }

        /// <summary>
        ///  ToolmonitorLockIdent
        /// </summary>
        /// <returns></returns>
        public string GetToolmonitorLockIdent()
        {
            return ToolmonitorLockIdent;
        }

        /// <summary>
        /// Finds the first non-null user screen whose default name or card name matches, then
        /// returns its control by name. Throws when no screen matches, including when UserScreen is
        /// null.
        /// </summary>
        public virtual System.Windows.Forms.Control GetUserScreenControl(string userScreen, string controlName)
        {
            if (UserScreen != null)
            {
                foreach (LORREVEX.Framework.Forms.UserScreen item in UserScreen)
                {
                    if (item != null)
                    {
                        UserScreenOptions userScreenOptions = item.UserScreenOptions;
                        if ((userScreenOptions.DefaultName == userScreen) || (userScreenOptions.CardName == userScreen))
                        {
                            return item.GetControl(controlName);
                        }
                    }
                }
            }
            throw new Exception("User screen not found " + userScreen + ". Please, update user screen controls in script editor.");
        }

        /// <summary>
        /// Lists the controls of every non-null user screen, keyed by card name only. Returns an
        /// empty list when UserScreen is null.
        /// </summary>
        public virtual List<MainForm.UserScreenControls> GetUserScreenControls()
        {
            List<MainForm.UserScreenControls> result = new List<MainForm.UserScreenControls>();

            if (UserScreen != null)
            {
                foreach (LORREVEX.Framework.Forms.UserScreen item in UserScreen)
                {
                    if (item != null)
                    {
                        result.Add(new MainForm.UserScreenControls
                        {
                            Controls = item.GetControls(),
                            UserScreenName = item.UserScreenOptions.CardName,
                        });
                    }
                }
            }

            return result;
        }

        public LORREVEX.Framework.UserSettings.SetupList GetUserSettings()
        {
            return Options.UserSettings;
        }

        /// <summary>
        /// Throws when either the named setup or the value is missing. The overload below returns a
        /// default value instead.
        /// </summary>
        public object GetUserSettingsValue(string settingsName, string valueName)
        {
            LORREVEX.Framework.UserSettings.NamedSetup settings = Options.UserSettings.GetNamedSetupByName(settingsName);
            if (settings != null)
            {
                LORREVEX.Framework.UserSettings.SetupValue setupValue = settings.GetSetupValueByName(valueName);
                if (setupValue != null)
                {
                    return setupValue.RawValue;
                }
            }
            throw new Exception(string.Format("User setting not found for {0}:{1}", settingsName, valueName));
        }

        public object GetUserSettingsValue(string settingsName, string valueName, object defaultValue)
        {
            LORREVEX.Framework.UserSettings.NamedSetup settings = Options.UserSettings.GetNamedSetupByName(settingsName);
            if (settings != null)
            {
                LORREVEX.Framework.UserSettings.SetupValue setupValue = settings.GetSetupValueByName(valueName);
                if (setupValue != null)
                {
                    return setupValue.RawValue;
                }
            }
            return defaultValue;
        }

        public int GetVersion()
        {
            System.Version version = Program.MainFormType.Assembly.GetName().Version;
            int ret = version.Major * 1000000;
            ret += version.Minor * 10000;
            ret += version.Build * 100;
            ret += version.Revision;
            return ret;
        }

        public string GetVersionString()
        {
            return Program.MainFormType.Assembly.GetName().Version.ToString();
        }
        ///<summary>
        /// Event Handling
        ///</summary>
        public bool HasEvents()
        {
            // One-shot flag: it returns whether new events arrived and clears the flag. For
            // example, with three events queued it returns true once; after GetNextEvent removes
            // one, the flag is set again because two remain.
            bool ret = newEvent;
            newEvent = false;
            return ret;
        }

        /// <summary>
        /// Interface ausblenden
        /// </summary>
        public void Hide()
        {
            // Turns off end-user docking before the form is hidden. The method hides Control.Hide,
            // so a call made through a Control reference skips this step.
            dockPanel.AllowEndUserDocking = false;
            base.Hide();
        }

        /// <summary>
        /// Versteckt alle schwebende Fenster
        /// </summary>
        public void HideAllFlotingWindows()
        {
            // Hides only floating DockForms; docked forms and forms of other types are left as
            // they are.
            foreach (LORREVEXForm item in LORREVEXForms)
            {
                if (item is DockForm dockForm)
                {
                    if (dockForm.IsFloat)
                    {
                        dockForm.Hide();
                    }
                }
            }
        }
        #endregion
    }
}
