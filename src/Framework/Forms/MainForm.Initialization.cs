using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Remoting;
using System.Windows.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Remoting;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.WinFormsUI.Docking;
using LORREVEX.RunTime;
using Microsoft.VisualBasic;
using Assembly = System.Reflection.Assembly;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Base class to run LORREVEX project files
    /// </summary>
    public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
        #region Initialization

        /// <summary>
        /// Initializes FastReport dlls
        /// </summary>
        protected void InitFastReportRunTime()
        {
            // All four assemblies share one try block, so an exception while creating one skips
            // the ones after it; the exception is only logged, and startup goes on.
            try
            {
                TryCreateFileFromRessource("FastReport.Bars.dll", RunTimeResource.FastReport_Bars);
                TryCreateFileFromRessource("FastReport.Editor.dll", RunTimeResource.FastReport_Editor);
                TryCreateFileFromRessource("FastReport.dll", RunTimeResource.FastReport);
                TryCreateFileFromRessource("System.Windows.Forms.DataVisualization.dll", RunTimeResource.System_Windows_Forms_DataVisualization);
            }
            catch (Exception ex)
            {
                // The exception and its stack trace are logged as two entries, the trace at the
                // ErrorTrace level.
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }
        /// <summary>
        /// The change log entry is only ever hidden here; when Program.ChangeLog is set, the item
        /// keeps its designer state.
        /// </summary>
        private void InitializeChangeLog()
        {
            if (Program.ChangeLog == null)
            {
                changeLogToolStripMenuItem.Visible = false;
                changeLogToolStripMenuItem.Enabled = false;
            }
        }
        /// <summary>
        /// The separator and the clock item always follow the same flag, so the menu never shows a
        /// separator without its item.
        /// </summary>
        private void InitializeClock()
        {
            if (Program.ClockSupport)
            {
                // The clock window exists only when ClockSupport is set; AddDockForm binds it to
                // the clock menu item.
                var clock = new Clock(this);
                AddDockForm(clock, clockToolStripMenuItem);

                clockSeparatorToolStripMenuItem.Visible = true;
                clockSeparatorToolStripMenuItem.Enabled = true;

                clockToolStripMenuItem.Visible = true;
                clockToolStripMenuItem.Enabled = true;
            }
            else
            {
                clockSeparatorToolStripMenuItem.Visible = false;
                clockSeparatorToolStripMenuItem.Enabled = false;

                clockToolStripMenuItem.Visible = false;
                clockToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// dockContent is a serialized dock layout; an empty string skips the layout restore, and
        /// the saved window bounds and menu flags are applied either way.
        /// </summary>
        private void InitializeForms(string dockContent)
        {
            try
            {
                // firstInit limits the report runtime setup to the first call, even when
                // InitializeForms runs again after the form is reinitialized.
                if (firstInit)
                {
                    firstInit = false;
                    // The assemblies are set up when forced, or when report data is supported and
                    // at least one report form is configured; with NumberReportForms at 0 and no
                    // force, this step is skipped.
                    if (ForceInitFastReportRunTime || (Program.ReportDataSupport && Options.NumberReportForms > 0))
                    {
                        InitConfigFile();
                        InitFastReportRunTime();
                    }
                }

                // These four steps share the try block, so an exception in an earlier step skips
                // the later ones, including remoting.
                PreInitializeForms();
                InitializeForms();
                SetTopMost(Program.TopMost);
                InitRemoting();
            }
            catch (Exception initEx)
            {
                // An exception is swallowed only when a Logger exists to record it; if it happens
                // before the Logger is created, it is rethrown to the caller.
                if (Logger != null)
                {
                    Logger.Log(GetType().ToString(), LogLevel.Error, initEx);
                    Logger.Log(GetType().ToString(), LogLevel.Debug, initEx.StackTrace);
                }
                else
                {
                    throw;
                }
            }
            // Everything from here on runs even when the block above failed and was logged.
            InitReportView();
            if (dockContent != string.Empty)
            {
                LoadDockContent(dockContent);
            }
            InitializeMainformLayout();

            // An embedded tool hides the trace, the log monitor and the interface help window once
            // the layout has been applied.
            if (Program.IsEmbeddedTool)
            {
                Trace.Hide();
                Logger.LogMonitor.Hide();
                InterfaceHelp.Hide();
            }
            // The script engine starts only after the windows, the dock layout and the window
            // bounds are in place.
            if (ScriptEngine != null)
            {
                ScriptEngine.StartUp();
            }
            if (!Program.ShowScriptMenu)
            {
                scriptToolStripMenuItem.Visible = false;
                scriptToolStripMenuItem.Enabled = false;
            }
            if (!Program.ShowSetupMenu)
            {
                setupToolStripMenuItem.Visible = false;
                setupToolStripMenuItem.Enabled = false;
            }
            // The separator before the reset item is hidden with it, so no empty separator is left
            // behind.
            if (!Program.ShowResetReinit)
            {
                resetSpaceToolStripMenuItem.Visible = false;
                resetToolStripMenuItem.Visible = false;
                resetToolStripMenuItem.Enabled = false;
            }
            if (!Program.ShowEventsMenu)
            {
                eventsToolStripMenuItem.Visible = false;
                eventsToolStripMenuItem.Enabled = false;
            }
            if (!Program.ShowProjectMenu)
            {
                projectToolStripMenuItem.Visible = false;
                projectToolStripMenuItem.Enabled = false;
            }

            // Each form is notified before the virtual hook runs, and IsInitialized becomes true
            // only after all of these callbacks have returned.
            foreach (var lorrevexForm in LORREVEXForms)
            {
                lorrevexForm.OnInitializeFormsCompleted();
            }
            InitializeFormsCompleted();
            IsInitialized = true;
        }

        /// <summary>
        /// When overridden this method is called when the main form initialization is completed
        /// </summary>
        protected virtual void InitializeFormsCompleted()
        {
        }

        /// <summary>
        /// Adjusting the options currently means only moving a pending report form count into
        /// place.
        /// </summary>
        private void AdjustOptions()
        {
            AdjustNumberReportForms();
        }

        /// <summary>
        /// A positive NumberReportForms_ is moved into Options.NumberReportForms, and the source is
        /// reset to 0, so it is applied once. Example: NumberReportForms_ = 3 sets
        /// NumberReportForms to 3 and NumberReportForms_ to 0; a second call then changes nothing.
        /// Zero or negative values leave both untouched.
        /// </summary>
        private void AdjustNumberReportForms()
        {
            if (Options.ScriptEngineOptions.NumberReportForms_ > 0)
            {
                Options.NumberReportForms = Options.ScriptEngineOptions.NumberReportForms_;
                Options.ScriptEngineOptions.NumberReportForms_ = 0;
            }
        }

        /// <summary>
        /// The global variables window and its menu item and splitter exist only when
        /// ShowVariablesForm is set; it is built on the shared globalVariableList.
        /// </summary>
        private void InitializeGlobalVariables()
        {
            if (Program.ShowVariablesForm)
            {
                GlobalVariables = new GlobalVariables(Logger, Trace, Options.GlobalVariablesOptions, globalVariableList);
                AddDockForm(GlobalVariables, globalVariablesToolStripMenuItem);
                globalVariablesToolStripMenuItem.Visible = true;
                globalVariablesToolStripMenuItem.Enabled = true;
                globalVariablesSpliterToolStripMenuItem.Visible = true;
                globalVariablesSpliterToolStripMenuItem.Enabled = true;
            }
            else
            {
                globalVariablesToolStripMenuItem.Visible = false;
                globalVariablesToolStripMenuItem.Enabled = false;
                globalVariablesSpliterToolStripMenuItem.Visible = false;
                globalVariablesSpliterToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// The top-level help menu is shown when at least one of the three help sources exists.
        /// Example: only GeneralHelp set hides the interface and content items but keeps the help
        /// menu and its general help item visible.
        /// </summary>
        private void InitializeHelp()
        {
            var helpActive = false;
            if (Program.InterfaceHelp == null)
            {
                interfaceToolStripMenuItem.Visible = false;
                interfaceToolStripMenuItem.Enabled = false;
            }
            else
            {
                InterfaceHelp = new InterfaceHelp(Logger, Program);
                AddDockForm(InterfaceHelp, interfaceToolStripMenuItem);
                interfaceToolStripMenuItem.Visible = true;
                interfaceToolStripMenuItem.Enabled = true;
                helpActive = true;
            }
            if (Program.Help == null && Program.PdfHelp == null)
            {
                contentToolStripMenuItem.Visible = false;
                contentToolStripMenuItem.Enabled = false;
            }
            else
            {
                contentToolStripMenuItem.Visible = true;
                contentToolStripMenuItem.Enabled = true;
                // The content item is labeled after the assembly title, so a title T gives the
                // text "T help".
                contentToolStripMenuItem.Text = AssemblyTitle + " help";
                helpActive = true;
            }
            if (Program.GeneralHelp == null)
            {
                generalHelpToolStripMenuItem.Visible = false;
                generalHelpToolStripMenuItem.Enabled = false;
            }
            else
            {
                generalHelpToolStripMenuItem.Visible = true;
                generalHelpToolStripMenuItem.Enabled = true;
                helpActive = true;
            }

            helpToolStripMenuItem.Visible = helpActive;
            helpToolStripMenuItem.Enabled = helpActive;
        }

        /// <summary>
        /// The design-time icon is stored on the first call, so later calls can restore it when the
        /// option is cleared or the conversion fails.
        /// </summary>
        private void InitializeIcon()
        {
            try
            {
                if (MainFormDefaultIcon == null)
                    MainFormDefaultIcon = Icon;
                
                // ReSharper disable once PossibleNullReferenceException
                if (Options.GeneralOptions.MainFormIcon != null)
                {
                    // The stored icon goes through Decompress and then ImageConverter into an
                    // Image; a null result leaves the current icon unchanged.
                    var img = (Image) new ImageConverter().ConvertFrom(Decompress(Options.GeneralOptions.MainFormIcon));
                    if (img != null)
                    {
                        var bmp = new Bitmap(img);
                        // The image is copied into a Bitmap so that GetHicon can produce a native
                        // icon handle, which Icon.FromHandle wraps.
                        Icon = Icon.FromHandle(bmp.GetHicon());
                    }
                }
                else
                    Icon = MainFormDefaultIcon;
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
                // Any failure in reading or converting the stored icon falls back to the
                // remembered default icon.
                Icon = MainFormDefaultIcon;
            }
        }

        /// <summary>
        /// The logger writes into Program.DataPath with the assembly title as its file name; OnLog
        /// is attached before the first message, the startup notice, is written.
        /// </summary>
        private void InitializeLogger(string assemblyTitle, string monitorName)
        {
            Logger = new Logger.Logger(Options.LoggerOptions, monitorName)
            {
                LogPath = Program.DataPath,
                FileName = assemblyTitle
            };
            Logger.LogEvent += OnLog;
            Logger.Log(Name, LogLevel.Info, AssemblyDescription + " started");

            // The log monitor is docked like the other windows and toggled through the logger menu
            // item.
            AddDockForm(Logger.LogMonitor, loggerToolStripMenuItem);
        }

        /// <summary>
        /// Each logic designer window gets its own entry under the layout menu, followed by a
        /// separator, the overview and the control window.
        /// </summary>
        private void InitializeLogicDesigners()
        {
            if (Program.LogicDesignerSupport)
            {
                // Clearing the dropdown first keeps a repeated initialization from adding
                // duplicate entries.
                layoutToolStripMenuItem.DropDownItems.Clear();
                var options = Options.LogicDesignerBaseOptions;
                // This adjustment runs before LogicDesignerOptions is read at indexes 0 to
                // NumberDesigners - 1 below.
                AdjustLineOptionsLength(options);
                var visible = options.NumberDesigners > 0;
                layoutToolStripMenuItem.Visible = visible;
                layoutToolStripMenuItem.Enabled = visible;
                layoutSpaceToolStripMenuItem.Visible = visible;
                layoutSpaceToolStripMenuItem.Enabled = visible;
                if (visible)
                {
                    var list = new List<LogicDesigner>();
                    for (var i = 0; i < options.NumberDesigners; i++)
                    {
                        var loo = options.LogicDesignerOptions[i];
                        // DefaultName is always reset to a 1-based label, and an empty CardName
                        // falls back to it; for example, i = 0 with an empty CardName gives
                        // "LogicDesigner 1" for both.
                        loo.DefaultName = "LogicDesigner " + (i + 1);
                        if (loo.CardName == string.Empty)
                        {
                            loo.CardName = loo.DefaultName;
                        }
                        var logicDesigner = new LogicDesigner(Logger, Trace, loo, loo.CardName, this);
                        // The menu entry is added with empty text and handed to AddDockForm
                        // together with the designer.
                        AddDockForm(logicDesigner, layoutToolStripMenuItem.DropDownItems.Add(string.Empty));
                        list.Add(logicDesigner);
                    }
                    // The array is built only after every designer exists, so each designer
                    // receives the complete set through SetDesigners.
                    LogicDesigners = list.ToArray();
                    foreach (var designer in LogicDesigners)
                    {
                        designer.SetDesigners(LogicDesigners);
                    }

                    // The overview and the control window work on the same LogicDesigners array
                    // and come after a separator in the layout menu.
                    LogicDesignersOverview = new LogicDesignersOverview(Logger, Trace, options.LogicDesignersOverviewOptions, LogicDesigners);
                    layoutToolStripMenuItem.DropDownItems.Add("-");
                    AddDockForm(LogicDesignersOverview, layoutToolStripMenuItem.DropDownItems.Add(string.Empty));

                    LogicDesignersControl = new LogicDesignersControl(Logger, Trace, new CardParameter("Logic designers control"), LogicDesigners);
                    AddDockForm(LogicDesignersControl, layoutToolStripMenuItem.DropDownItems.Add(string.Empty));

                }
            }
            else
            {
                // Without designer support, the options are emptied and LogicDesigners becomes an
                // empty array, not null.
                var options = Options.LogicDesignerBaseOptions;
                options.NumberDesigners = 0;
                options.LogicDesignerOptions = new LogicDesignerOptions[0];
                LogicDesigners = new LogicDesigner[0];

                layoutToolStripMenuItem.Visible = false;
                layoutToolStripMenuItem.Enabled = false;
                layoutSpaceToolStripMenuItem.Visible = false;
                layoutSpaceToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// The saved bounds go through AdjustBounds before they are applied, and the dock panel is
        /// shown only after position, size, state and menu visibility are set.
        /// </summary>
        private void InitializeMainformLayout()
        {
            var layout = Options.MainFormLayout;
            AdjustBounds(layout);

            pleaseWaitPanel.Hide();
            Location = new Point(layout.Location.X, layout.Location.Y);
            Size = new Size(layout.Size.Width, layout.Size.Height);
            // A form that is currently minimized stays minimized; the saved window state applies
            // only otherwise.
            if (WindowState != FormWindowState.Minimized)
            {
                WindowState = layout.WindowState;
            }
            SetMainMenuVisible(layout.ShowMainMenu);
            showMainMenuToolStripMenuItem.Checked = layout.ShowMainMenu;
            AdjustDockPanelSize();

            dockPanel.Visible = true;
        }

        private void InitializeMainMenu()
        {
            // Remove old preset items (if form is reinitialized)
            while (presetsToolStripMenuItem.DropDownItems.Count > (Program.Presets.Count + 2))
            {
                // Every item beyond Presets.Count + 2 is removed from index Presets.Count, that
                // is, the items right after the preset entries. Example: 3 presets and 7 items
                // remove index 3 twice, leaving 5.
                presetsToolStripMenuItem.DropDownItems.RemoveAt(Program.Presets.Count);
            }

            // made as preparation to remove user dependent menu items
            importToolStripMenuItem.DropDownItems.Clear();
            // Import, export and toolStripMenuItem3 are always cleared and hidden here.
            exportToolStripMenuItem.DropDownItems.Clear();
            importToolStripMenuItem.Visible = false;
            importToolStripMenuItem.Enabled = false;
            exportToolStripMenuItem.Visible = false;
            exportToolStripMenuItem.Enabled = false;
            toolStripMenuItem3.Visible = false;
            toolStripMenuItem3.Enabled = false;
        }

        /// <summary>
        /// The loop reads UserScreen at indexes up to NumberUserScreens - 1, so InitializeVisu must
        /// already have built that array; without visualization support it sets the count to 0 and
        /// the array to empty.
        /// </summary>
        private void InitializeScriptEngine()
        {
            ScriptEngine = new ScriptEngine(this, Options.ScriptEngineOptions, Program.InterfaceType);
            AddDockForm(ScriptEngine, scriptEditorToolStripMenuItem);
            for (int i = 0; i < Options.ScriptEngineOptions.NumberUserScreens; i++)
            {
                UserScreen[i].SetScriptEngine(ScriptEngine);
            }

            if (Program.ScriptCurveDisplaySupport)
            {
                // The filter dropdown gets the filter display first, then a separator, then one
                // entry for each filter select.
                filterToolStripMenuItem.DropDownItems.Clear();
                ScriptFilterDisplay = new FilterDisplay(Logger, "Script curve filter display");
                AddDockForm(ScriptFilterDisplay, filterToolStripMenuItem.DropDownItems.Add(""));
                // Missing curve display options are created here, so the filter selects and the
                // curve display always share one options object.
                if (Options.ScriptEngineOptions.ScriptCurveDisplayOptions == null)
                {
                    Options.ScriptEngineOptions.ScriptCurveDisplayOptions = new ScriptCurveDisplay.ScriptCurveDisplayOptions();
                }

                var scdo = Options.ScriptEngineOptions.ScriptCurveDisplayOptions;

                // Ten filter select windows are created; each gets its index, the shared options
                // and the value 6.
                var scriptFilterSelects = new ScriptFilterSelect[10];

                filterToolStripMenuItem.DropDownItems.Add("-");

                for (int i = 0; i < scriptFilterSelects.Length; i++)
                {
                    scriptFilterSelects[i] = new ScriptFilterSelect(Logger,Trace,  i, scdo, 6);
                    AddDockForm(scriptFilterSelects[i], filterToolStripMenuItem.DropDownItems.Add(""));
                }
                // The curve display is wired to the ten filter selects and the filter display; the
                // last three arguments are passed as null.
                ScriptCurveDisplay = new ScriptCurveDisplay(this, scdo, scriptFilterSelects, ScriptFilterDisplay, null, null, null);
                AddDockForm(ScriptCurveDisplay, scriptCurveDisplayToolStripMenuItem);

                curveDisplaySplitterToolStripMenuItem.Enabled = true;
                curveDisplaySplitterToolStripMenuItem.Visible = true;
                curveDisplayToolStripMenuItem.Enabled = true;
                curveDisplayToolStripMenuItem.Visible = true;
            }
            else
            {
                curveDisplaySplitterToolStripMenuItem.Enabled = false;
                curveDisplaySplitterToolStripMenuItem.Visible = false;
                curveDisplayToolStripMenuItem.Enabled = false;
                curveDisplayToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// The status light window is created only when the feature is supported and its options
        /// are Active; without support, Active is forced to false in the options.
        /// </summary>
        private void InitializeStatusLight()
        {
            if (Program.StatusLightSupport)
            {
                if (Options.StatusLightOptions.Active)
                {
                    statusLightToolStripMenuItem.Visible = true;
                    statusLightToolStripMenuItem.Enabled = true;
                    StatusLight = new StatusLight(Logger, Trace, Options.StatusLightOptions);
                    AddDockForm(StatusLight, statusLightToolStripMenuItem);
                }
                else
                {
                    statusLightToolStripMenuItem.Visible = false;
                    statusLightToolStripMenuItem.Enabled = false;
                }
            }
            else
            {
                Options.StatusLightOptions.Active = false;
                statusLightToolStripMenuItem.Visible = false;
                statusLightToolStripMenuItem.Enabled = false;
            }
        }

        private void InitializeToolbar()
        {
            if (Program.ToolbarSupport)
            {
                // With toolbar support, the overload builds the toolbar using the saved Active
                // flag and returns the instance kept in ToolbarBase.
                ToolbarBase = InitializeToolbar(Options.ToolbarOptions.Active);
            }
            else
            {
                ToolbarToolStripMenuItem.Visible = false;
                ToolbarToolStripMenuItem.Enabled = false;
                ToolbarSeperatorToolStripMenuItem.Visible = false;
                ToolbarSeperatorToolStripMenuItem.Enabled = false;
                ToolbarBase = null;
            }
        }

        private void InitializeTools()
        {
            if (Program.ToolsSupport)
            {
                var options = Options.ToolsOptions;
                AdjustToolsOptionsLength(options);
                toolsToolStripMenuItem.DropDownItems.Clear();
                // The tools menu is shown only when at least one tool is configured and the tools
                // options are Active.
                var visible = ((options.Count > 0) && options.Active);
                toolsToolStripMenuItem.Visible = visible;
                toolsToolStripMenuItem.Enabled = visible;
                if (visible)
                {
                    ToolMonitors = new Tool[options.Count];
                    for (var i = 0; i < options.Count; i++)
                    {
                        var option = options.ToolOptions[i];
                        // An unnamed tool gets a 1-based default name, such as "Tool 1" for i = 0,
                        // which is also written back into its options.
                        if (option.ToolName == string.Empty)
                        {
                            option.ToolName = "Tool " + (i + 1);
                        }
                        var menu = toolsToolStripMenuItem.DropDownItems.Add(option.ToolName);
                        try
                        {
                            string path;
                            // Tools are based in the folder of the startup setup file, with a
                            // relative name resolved against DataPath. Example: StartUpSetup
                            // "sub\setup.xml" gives DataPath + "\sub". Without a startup setup,
                            // DataPath itself is used.
                            if (Program.StartUpSetup != string.Empty)
                            {
                                string filename = Program.StartUpSetup;
                                if (!Path.IsPathRooted(filename))
                                {
                                    filename = Program.DataPath + @"\" + filename;
                                }
                                path = Path.GetDirectoryName(filename);
                            }
                            else
                            {
                                path = Program.DataPath;
                            }
                            // The menu entry carries its Tool in Tag for ToolStripItemClick and is
                            // enabled according to the tool's own Active flag.
                            ToolMonitors[i] = new Tool(this, Logger, option, path, options.HardwareActive);
                            menu.Tag = ToolMonitors[i];
                            menu.Click += ToolStripItemClick;
                            menu.Enabled = option.Active;
                        }
                        catch (Exception ex)
                        {
                            // A failing tool disables only its own entry; its slot in ToolMonitors
                            // stays null, and the loop goes on with the next tool.
                            menu.Enabled = false;
                            Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                            Logger.Log(GetType().ToString(), LogLevel.Debug, ex.StackTrace);
                        }
                    }
                    ClearInfo();
                }
            }
            else
            {
                // Without tools support, the options are emptied and ToolMonitors becomes an empty
                // array.
                Options.ToolsOptions.Count = 0;
                Options.ToolsOptions.ToolOptions = new ToolOptions[0];
                ToolMonitors = new Tool[0];
                toolsToolStripMenuItem.Visible = false;
                toolsToolStripMenuItem.Enabled = false;
            }
        }

        private void InitializeTrace()
        {
            // Trace is built on the Logger, so InitializeLogger has to run before it.
            Trace = new Trace(Logger, Options.TraceOptions, this);
            AddDockForm(Trace, traceToolStripMenuItem);
        }

        private void InitializeVirtualInterface()
        {
            // The virtual interface gets this form as its last argument; the form implements
            // IVirtualInterfaceDataAccessProvider.
            VirtualInterface = new VirtualInterface(Logger, Trace, "Virtual interface", Options.VirtualInterfaceOptions,
                                                    this);
            AddDockForm(VirtualInterface, virtualInterfaceToolStripMenuItem);
        }

        private void InitializeVisu()
        {
            if (Program.VisuSupport)
            {
                // The array is sized from NumberUserScreens, and the options list is trimmed or
                // padded to the same count.
                UserScreen = new UserScreen[Options.ScriptEngineOptions.NumberUserScreens];
                visualizationToolStripMenuItem.DropDownItems.Clear();
                DesignerToolStripMenuItem = new ToolStripMenuItem("Designer");
                while (Options.ScriptEngineOptions.UserScreenOptions.Count > Options.ScriptEngineOptions.NumberUserScreens)
                {
                    Options.ScriptEngineOptions.UserScreenOptions.RemoveAt(Options.ScriptEngineOptions.UserScreenOptions.Count - 1);
                }
                while (Options.ScriptEngineOptions.UserScreenOptions.Count < Options.ScriptEngineOptions.NumberUserScreens)
                {
                    // New entries are named from the list count before each Add, so with 1 entry
                    // and 3 screens, "UserScreen 2" and "UserScreen 3" are added.
                    Options.ScriptEngineOptions.UserScreenOptions.Add(new UserScreenOptions { CardName = "UserScreen " + (Options.ScriptEngineOptions.UserScreenOptions.Count + 1), DefaultName = "UserScreen " + (Options.ScriptEngineOptions.UserScreenOptions.Count + 1) });
                }
                for (int i = 0; i < Options.ScriptEngineOptions.NumberUserScreens; i++)
                {
                    UserScreen[i] = new UserScreen(Logger, Trace, "UserScreen", Options.ScriptEngineOptions.UserScreenOptions[i], i, this);
                    if (UserScreen[i].ShowInToolsMenu)
                    {
                        ToolStripMenuItem toolStripMenuItem1 = null;
                        if ((UserScreen[i].MenuTree != null) && (UserScreen[i].MenuTree.Length > 0))
                        {
                            // The first MenuTree element picks the top-level menu: "Visualization"
                            // maps to the existing menu, and any other text reuses or creates a
                            // top-level menu.
                            var menuTree = UserScreen[i].MenuTree[0];
                            if (menuTree == "Visualization")
                            {
                                toolStripMenuItem1 = visualizationToolStripMenuItem;
                            }
                            else
                            {
                                foreach (var item in additionalUserScreenMainMenus)
                                {
                                    if (item.Text == menuTree)
                                    {
                                        toolStripMenuItem1 = item;
                                        break;
                                    }
                                }
                                if (toolStripMenuItem1 == null)
                                {
                                    // New top-level menus are always inserted directly after
                                    // Visualization, so menus "A" then "B" end up in the order
                                    // Visualization, B, A.
                                    var index = mainMenuStrip.Items.IndexOf(visualizationToolStripMenuItem);
                                    toolStripMenuItem1 = new ToolStripMenuItem(menuTree);
                                    mainMenuStrip.Items.Insert(index + 1, toolStripMenuItem1);
                                    additionalUserScreenMainMenus.Add(toolStripMenuItem1);
                                }
                            }
                        }
                        else
                        {
                            toolStripMenuItem1 = visualizationToolStripMenuItem;
                        }

                        for (var index1 = 1; index1 < UserScreen[i].MenuTree.Length; index1++)
                        {
                            var text = UserScreen[i].MenuTree[index1];
                            var exists = false;
                            for (int index2 = 0; index2 < toolStripMenuItem1.DropDownItems.Count; index2++)
                            {
                                // The cast requires every item already in this dropdown to be a
                                // ToolStripMenuItem.
                                var dropDownItem = (ToolStripMenuItem) toolStripMenuItem1.DropDownItems[index2];
                                if (dropDownItem.Text == text)
                                {
                                    toolStripMenuItem1 = dropDownItem;
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                                toolStripMenuItem1 = (ToolStripMenuItem) toolStripMenuItem1.DropDownItems.Add(text);
                        }
                        // The entry is labeled with the zero-based index, so the first screen
                        // appears as "Screen 0".
                        var toolStripItem = toolStripMenuItem1.DropDownItems.Add("Screen " + i);
                        AddDockForm(UserScreen[i], toolStripItem);
                    }
                    else
                    {
                        // A screen that is not shown in the menus is still docked, but without a
                        // menu item.
                        AddDockForm(UserScreen[i]);
                    }

                    if (Options.ScriptEngineOptions.ShowDesignerMenus)
                    {
                        // Designer entries carry their screen in Tag for
                        // DesignerToolStripMenuItemClick; InitializeVisuMenus attaches the
                        // collected submenu later.
                        ToolStripItem item = DesignerToolStripMenuItem.DropDownItems.Add(UserScreen[i].Text);
                        item.Tag = UserScreen[i];
                        item.Click += DesignerToolStripMenuItemClick;
                    }
                }
            }
            else
            {
                Options.ScriptEngineOptions.NumberUserScreens = 0;
                Options.ScriptEngineOptions.UserScreenOptions = new List<UserScreenOptions>();
                UserScreen = new UserScreen[0];
            }
            // InitializeUserScreen runs in both branches, also when no screens exist.
            InitializeUserScreen();
        }

        /// <summary>
        /// This has to run after InitializeVisu, which creates DesignerToolStripMenuItem and fills
        /// the visualization menu.
        /// </summary>
        private void InitializeVisuMenus()
        {
            if (Program.VisuSupport)
            {
                if (Options.ScriptEngineOptions.ShowDesignerMenus)
                {
                    if (DesignerToolStripMenuItem.DropDownItems.Count > 0)
                    {
                        if (visualizationToolStripMenuItem.DropDownItems.Count > 0)
                        {
                            // A separator is added only when screen entries come before the
                            // designer submenu.
                            visualizationToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
                        }
                        visualizationToolStripMenuItem.DropDownItems.Add(DesignerToolStripMenuItem);
                    }
                }
                // The visualization menu is shown only when it ended up with at least one item.
                visualizationToolStripMenuItem.Visible = (visualizationToolStripMenuItem.DropDownItems.Count > 0);
                visualizationToolStripMenuItem.Enabled = (visualizationToolStripMenuItem.DropDownItems.Count > 0);
            }
            else
            {
                visualizationToolStripMenuItem.Visible = false;
                visualizationToolStripMenuItem.Enabled = false;
            }
        }

        private void InitRemoting()
        {
            if (Program.RemotingSupport)
            {
                if (Options.GeneralOptions.Remoting)
                {
                    string channelName;
                    if (Options.GeneralOptions.RemotingChannel == string.Empty)
                    {
                        // The default channel name is "LORREVEX." plus the assembly title,
                        // followed by "." and the instance name when Program.Instance is set.
                        channelName = string.IsNullOrEmpty(Program.Instance)
                                          ? string.Format("LORREVEX.{0}", AssemblyTitle)
                                          : string.Format("LORREVEX.{0}.{1}", AssemblyTitle, Program.Instance);
                    }
                    else
                    {
                        channelName = Options.GeneralOptions.RemotingChannel;
                    }
                    // A name of the form "port:rest" registers a TCP channel on that port and
                    // keeps "rest" as the IPC name. Example: "9000:Foo" gives TCP port 9000 and
                    // the IPC channel "Foo". A colon at index 0 is not treated as a port.
                    var tcpIndex = channelName.IndexOf(":");
                    if (tcpIndex > 0)
                    {
                        try
                        {
                            // When the prefix is not a number, Convert throws before the name is
                            // shortened, so the full "prefix:rest" text is used as the IPC name.
                            var port = Convert.ToInt32(channelName.Substring(0, tcpIndex));
                            channelName = channelName.Substring(tcpIndex + 1);
                            // Setting rejectRemoteRequests makes the TCP channel refuse
                            // connections from other machines.
                            var channelProperties = new System.Collections.Hashtable
                            {
                                { "port", port },
                                { "rejectRemoteRequests", true }
                            };
                            tcpChannel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(channelProperties, null, null);
                            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(tcpChannel, false);
                        }
                        catch (Exception ex)
                        {
                            if (Logger != null)
                            {
                                Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, string.Format("Can't create remoting: {0}", ex.Message));
                            }
                        }
                    }
                    // An empty name, for example from "9000:", registers only the TCP channel.
                    if (channelName != string.Empty)
                    {
                        try
                        {
                            ipcChannel = new System.Runtime.Remoting.Channels.Ipc.IpcChannel(channelName);
                            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(ipcChannel, false);
                        }
                        catch (Exception ex)
                        {
                            if (Logger != null)
                            {
                                Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, string.Format("Can't create remoting: {0}", ex.Message));
                            }
                        }
                    }
                    try
                    {
                        // The singleton service is registered even when a channel failed; each of
                        // the three steps logs its own failure as a critical warning.
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof (RemotingInterface), "RemotingInterface", WellKnownObjectMode.Singleton);
                    }
                    catch (Exception ex)
                    {
                        if (Logger != null)
                        {
                            Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, string.Format("Can't create remoting: {0}", ex.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The report menu is shown only with report support and a positive count; ReportOptions is
        /// trimmed or padded to NumberReportForms before the views are built.
        /// </summary>
        private void InitReportView()
        {
            reportToolStripMenuItem.DropDownItems.Clear();
            var count = Options.NumberReportForms;
            reportToolStripMenuItem.Visible = (Program.ReportDataSupport && count > 0);
            reportToolStripMenuItem.Enabled = (Program.ReportDataSupport && count > 0);
            if (Program.ReportDataSupport)
            {
                try
                {
                    while (Options.ReportOptions.Count > count)
                    {
                        Options.ReportOptions.RemoveAt(Options.ReportOptions.Count - 1);
                    }
                    while (Options.ReportOptions.Count < count)
                    {
                        Options.ReportOptions.Add(new ReportViewOptions());
                    }
                    ReportView = new ReportView[count];
                    for (var i = 0; i < ReportView.Length; i++)
                    {
                        // Each view gets its options entry, the shared LORREVEXForms and its
                        // zero-based index, which also appears in its menu text.
                        ReportView[i] = new ReportView(Logger, Options.ReportOptions[i], LORREVEXForms, i, this);
                        AddDockForm(ReportView[i], reportToolStripMenuItem.DropDownItems.Add("Report view " + i));
                    }
                }
                catch
                {
                    // Any failure disables the report menu but leaves its visibility as set above;
                    // views created before the failure stay docked.
                    reportToolStripMenuItem.Enabled = false;
                }
            }
        }

        #endregion Initialization

        #region Others

        /// <summary>
        /// Calls from another thread are marshaled onto the UI thread through Invoke; on the UI
        /// thread, the delegate runs directly. Either way, the delegate's return value is passed
        /// back.
        /// </summary>
        private object InvokeIfRequired(Delegate method, object[] args)
        {
            if (InvokeRequired)
            {
                return Invoke(method, args);
            }
            return method.DynamicInvoke(args);
        }

        private object InvokeIfRequired(Delegate method)
        {
            if (InvokeRequired)
            {
                return Invoke(method);
            }
            // A parameterless delegate is called with an empty argument array.
            return method.DynamicInvoke(new object[0]);
        }

        /// <summary>
        /// The layout string is written into a memory stream so dockPanel.LoadFromXml can read it;
        /// GetContentFromPersistString maps each persisted entry back to a window.
        /// </summary>
        private void LoadDockContent(string dockContent)
        {
            if (dockContent != string.Empty)
            {
                try
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var sw = new StreamWriter(ms))
                        {
                            sw.Write(dockContent);
                            // Flushing pushes the buffered text into the stream before it is
                            // rewound and read.
                            sw.Flush();
                            DeserializeDockContent deserializeDockContent = GetContentFromPersistString;
                            // The write left the position at the end, so the stream has to be
                            // rewound to be read from the start.
                            ms.Seek(0, SeekOrigin.Begin);
                            dockPanel.LoadFromXml(ms, deserializeDockContent);
                            ms.Close();
                            sw.Close();
                        }
                    }
                    // Floating windows are passed through AdjustBounds after loading; any failure
                    // is logged and leaves the current layout in place.
                    foreach (var window in dockPanel.FloatWindows)
                    {
                        AdjustBounds(window);
                    }
                }
                catch (Exception lcEx)
                {
                    Logger.Log(GetType().ToString(), LogLevel.Error, lcEx);
                    Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, lcEx.StackTrace);
                }
            }
        }

        private void LoadToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // CheckOptionsChanged sets optionsChanged and onlyLayoutChanged, which decide
                // whether to prompt and which wording to use.
                CheckOptionsChanged();
                if (optionsChanged)
                {
                    // Cancel aborts before the file dialog opens, Yes saves the current preset
                    // first, and No goes straight on to the file dialog.
                    switch (MessageBox.Show((onlyLayoutChanged ? "The Layout was" : "The Options were") + " changed. Save changes to " + CurrentPreset + "?", "Options changed", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                    {
                        case DialogResult.Cancel:
                            return;
                        case DialogResult.Yes:
                            TrySaveCurrentPreset();
                            break;
                        case DialogResult.No:
                            break;
                    }
                }
                openProjectDialog.Title = "Load project";
                if (openProjectDialog.ShowDialog() == DialogResult.OK)
                {
                    var fileName = openProjectDialog.FileName;
                    // The chosen file is loaded through LoadPresetFromFile with true as its second
                    // argument.
                    LoadPresetFromFile(fileName, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        private void LocalToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // The password prompt appears only when setup encryption is on and a password is
                // set; otherwise test mode is left directly.
                if (Options.GeneralOptions.EncryptSetup && Options.GeneralOptions.Password != string.Empty)
                {
                    var enterPassword = new EnterPassword();
                    if (enterPassword.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    else
                    {
                        // The entry is accepted when it equals the stored password or when its MD5
                        // hash equals FrameworkRessources.MasterPW.
                        if (enterPassword.Password != Options.GeneralOptions.Password &&
                            Md5.CalculateMd5Hash(enterPassword.Password) != FrameworkRessources.MasterPW)
                        {
                            MessageBox.Show("Invalid password", "Enter password", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return;
                        }
                    }
                }
                SetTestMode(TestMode.None);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.Debug, ex.StackTrace);
            }
        }

        private void MainFormFormClosed(object sender, FormClosedEventArgs e)
        {
            // Unless the program runs as an embedded tool, closing the main form ends the message
            // loop of the current thread.
            if (Program.IsEmbeddedTool == false)
            {
                Application.ExitThread();
            }
        }

        #endregion Events
    }
}
