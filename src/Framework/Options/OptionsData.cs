using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORREVEX.Framework.UserSettings;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Root of the program setup. Every section is created here, so a new instance gives a
    /// working program; a section missing in a loaded file keeps these defaults.
    /// </summary>
    [Serializable]
    public class OptionsData : OptionsBase
    {
        public OptionsData()
        {
            GeneralOptions = new GeneralOptions();
            MainFormLayout = new MainFormLayout();
            ScriptEngineOptions = new ScriptEngineOptions();
            LogicDesignerBaseOptions = new LogicDesignerBaseOptions();
            ToolsOptions = new ToolsOptions();
            ToolbarOptions = new ToolbarOptions();
            StatusLightOptions = new StatusLightOptions();
            LoggerOptions = new LoggerOptions();
            TraceOptions = new TraceOptions();
            VirtualInterfaceOptions = new VirtualInterfaceOptions();
            GlobalVariablesOptions = new GlobalVariablesOptions();
            ReportOptions = new List<ReportViewOptions>();
            NumberReportForms = 0;
            UserSettings = new SetupList();
        }

        #region Properties
        public GeneralOptions GeneralOptions { get; set; }
        public MainFormLayout MainFormLayout { get; set; }
        public ScriptEngineOptions ScriptEngineOptions { get; set; }
        public LogicDesignerBaseOptions LogicDesignerBaseOptions { get; set; }
        public ToolsOptions ToolsOptions { get; set; }
        public ToolbarOptions ToolbarOptions { get; set; }
        public StatusLightOptions StatusLightOptions { get; set; }
        public LoggerOptions LoggerOptions { get; set; }
        public TraceOptions TraceOptions { get; set; }
        public VirtualInterfaceOptions VirtualInterfaceOptions { get; set; }
        public GlobalVariablesOptions GlobalVariablesOptions { get; set; }
        public List<ReportViewOptions> ReportOptions { get; set; }
        public int NumberReportForms { get; set; }
        public SetupList UserSettings { get; set; }

        /// <summary>
        /// Keep these sections in side files next to the setup (see MainForm.SavePreset).
        /// </summary>
        public bool UseExternalScriptFile { get; set; }
        public bool UseExternalLogicDesignerFile { get; set; }
        public bool UseExternalCustomFile { get; set; }
        #endregion
    }

    /// <summary>
    /// Program-wide settings edited on the General page of the options dialog.
    /// </summary>
    [Serializable]
    public class GeneralOptions
    {
        public string ApplicationTitle { get; set; } = string.Empty;

        /// <summary>
        /// Saves the setup encrypted and asks for Password before leaving the automatic test mode.
        /// Password and RepeatedPassword must match (see MainForm.AdjustLocalMode).
        /// </summary>
        public bool EncryptSetup { get; set; }
        public string Password { get; set; } = string.Empty;
        public string RepeatedPassword { get; set; } = string.Empty;

        /// <summary>
        /// GZip-compressed image bytes of the main window icon; null keeps the default icon.
        /// </summary>
        public byte[] MainFormIcon { get; set; }

        public bool Remoting { get; set; }

        /// <summary>
        /// Empty means the channel name is built by the main form.
        /// </summary>
        public string RemotingChannel { get; set; } = string.Empty;
    }

    /// <summary>
    /// Bounds, state and docking layout of the main window.
    /// </summary>
    [Serializable]
    public class MainFormLayout
    {
        public struct PointInt
        {
            public PointInt(int x, int y)
            {
                X = x;
                Y = y;
            }

            public int X { get; set; }
            public int Y { get; set; }
        }

        public struct SizeInt
        {
            public SizeInt(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public MainFormLayout()
        {
            Location = new PointInt(50, 50);
            Size = new SizeInt(1024, 768);
            WindowState = FormWindowState.Normal;
            ShowMainMenu = true;
            DockContent = string.Empty;
        }

        public PointInt Location { get; set; }
        public SizeInt Size { get; set; }
        public FormWindowState WindowState { get; set; }
        public bool ShowMainMenu { get; set; }

        /// <summary>
        /// Docking layout XML of the dock panel; empty means no saved layout.
        /// </summary>
        public string DockContent { get; set; }
    }
}
