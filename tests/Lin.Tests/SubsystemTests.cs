/*
 * Starts the LIN program on a bench with one optional window switched on through an options
 * callback, drives it as a user or script would, and checks the window or the signals. Signals are
 * set and read by name through bench.Interface, such as "LIN 1_Signals.SetSignal.SeatHeat" and its
 * GetSignal twin. Work running on the program's own timers is awaited with WaitFor, and drawings
 * are checked by counting pixels of one colour.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Hardware;
using LORREVEX.Framework.LogicDesigner;
using LORREVEX.Framework.Options;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// The program's optional windows, which the LIN program switches on.
    /// </summary>
    public class SubsystemTests
    {
        /// <summary>
        /// Waits until actual gives expected, for at most 10 s.
        /// </summary>
        private static void WaitFor<T>(T expected, Func<T> actual)
        {
            // Polls every 20 ms until the values match or 10 s pass. The final Assert reads actual
            // once more, so a timeout reports the last value, and object.Equals copes with null.
            Stopwatch watch = Stopwatch.StartNew();
            while (!Equals(actual(), expected) && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(expected, actual());
        }

        private static ConnectorConfig[] Links(params int[] nodeIndexes)
        {
            return nodeIndexes.Select(index => new ConnectorConfig { LinkedLocigNode = index }).ToArray();
        }

        [Fact]
        public void LogicDesigner_RunsTheSavedDesignOnALinSignal()
        {
            var designer = new LogicDesignerOptions();
            designer.LogicDesignerConfig.AutoStart = true;
            designer.LogicDesignerConfig.Interval = 20;
            // The nodes are listed in signal order: SeatHeat's input is ANDed with constant High
            // and sets a flip-flop with no reset. AutoStart runs the design every Interval, so the
            // test waits for the levels rather than cycling it.
            designer.LogicDesignerConfig.LogicNodeConfigs.AddRange(new[]
            {
                new LogicNodeConfig { Type = LogicNodeType.Input, Input = "LIN 1_Signals.GetSignal.SeatHeat" },
                new LogicNodeConfig { Type = LogicNodeType.High },
                new LogicNodeConfig { Type = LogicNodeType.AND, InputConnectors = Links(0, 1) },
                new LogicNodeConfig { Type = LogicNodeType.FlipFlop, InputConnectors = Links(2, -1) }
            });
            using (var bench = new LinBench(options =>
            {
                options.LogicDesignerBaseOptions.NumberDesigners = 1;
                options.LogicDesignerBaseOptions.LogicDesignerOptions = new[] { designer };
            }))
            {
                // The designer appears among the main form's windows and is already running.
                LogicDesigner logic = bench.Run(() => bench.MainForm.LogicDesigners.Single());
                Assert.Contains(logic, bench.Run(() => bench.MainForm.GetLORREVEXForms()));
                Func<string> levels = () => bench.Run(() => string.Join(" ", logic.Nodes.Select(node => node.OutputConnector.Status)));
                Assert.True(bench.Run(() => logic.Running));
                WaitFor("High High High High", levels);   // SeatHeat starts at its LDF init value 1
                // Setting SeatHeat to 0 turns the input and the AND Low.
                bench.Interface.SetValue("LIN 1_Signals.SetSignal.SeatHeat", "0");
                WaitFor("Low High Low High", levels);   // the flip-flop keeps its state
            }
        }

        [Fact]
        public void Tool_ForwardsToolNamesToLinExeStartedAsTool()
        {
            using (var bench = new LinBench(options =>
            {
                // The tool runs the same lines from its own setup, beside the host's.
                string folder = Path.GetDirectoryName(options.LDFSelectionOptions[0].PathToLDF);
                // The file is written before the tool entry is added, so the tool's setup holds
                // the same lines but no tool.
                options.SaveToFile(Path.Combine(folder, "tool.xml"));
                options.ToolsOptions.Count = 1;
                // The tool is Lin.exe from the test's own output folder, given tool.xml by its
                // file name only.
                options.ToolsOptions.ToolOptions = new[] { new ToolOptions { ToolName = "LinTool", Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lin.exe"), Setup = "tool.xml" } };
            }))
            {
                // Names prefixed with the ToolName go to the started tool's interface, reaching
                // its frames and its own SeatHeat.
                Assert.Contains("SeatControl", bench.Interface.GetStringStream("LinTool.LIN 1_Frames.GetFrameNames"));
                bench.Interface.SetValue("LinTool.LIN 1_Signals.SetSignal.SeatHeat", "2");
                Assert.Equal(2, bench.Interface.GetValue("LinTool.LIN 1_Signals.GetSignal.SeatHeat"));
                Assert.Equal(1, bench.Interface.GetValue("LIN 1_Signals.GetSignal.SeatHeat"));   // the host's own line is another bus
            }
        }

        [Fact]
        public void Toolbar_ButtonAScriptGetsSendsItsSettingsWhenClicked()
        {
            using (var bench = new LinBench(options => options.ToolbarOptions.Active = true))
            {
                Toolbar toolbar = bench.MainForm.ToolbarBase;
                var button = toolbar.GetToolbarButton("Heat");   // as Script.GetToolbarButton, from the script's thread
                // Asking for the same name gives back the same button.
                Assert.Same(button, toolbar.GetToolbarButton("Heat"));
                // Clicking the button, once it is shown on the dock panel, writes StringValue to
                // the name in SetString, so SeatHeat reads 3.
                button.SetString = "LIN 1_Signals.SetSignal.SeatHeat";
                button.StringValue = "3";
                bench.Run(() =>
                {
                    toolbar.Show(bench.MainForm.DockPanel);
                    button.PerformClick();
                });
                Assert.Equal(3, bench.Interface.GetValue("LIN 1_Signals.GetSignal.SeatHeat"));
            }
        }

        [Fact]
        public void Clock_ShowsTheTime()
        {
            using (var bench = new LinBench())
            {
                Clock clock = bench.Run(() => bench.MainForm.GetLORREVEXForms().OfType<Clock>().Single());
                // Date and time sit on separate lines of the label; joining them with a space
                // makes the text parseable. The shown time may trail the current time by up to 2
                // s.
                DateTime shown = DateTime.Parse(bench.Run(() => clock.Controls.OfType<Label>().Single().Text).Replace(Environment.NewLine, " "));
                Assert.InRange((DateTime.Now - shown).TotalSeconds, 0, 2);
            }
        }

        [Fact]
        public void StatusLight_ShowsTheWorstStateTheLogReported()
        {
            using (var bench = new LinBench(options => options.StatusLightOptions.Active = true))
            {
                // The light's label reads "Level: message".
                Func<string> state = () => bench.Run(() => bench.MainForm.StatusLight.Controls.OfType<Label>().Single().Text);
                Assert.StartsWith("CriticalWarning: No licence found", state());   // the demo start
                bench.MainForm.Logger.Log("Bench", LogLevel.Error, "Line lost");
                WaitFor("Error: Line lost", state);
                // A later Warning must not replace the worse Error. Since the expected text is
                // already shown, a fixed 200 ms pause takes the place of WaitFor.
                bench.MainForm.Logger.Log("Bench", LogLevel.Warning, "Slow");
                Thread.Sleep(200);
                Assert.Equal("Error: Line lost", state());
            }
        }

        [Fact]
        public void ReportView_ShowsRegisteredDataUntilCleared()
        {
            using (var bench = new LinBench(options => options.NumberReportForms = 1))
            {
                ReportView view = bench.MainForm.ReportView.Single();
                DataGridView grid = bench.Run(() => view.Controls.OfType<DataGridView>().Single());
                // The two anonymous objects become grid rows; row 1 shows the second one's
                // properties in order, with 0x20 shown as 32.
                bench.Interface.RegisterUserData("ReportView0", new[] { new { Frame = "SeatStatus", Id = 0x10 }, new { Frame = "MirrorStatus", Id = 0x20 } });
                Assert.Equal("MirrorStatus 32", bench.Run(() => string.Join(" ", grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))));
                bench.Interface.ClearUserData("ReportView0");
                // Clearing the data leaves no rows.
                Assert.Equal(0, bench.Run(() => grid.Rows.Count));
            }
        }

        /// <summary>
        /// Draws the control into a bitmap of its size and counts pixels whose ARGB value equals
        /// the colour exactly, alpha included.
        /// </summary>
        private static int Pixels(Control control, Color color)
        {
            using (var bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
                int count = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        count += bitmap.GetPixel(x, y).ToArgb() == color.ToArgb() ? 1 : 0;
                return count;
            }
        }

        [Fact]
        public void ScriptCurveDisplay_DrawsTheScriptsCurvesAndTheSelectedFilter()
        {
            using (var bench = new LinBench())
            {
                ScriptCurveDisplay display = bench.MainForm.ScriptCurveDisplay;
                FilterDisplay filterDisplay = bench.MainForm.ScriptFilterDisplay;
                // Builds two curves of 256 samples: a sine of i/10 in row 0 and a ramp from 0 to
                // 255 in row 1.
                var data = new double[2, 256];
                for (int i = 0; i < 256; i++)
                {
                    data[0, i] = Math.Sin(i / 10.0);
                    data[1, i] = i;
                }
                bench.Interface.Script.SetScriptCurveDisplay("Bench", data, 1000, new[] { "Sine", "Ramp" }, false, false, null, null, null, null);
                bench.Run(() =>
                {
                    display.Show(bench.MainForm.DockPanel);
                    Assert.True(Pixels(display, Color.Blue) > 100);   // curve 1
                    Assert.True(Pixels(display, Color.Red) > 100);    // curve 2
                    // No filter is chosen yet, so the filter display has no blue.
                    Assert.Equal(0, Pixels(filterDisplay, Color.Blue));
                    ScriptFilterSelect filter = bench.MainForm.GetLORREVEXForms().OfType<ScriptFilterSelect>().First();
                    // Ticking Active and Curve 1 in the first filter selection window gives curve
                    // 1 a filter to draw.
                    foreach (CheckBox checkBox in filter.Controls[0].Controls.OfType<CheckBox>().Where(box => box.Text == "Active" || box.Text == "Curve 1"))
                        checkBox.Checked = true;
                    filterDisplay.Show(bench.MainForm.DockPanel);
                    Assert.True(Pixels(filterDisplay, Color.Blue) > 100);   // the gain of curve 1's filter
                });
            }
        }

        [Fact]
        public void DeviceList_ListsTheFtdiDevicesTheDriverReports()
        {
            // The simulated adapter is attached before the program starts, and its two strings
            // appear in subitems 2 and 3 of a list row.
            Ftdi.AttachSimulatedDevice("FT000123", "Bench adapter");
            using (var bench = new LinBench())
            {
                DeviceList list = bench.Run(() => bench.MainForm.GetLORREVEXForms().OfType<DeviceList>().Single());
                bench.Run(() => list.Show(bench.MainForm.DockPanel));
                var rows = bench.Run(() => list.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(item => item.SubItems[2].Text + " " + item.SubItems[3].Text).ToList());
                Assert.Contains("FT000123 Bench adapter", rows);
            }
        }
    }
}
