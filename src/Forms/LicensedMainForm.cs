using System;
using System.Windows.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Forms
{
    /// <summary>
    /// Main form that checks the licence when it is created. Without a licence the program runs
    /// as a demo: it says so when its windows are up and ends after Program.DemoTimeout ms.
    /// </summary>
    public class LicensedMainForm : MainForm
    {
        private Timer demoTimer;

        /// <summary>
        /// For the forms designer: a LIN program without splash screen.
        /// </summary>
        public LicensedMainForm() : base(new LinProgram {ShowSplashScreen = false})
        {
            CheckLicense();
        }

        public LicensedMainForm(Program program) : base(program)
        {
            CheckLicense();
        }

        public bool Licensed { get; private set; }

        private void CheckLicense()
        {
            string name = string.IsNullOrEmpty(Program.LicenseProgramName) ? AssemblyTitle : Program.LicenseProgramName;
            try
            {
                Licensed = Performance.Check(name);
            }
            catch (Exception)
            {
                Licensed = false;
            }

            if (!Licensed)
            {
                TitleExtension = " (Demo)";
                demoTimer = new Timer {Interval = Program.DemoTimeout};
                demoTimer.Tick += DemoTimerTick;
                demoTimer.Start();
            }
        }

        protected override void InitializeFormsCompleted()
        {
            base.InitializeFormsCompleted();
            if (!Licensed)
            {
                Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, string.Format("No licence found: demo version, the program ends after {0} minutes.", Program.DemoTimeout / 60000));
            }
        }

        private void DemoTimerTick(object sender, EventArgs e)
        {
            demoTimer.Stop();
            Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, "The demo time is over, the program ends.");
            ForceClose();
        }
    }
}
