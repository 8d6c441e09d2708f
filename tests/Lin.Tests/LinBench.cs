using System;
using System.IO;
using System.Threading.Tasks;
using LORREVEX.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Options;
using Xunit;

// The programs under test share process-wide state (remoting, the message loop thread).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lin.Tests
{
    /// <summary>
    /// Starts a program as its Main does (MainLoop on its own thread, behind the licence check)
    /// in a fresh data folder, and runs calls on its main form's thread.
    /// </summary>
    public class Bench<TForm> : IDisposable where TForm : MainForm
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "linbench" + Guid.NewGuid().ToString("N"));
        public TForm MainForm;

        /// <summary>
        /// The program's virtual interface, as scripts, tools and remote callers reach it.
        /// </summary>
        public LORREVEX.Framework.Interface.Interface Interface;

        protected void Start(Program program)
        {
            Directory.CreateDirectory(DataPath);
            // Mono's file dialogs start in the desktop folder when they remember no other and
            // stop with a message box while it is missing (as on a fresh machine).
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            program.DataPath = DataPath;
            program.ShowSplashScreen = false;
            Task<MainForm> start = Task.Run(() => program.ThreadedMainLoop());
            Assert.True(start.Wait(TimeSpan.FromSeconds(60)), "the program did not start");
            MainForm = (TForm)start.Result;
            Interface = new LORREVEX.Framework.Interface.Interface(MainForm);
        }

        public string File(string name)
        {
            return Path.Combine(DataPath, name);
        }

        public T Run<T>(Func<T> function)
        {
            return (T)MainForm.Invoke(function);
        }

        public void Run(Action action)
        {
            MainForm.Invoke(action);
        }

        public virtual void Dispose()
        {
            if (MainForm != null && !MainForm.IsDisposed)
            {
                Run(() => MainForm.ForceClose());
            }
        }
    }

    /// <summary>
    /// The LIN program on a setup with two lines on the simulated bus, both with the bench LDF
    /// file: "LIN 1" master, "LIN 2" slave.
    /// </summary>
    public class LinBench : Bench<LinMainForm>
    {
        public const string Channel = "LIN Simulator Channel 1;10001;0";

        public LinBench(Action<LinOptionsData> adjust = null)
        {
            Directory.CreateDirectory(DataPath);
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "bench.ldf"), File("bench.ldf"));
            LinOptionsData options = new LinOptionsData();
            options.LinesOptions.Count = 2;
            options.LinesOptions.LineOptions = new[] {Line("LIN 1", true), Line("LIN 2", false)};
            options.LDFSelectionOptions = new[] {new LDFSelectionOptions {PathToLDF = File("bench.ldf")}, new LDFSelectionOptions {PathToLDF = File("bench.ldf")}};
            adjust?.Invoke(options);
            options.SaveToFile(File("bench.xml"));
            Start(new LinProgram(new[] {"", File("bench.xml"), "-noconfirm"}));
        }

        private static LineOptions Line(string name, bool master)
        {
            return new LineOptions {CardName = name, DefaultName = name, Active = true, Port = Channel, Master = master};
        }
    }
}
