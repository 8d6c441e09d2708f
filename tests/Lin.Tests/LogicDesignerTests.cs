/*
 * Checks logic blocks one at a time by linking fixed source connectors to their inputs, stepping
 * them, and changing a returned source's Status between cycles. It then runs a small design
 * through the designer and through a save and load. The timed checks sleep 150 ms against 100 ms
 * settings.
 */
using System.Linq;
using System.Threading;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.LogicDesigner;
using LORREVEX.Framework.Options;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// The logic blocks' rules, with inputs linked to outputs as the logic designer links them.
    /// The blocks are controls, so these tests need a display (xvfb-run under Mono).
    /// </summary>
    public class LogicDesignerTests
    {
        private const ConnectorStatus Low = ConnectorStatus.Low;
        private const ConnectorStatus High = ConnectorStatus.High;

        /// <summary>
        /// Links input i to a new source at levels[i] and returns the sources so a test can change
        /// them later. Inputs past the given levels keep their link, and calling it again on a node
        /// replaces the earlier links.
        /// </summary>
        private static OutputConnector[] Link(LogicNode node, params ConnectorStatus[] levels)
        {
            var sources = levels.Select(level => new OutputConnector { Status = level }).ToArray();
            for (int i = 0; i < sources.Length; i++)
                node.InputConnectors[i].LinkedConnector = sources[i];
            return sources;
        }

        private static ConnectorStatus Cycle(LogicNode node)
        {
            node.ProcessCycle();
            return node.OutputConnector.Status;
        }

        [Fact]
        public void And_AppliesInputAndOutputInversions()
        {
            var and = new ANDNode(null) { InvertInput2 = true };
            var inputs = Link(and, High, Low);
            // With input 2 inverted, High AND not Low is High; inverting the output then gives
            // Low.
            Assert.Equal(High, Cycle(and));
            and.InvertOutput = true;
            Assert.Equal(Low, Cycle(and));
            // An Undefined input makes ProcessCycle return false.
            inputs[0].Status = ConnectorStatus.Undefined;
            Assert.False(and.ProcessCycle());

            var and4 = new AND4Node(null) { InvertInput3 = true };
            inputs = Link(and4, High, High, Low);   // input 4 unlinked counts as High
            // With input 3 inverted, High, High, not Low and the unlinked High give High; setting
            // input 3 High then makes the output Low.
            Assert.Equal(High, Cycle(and4));
            inputs[2].Status = High;
            Assert.Equal(Low, Cycle(and4));
        }

        [Fact]
        public void Flash_AlternatesAfterLowAndHighTimeAndStopsWhenDisabled()
        {
            var flash = new FlashNode(null) { LowTime = 100, HighTime = 100 };
            var enable = Link(flash, High);
            // The output is Low first, High after 150 ms (past LowTime), and still High on an
            // immediate second cycle because HighTime has not run out.
            Assert.Equal(Low, Cycle(flash));
            Thread.Sleep(150);
            Assert.Equal(High, Cycle(flash));
            Assert.Equal(High, Cycle(flash));
            Thread.Sleep(150);
            Assert.Equal(Low, Cycle(flash));
            // With enable Low, the output stays Low past the time that would have switched it.
            enable[0].Status = Low;
            Thread.Sleep(150);
            Assert.Equal(Low, Cycle(flash));
        }

        [Fact]
        public void FlipFlop_SetsResetsAndResolvesBothActiveByType()
        {
            var ff = new FlipFlopNode(null);
            var set = Link(ff, High);   // only S linked
            Assert.Equal(High, Cycle(ff));
            set[0].Status = Low;
            Assert.Equal(High, Cycle(ff));
            // With R High, the flip-flop resets to Low.
            var inputs = Link(ff, Low, High);
            Assert.Equal(Low, Cycle(ff));
            inputs[0].Status = High;
            Assert.Equal(Low, Cycle(ff));   // FF keeps its state when both are active

            // With both inputs High, RSFF starts High yet ends Low, while SRFF ends High.
            var rs = new FlipFlopNode(null) { FlipFlopType = FlipFlopType.RSFF, InitStatus = High };
            Link(rs, High, High);
            Assert.Equal(Low, Cycle(rs));
            var sr = new FlipFlopNode(null) { FlipFlopType = FlipFlopType.SRFF };
            Link(sr, High, High);
            Assert.Equal(High, Cycle(sr));
        }

        [Fact]
        public void EdgeAndPulse_PulsesOnTheChosenEdgeOnly()
        {
            var edge = new EdgeAndPulseNode(null) { EdgeMode = EdgeMode.Raising, OutputHoldTime = 100 };
            var input = Link(edge, High);
            Assert.Equal(Low, Cycle(edge));   // a constant input is no edge
            input[0].Status = Low;
            Assert.Equal(Low, Cycle(edge));
            // Only this Low-to-High change pulses, and 150 ms later the 100 ms hold is over.
            input[0].Status = High;
            Assert.Equal(High, Cycle(edge));
            Thread.Sleep(150);
            Assert.Equal(Low, Cycle(edge));

            var falling = new EdgeAndPulseNode(null) { EdgeMode = EdgeMode.Falling };
            input = Link(falling, High);
            // This cycle shows the node a High, so the next Low is a falling edge.
            falling.ProcessCycle();
            input[0].Status = Low;
            Assert.Equal(High, Cycle(falling));
            Assert.Equal(Low, Cycle(falling));   // OutputHoldTime 0: one cycle
        }

        [Fact]
        public void Debouncer_SwitchesAfterStableTimeAndHoldsInvertedOutput()
        {
            // With InvertOutput set, High means the debounced level is still Low until the High
            // input has lasted DebounceTime.
            var debouncer = new DebouncerNode(null) { DebounceTime = 100, InvertOutput = true };
            var input = Link(debouncer, High);
            Assert.Equal(High, Cycle(debouncer));
            Assert.Equal(High, Cycle(debouncer));
            Thread.Sleep(150);
            Assert.Equal(Low, Cycle(debouncer));
            // This Low lasts only one cycle before 150 ms of High, so the output holds Low
            // throughout.
            input[0].Status = Low;
            Assert.Equal(Low, Cycle(debouncer));
            input[0].Status = High;
            Thread.Sleep(150);
            Assert.Equal(Low, Cycle(debouncer));
        }

        private static string Levels(LogicDesigner designer)
        {
            return string.Join(" ", designer.Nodes.Select(node => node.OutputConnector.Status));
        }

        /// <summary>
        /// Each index names the node driving that input; -1 points at no node.
        /// </summary>
        private static ConnectorConfig[] Links(params int[] nodeIndexes)
        {
            return nodeIndexes.Select(index => new ConnectorConfig { LinkedLocigNode = index }).ToArray();
        }

        [Fact]
        public void Designer_RunsASavedDesignAndLoadsItBack()
        {
            var options = new LogicDesignerOptions();
            // Listed against the signal flow: the designer runs a block after those driving it.
            options.LogicDesignerConfig.LogicNodeConfigs.AddRange(new[]
            {
                new LogicNodeConfig { Type = LogicNodeType.FlipFlop, InputConnectors = Links(1, -1) },
                new LogicNodeConfig { Type = LogicNodeType.AND, InputConnectors = Links(2, 3) },
                new LogicNodeConfig { Type = LogicNodeType.Input, Input = string.Empty, InvertOutput = true },   // no source: Low, inverted High
                new LogicNodeConfig { Type = LogicNodeType.High }
            });
            // Node 2 is inverted with no source, so it is High, and node 3 is High; after one
            // cycle the AND and the flip-flop it sets are both High.
            var designer = new LogicDesigner(null, null, options, "Logic", null);
            designer.ProcessCycle();
            Assert.Equal("High High High High", Levels(designer));
            ((InputNode)designer.Nodes[2]).Invert = false;
            // Node 2 uninverted is Low, so the AND is Low, while the flip-flop keeps High.
            designer.ProcessCycle();
            Assert.Equal("High Low Low High", Levels(designer));

            // After UpdateOptions the saved text holds node 2 uninverted, as the loaded design's
            // Low shows.
            designer.UpdateOptions(false);
            var saved = (LogicDesignerConfig)OptionsBase.LoadFromString(options.LogicDesignerConfig.SaveToString(), typeof(LogicDesignerConfig));
            var loaded = new LogicDesigner(null, null, new LogicDesignerOptions { LogicDesignerConfig = saved }, "Logic", null);
            // Indexes are turned back into the driving node's own connector object.
            Assert.Same(loaded.Nodes[2].OutputConnector, loaded.Nodes[1].InputConnectors[0].LinkedConnector);
            loaded.ProcessCycle();
            // The loaded flip-flop does not carry the earlier High: with its set input Low, it
            // reads Low.
            Assert.Equal("Low Low Low High", Levels(loaded));
        }
    }
}
