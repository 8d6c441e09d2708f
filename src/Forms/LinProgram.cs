using System;
using LORREVEX.Framework;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
    /// <summary>
    /// The LIN program: the framework's program with the LIN main form, options and options
    /// dialog, and the framework's optional subsystems switched on.
    /// </summary>
    public class LinProgram : Program
    {
        /// <summary>
        /// Adds the edition name to the window title.
        /// </summary>
        public bool ContinentalEdition;

        /// <summary>
        /// DllInterface starts a program embedded as a tool through this constructor.
        /// </summary>
        public LinProgram() : this(null)
        {
        }

        public LinProgram(string[] args) : base(args)
        {
            MainFormType = typeof(LinMainForm);
            OptionsType = typeof(LinOptionsData);
            OptionsDialogType = typeof(LinOptionsDialog);
            LogicDesignerSupport = true;
            ClockSupport = true;
            ToolbarSupport = true;
            ReportDataSupport = true;
            ScriptCurveDisplaySupport = true;
            CurveAnalysisSupport = true;
            ExternalSetupFilesSupport = true;
            MenuActionSupport = true;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            new LinProgram(args).MainLoop();
        }
    }
}
