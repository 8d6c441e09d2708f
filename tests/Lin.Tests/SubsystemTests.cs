using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.LogicDesigner;
using LORREVEX.Framework.Options;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// The program's optional windows, switched on as a program built on the framework does.
    /// </summary>
    public class SubsystemTests
    {
        /// <summary>
        /// Waits until actual gives expected, for at most 10 s.
        /// </summary>
        private static void WaitFor<T>(T expected, Func<T> actual)
        {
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
            }, program => program.LogicDesignerSupport = true))
            {
                LogicDesigner logic = bench.Run(() => bench.MainForm.LogicDesigners.Single());
                Assert.Contains(logic, bench.Run(() => bench.MainForm.GetLORREVEXForms()));
                Func<string> levels = () => bench.Run(() => string.Join(" ", logic.Nodes.Select(node => node.OutputConnector.Status)));
                Assert.True(bench.Run(() => logic.Running));
                WaitFor("High High High High", levels);   // SeatHeat starts at its LDF init value 1
                bench.Interface.SetValue("LIN 1_Signals.SetSignal.SeatHeat", "0");
                WaitFor("Low High Low High", levels);   // the flip-flop keeps its state
            }
        }
    }
}
