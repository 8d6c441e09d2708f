using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Options;
using LORREVEX.RunTime;

namespace LORREVEX.Framework
{
    /// <summary>
    /// Program-wide settings. The constructor sets defaults, and Init or direct field writes
    /// override them. All of this must happen before MainLoop, which reads them.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Is running all the hardware interface stuff generally disabled (for demonstration purposes without any hardware connected)
        /// </summary>
        public static bool HardwareGenerallyDisabled;

        /// <summary>
        /// Program logo (set bevor mainloop) for the Stardard About Dialog
        /// </summary>
        public Image AboutLogo;

        /// <summary>
        /// Runtime arguments
        /// </summary>
        public string[] Args;

        /// <summary>
        /// Flag that indicated that the forms can be closed. Set this flag to false for embbedded forms or user specials like a script
        /// </summary>
        public bool CanClose;

        public byte[] ChangeLog;
        public bool ClockSupport;
        public string CompanyLink;
        public string CompanyLinkText;
        public bool CurveAnalysisSupport;
        public string DataPath;
        public int DemoTimeout;
        public string EmailLink;
        public string EmailLinkText;
        public bool ExternalSetupFilesSupport;
        public bool FrameworkTestVersion;
        public byte[] GeneralHelp;
        public bool HardwareActive;
        public byte[] Help;
        public bool HideAllowed;

        /// <summary>
        /// Flag that indicated that the forms can be hidden (on exit). On true close will only hide all the forms
        /// </summary>
        public bool HideOnExit;

        public bool HideOnStartup;
        public string HostSystem;
        public string Instance;
        public Bitmap InterfaceHelp;
        public Type InterfaceType;
        public bool IsEmbeddedTool;

        /// <summary>
        /// Flag that indicated that the forms have already all run one time (after the first Start command)
        /// </summary>
        public bool IsStarted;

        /// <summary>
        /// Flag that indicates to load the default dock content after loading the startup setup file
        /// </summary>
        public bool KeepWindowPositions;

        public bool LabViewSupport;

        /// <summary>
        /// Program own license program name (set to string.empty to use the Program.Name property)
        /// </summary>
        public string LicenseProgramName;

        public bool LogicDesignerSupport;

        /// <summary>
        /// MainForm object that is used for access
        /// </summary>
        public MainForm MainForm;

        /// <summary>
        /// Change the MainForm to an other from
        /// </summary>
        public Type MainFormType;

        public bool MenuActionSupport;
        public bool NoConfirm;
        public Type OptionsDialogType;
        public Type OptionsType;
        public byte[] PdfHelp;

        /// <summary>
        /// Program logo (set bevor mainloop) for the Stardard About Dialog
        /// </summary>
        public Image ProductLogo;

        /// <summary>
        /// Flag that indicated that the program is for test (with a text below the header)
        /// </summary>
        public bool ProgramTestVersion;

        /// <summary>
        /// Description text that is shown if ProgamTestVersion is set to true
        /// </summary>
        public string ProgramTestVersionDescription;

        public bool RemotingSupport;
        public bool ReportDataSupport;
        public bool ScriptCurveDisplaySupport;
        public Type ScriptType;
        public string SecondCompanyLink;
        public string SecondCompanyLinkText;
        public string SecondEmailLink;
        public string SecondEmailLinkText;
        public int ShortTimeTimeout;
        public bool ShowEventsMenu;
        public bool ShowInTaskBar;
        public bool ShowLoggerSettings;

        /// <summary>
        /// Show an additional Message Box after the last event log entry for warnings and errors
        /// </summary>
        public bool ShowMessageBoxForErrorOrCriticalWarning;

        public bool ShowNotifyIcon;
        public bool ShowOnCriticalWarning;
        public bool ShowOnError;
        public bool ShowProjectMenu;
        public bool ShowResetReinit;
        public bool ShowScriptMenu;
        public bool ShowSetupMenu;
        public bool ShowSplashScreen;

        /// <summary>
        /// Show the variables dialog
        /// </summary>
        public bool ShowVariablesForm;

        public string StartUpSetup;
        public bool StatusLightSupport;
        public bool TestManagerPresent;
        public bool ToolbarSupport;
        public bool ToolsSupport;
        public bool ToolWindow;
        public bool TopMost;
        public bool UserSettingsSupport;
        public bool VisuSupport;

        public Program() : this(null)
        {
        }

        /// <summary>
        /// Information about the presets
        /// </summary>
        public readonly List<ProgramPresets> Presets = new List<ProgramPresets>();


        /// <summary>
        /// Set the defaults for the program and load the help byte stream
        /// </summary>
        public Program(string[] args)
        {
            // args may be null. Instance and StartUpSetup then stay empty, and NoConfirm stays
            // false.
            Args = args;

            ShowLoggerSettings = true;
            ShowProjectMenu = true;
            ShowEventsMenu = true;
            ShowScriptMenu = true;
            ShowSetupMenu = true;
            ShowResetReinit = true;
            ToolbarSupport = false;
            ShowVariablesForm = true;
            ExternalSetupFilesSupport = false;
            ClockSupport = false;
            ReportDataSupport = false;
            RemotingSupport = true;
            VisuSupport = true;
            ToolsSupport = true;
            UserSettingsSupport = true;
            LogicDesignerSupport = false;
            StatusLightSupport = true;
            CurveAnalysisSupport = false;
            LabViewSupport = true;

            HostSystem = "host system";
            HardwareActive = true;

            // By default, data is kept next to the executing assembly.
            DataPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            AboutLogo = FrameworkRessources.LORREVEXCompanyLogo;
            ProductLogo = FrameworkRessources.Hintergrund;

            EmailLink = @"mailto:info@vendor.example";
            CompanyLink = @"http://www.vendor.example";
            EmailLinkText = @"info@vendor.example";
            CompanyLinkText = @"www.vendor.example";

            ShortTimeTimeout = 86400000;
            DemoTimeout = 1800000;

            LicenseProgramName = string.Empty;
            Instance = string.Empty;

            InterfaceType = typeof(Interface.Interface);
            ScriptType = typeof(Script);
            OptionsDialogType = typeof(OptionsDialog);
            OptionsType = typeof(OptionsData);
            // MainLoop builds this type by reflection. It must derive from MainForm and have a
            // public constructor taking a Program.
            MainFormType = typeof(MainForm);

            NoConfirm = false;

            ProgramTestVersionDescription = string.Empty;

            StartUpSetup = string.Empty;

            // Arguments are positional: first the instance, second the startup setup file, third
            // the confirm switch. A missing argument keeps its default.
            if (args != null)
            {
                if (!(args.Length < 1))
                {
                    Instance = args[0];
                }

                if (!(args.Length < 2))
                {
                    StartUpSetup = args[1];
                }

                if (!(args.Length < 3))
                {
                    // Case and surrounding spaces are ignored, so " -noconfirm " also sets
                    // NoConfirm. Any other third argument leaves it false.
                    NoConfirm = args[2].Trim().ToUpper() == "-NOCONFIRM";
                }
            }

            ToolWindow = false;
            CanClose = true;
            ShowSplashScreen = true;
            HideOnExit = false;
            ShowInTaskBar = true;
            HideOnStartup = false;
            HideAllowed = true;
            IsEmbeddedTool = false;
            InterfaceHelp = null;
            Help = null;
            PdfHelp = null;
            GeneralHelp = RunTimeResource.GeneralHelp;
            TopMost = false;
            ShowMessageBoxForErrorOrCriticalWarning = false;

            FrameworkTestVersion = false;
        }


        /// <summary>
        /// Initialize the program with special properties (do this before the MainLoop)
        /// </summary>
        public void Init(bool canClose, bool hideOnExit, bool showInTaskBar, bool toolWindow, bool hideOnStartup, bool showSplashScreen, string setup, string instance, bool keepWindowPositions, bool topMost, bool testManagerPresent, bool hardwareDisabled, string hostSystem, string sres2, string sres3)
        {
            // These replace the values taken from the command line. A null setup is later turned
            // into an empty string by MainLoop, so no startup file is loaded.
            CanClose = canClose;
            HideOnExit = hideOnExit;
            ShowInTaskBar = showInTaskBar;
            ToolWindow = toolWindow;
            ShowSplashScreen = showSplashScreen;
            HideOnStartup = hideOnStartup;
            StartUpSetup = setup;
            Instance = instance;
            TopMost = topMost;
            KeepWindowPositions = keepWindowPositions;
            TestManagerPresent = testManagerPresent;
            // The flag is inverted: passing hardwareDisabled = true makes HardwareActive false.
            HardwareActive = !hardwareDisabled;
            HostSystem = hostSystem;
        }


        /// <summary>
        /// The Program main loop
        /// </summary>
        public void MainLoop()
        {
            // Any exception during startup or in the message loop shows the exception dialog and
            // ends this thread's message loop. Application.Run() without a form keeps running
            // until ExitThread or Exit is called, not merely when the main form closes.
            try
            {
                //Register to unhandled Exceptions, so the exception can be shown
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

                //Set the process priority AboveNormal (due optimal timer mechanismn)
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

                //Set the OK, Abort, Retry, Ignore Buttons on the MessatgeBox for internal errors
                try
                {
                    // A registration failure is swallowed so startup continues.
                    MessageBoxManager.Register();
                }
                catch
                {
                }


                // Both calls must come before the main form is created below. Windows Forms throws
                // InvalidOperationException if SetCompatibleTextRenderingDefault runs after a
                // window exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                //Create the main form, so we have the default settings for the next thing
                var form = (MainForm) MainFormType.GetConstructor(new[] {typeof(Program)}).Invoke(new object[] {this});

                //Check the startup settings
                string extensionName = Path.GetFileNameWithoutExtension(StartUpSetup);
                // An empty, whitespace or null setup path, or one with no file name part, is
                // treated as no startup setup.
                if (extensionName == null || extensionName.Trim() == string.Empty)
                {
                    StartUpSetup = string.Empty;
                }

                //Load a startup setup file
                if (StartUpSetup != string.Empty)
                {
                    try
                    {
                        form.LoadPresetFromFile(StartUpSetup, true);

                        // This runs after the preset load, so the default dock content is applied
                        // on top of what the setup file set.
                        if (KeepWindowPositions)
                        {
                            form.LoadDefaultDockContentFromFile();
                        }
                    }
                    catch (Exception e)
                    {
                        // If the setup fails to load, the program does not stop. It falls back to
                        // the built-in preset, logs the error, disables the interface and shows
                        // the form so the error is visible.
                        form.LoadDefaultRessourcePreset();

                        form.LogException(e);
                        form.DisableInterface(e);

                        form.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                        form.Show();
                        form.Activate();
                    }
                }
                else
                {
                    //Load a default options settings
                    try
                    {
                        form.LoadDefaultOptionsPreset();
                    }
                    catch (Exception e)
                    {
                        // This is the same fallback as for a failing startup file.
                        form.LoadDefaultRessourcePreset();

                        form.LogException(e);
                        form.DisableInterface(e);
                        form.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                        form.Show();
                        form.Activate();
                    }
                }

                //Set the value MainForm
                MainForm = form;

                //Hide the form for starting from the notification area
                if (HideOnStartup)
                {
                    form.Hide();
                    form.HideAllFlotingWindows();
                    if (ShowNotifyIcon)
                    {
                        form.ShowNotifyIcon();
                    }
                }
                else
                {
                    // This guards against showing a form that has already been disposed, which
                    // would throw ObjectDisposedException.
                    if (!form.IsDisposed)
                    {
                        form.Show();
                    }
                }

                //Set the properties for Remoting
                RemotingProgram.Program = this;

                //Start the application
                // Under Mono, ExitThread posts its quit message to the main form of the thread's
                // context, without one to the first UI thread of the process, so a second program
                // in the process would never end. The form becomes the main form once the loop runs
                // (set before, the loop would show a form that starts hidden).
                var context = new ApplicationContext();
                form.BeginInvoke(new MethodInvoker(() => context.MainForm = form));
                Application.Run(context);

                //Unset the properties for Remoting
                RemotingProgram.Program = null;
            }
            catch (Exception e)
            {
                new UnhandledExceptions(e).ShowDialog();
                // ExitThread ends the message loop of this thread only.
                Application.ExitThread();
            }
            finally
            {
                try
                {
                    // Unregistering always runs, even after an exception. A failure here is
                    // swallowed.
                    MessageBoxManager.Unregister();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Thread the MainLoop and wait until the MainForm object is created
        /// </summary>
        /// <returns>the mainform</returns>
        public MainForm ThreadedMainLoop()
        {
            // As a background thread, it does not keep the process alive once the foreground
            // threads end. STA is required for Windows Forms, and the apartment state must be set
            // before Start.
            var mainThread = new Thread(MainLoop) {IsBackground = true};
            mainThread.SetApartmentState(ApartmentState.STA);
            mainThread.Start();

            //Wait until the mainwindow is shown
            while (MainForm == null && mainThread.IsAlive)
            {
                // Polls every 10 ms. MainForm is assigned only after the startup preset has loaded
                // or the fallback has run, so the returned form is already set up.
                Thread.Sleep(10);
            }

            return MainForm;
        }

        #region Presets class members

        /// <summary>
        /// Add a preset with not sub root
        /// </summary>
        protected void AddPreset(string name, string content)
        {
            // An empty root puts the preset at the top level.
            ProgramPresets preset = new ProgramPresets(string.Empty, name, content);
            Presets.Add(preset);
        }

        /// <summary>
        /// Add a preset with a parent root name
        /// </summary>
        protected void AddPreset(string name, string content, string root)
        {
            ProgramPresets preset = new ProgramPresets(root, name, content);
            Presets.Add(preset);
        }

        /// <summary>
        /// Add a preset root with no sub root
        /// </summary>
        protected void AddPresetRoot(string childRoot, string root)
        {
            // This registers childRoot as a name under root with empty content.
            ProgramPresets preset = new ProgramPresets(root, childRoot, string.Empty);
            Presets.Add(preset);
        }

        /// <summary>
        /// Add a preset space with no sub root
        /// </summary>
        protected void AddPresetSpace()
        {
            // The name "-" with empty content marks a space entry.
            ProgramPresets preset = new ProgramPresets(string.Empty, "-", string.Empty);
            Presets.Add(preset);
        }

        /// <summary>
        /// Add a preset space with a root
        /// </summary>
        protected void AddPresetSpace(string root)
        {
            ProgramPresets preset = new ProgramPresets(root, "-", string.Empty);
            Presets.Add(preset);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handler for unhandled exceptions
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The handler shows the dialog on the thread that raised the event. The runtime still
            // ends the process after this handler returns.
            new UnhandledExceptions((Exception) e.ExceptionObject).ShowDialog();
            Application.ExitThread();
        }

        #endregion
    }
}
