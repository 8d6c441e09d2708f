/*
 * Starts whole programs on a bench. The framework's main window must list its standard windows and
 * give back the same options after saving and loading a preset. The LIN program must start
 * unlicensed, with a group of windows for each line.
 */
using System.IO;
using System.Linq;
using LORREVEX.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using Xunit;

namespace Lin.Tests
{
    public class StartTests
    {
        private class FrameworkBench : Bench<MainForm>
        {
            public FrameworkBench()
            {
                Start(new Program());
            }
        }

        [Fact]
        public void MainForm_BuildsItsWindowsAndPresetSavedToFileLoadsBackEqual()
        {
            using (var bench = new FrameworkBench())
            {
                // Each of these windows must appear in the list the main form gives.
                var forms = bench.Run(() => bench.MainForm.GetLORREVEXForms());
                Assert.Contains(bench.MainForm.Logger.LogMonitor, forms);
                Assert.Contains(bench.MainForm.Trace, forms);
                Assert.Contains(bench.MainForm.VirtualInterface, forms);
                Assert.Contains(bench.MainForm.GlobalVariables, forms);
                Assert.Contains(bench.MainForm.ScriptEngine, forms);

                string file = bench.File("preset.xml");
                // The options text after saving to the file must equal the text after loading it,
                // and the loaded file becomes the current preset.
                string saved = bench.Run(() =>
                {
                    bench.MainForm.Options.GeneralOptions.ApplicationTitle = "Bench";
                    bench.MainForm.SavePreset(file, true);
                    return bench.MainForm.Options.SaveToString();
                });
                string loaded = bench.Run(() =>
                {
                    bench.MainForm.LoadPresetFromFile(file, true);
                    return bench.MainForm.Options.SaveToString();
                });
                Assert.Equal(saved, loaded);
                Assert.Equal(file, bench.MainForm.CurrentPreset);
            }
        }

        [Fact]
        public void LinProgram_StartsBehindTheLicenceCheckWithTheWindowsOfEachLine()
        {
            using (var bench = new LinBench())
            {
                // Unlicensed, the program runs as a demo and says so in its title.
                Assert.False(bench.MainForm.Licensed);
                Assert.Contains("(Demo)", bench.Run(() => bench.MainForm.Text));
                var titles = bench.Run(() => bench.MainForm.GetLORREVEXForms().Select(f => f.Text).ToList());
                // Each line has a window titled after it, plus one per suffix, such as "LIN
                // 1_Frames".
                foreach (string line in new[] {"LIN 1", "LIN 2"})
                {
                    Assert.Contains(line, titles);
                    foreach (string window in new[] {"_Diagnostics", "_Frames", "_Signals", "_Nodes", "_Scheduler"})
                        Assert.Contains(line + window, titles);
                }
            }
        }
    }
}
