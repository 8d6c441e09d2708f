/*
 * Checks that LINLdf parses the bench LDF text into nodes, frames, signals, diagnostic frames,
 * schedules and node attributes, and that it rejects or warns about edited copies of that text.
 * Each test builds its input from BenchLdf, sometimes altered with a string Replace before
 * parsing. The last test writes the parsed model back with ToString and parses that text again, so
 * reading and writing are checked against each other.
 */
using System;
using System.IO;
using System.Linq;
using LINLdfParser;
using Xunit;

namespace Lin.Tests
{
    public class LdfTests
    {
        /// <summary>
        /// Read anew from Data/bench.ldf under the test output folder on each access, so every test
        /// gets its own unchanged copy of the text.
        /// </summary>
        internal static string BenchLdf => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "bench.ldf"));

        [Fact]
        public void Ldf_ReadsNodesFramesSignalsAndSchedulesAsWritten()
        {
            LINLdf ldf = new LINLdf(BenchLdf);

            Assert.Empty(ldf.GetWarnings());
            Assert.True(ldf.IsLinDexriptionFile);
            Assert.Equal("2.1", ldf.LinProtocolVersion);
            Assert.Equal(19200.0, ldf.LinSpeed);
            Assert.Equal("BENCH", ldf.ChannelName);

            Assert.Equal("Gateway", ldf.MasterNode.Name);
            // Time base is in seconds, so 0.005 is 5 ms, compared to six decimal places.
            Assert.Equal(0.005, ldf.MasterNode.TimeBase, 6);
            Assert.Equal(new[] {"Seat", "Mirror"}, ldf.SlaveNodes.Select(n => n.Name));

            Assert.Equal(new[] {"SeatStatus", "SeatControl", "MirrorStatus", "MirrorControl"}, ldf.Frames.Select(f => f.Name));
            var mirrorStatus = ldf.Frames[2];
            Assert.Equal(0x20, mirrorStatus.ID);
            Assert.Equal(2, mirrorStatus.Size);
            // Same rather than Equal: the frame's sender must be the very node object from
            // SlaveNodes, not a copy with the same name.
            Assert.Same(ldf.SlaveNodes[1], mirrorStatus.Sender);
            Assert.Equal(new[] {"MirrorX", "MirrorY"}, mirrorStatus.Signals.Select(s => s.Name));
            Assert.False(mirrorStatus.EnhancedChecksum); // Mirror speaks LIN 1.3
            Assert.True(ldf.Frames[0].EnhancedChecksum);

            var mirrorY = ldf.Signals.Single(s => s.Name == "MirrorY");
            // StartIndex is a bit offset in the frame, so 8 puts MirrorY at the start of the
            // second byte of the 2-byte frame.
            Assert.Equal(8, mirrorY.StartIndex);
            Assert.Equal(0x10ul, ldf.Signals.Single(s => s.Name == "MirrorX").InitValue);

            // The master request (0x3C) and slave response (0x3D) frames; their 16 signals are one
            // per data byte of the two 8-byte frames.
            Assert.Equal(new[] {0x3C, 0x3D}, ldf.DiagnosticFrames.Select(f => (int) f.ID));
            Assert.Equal(16, ldf.DiagnosticSignals.Count);

            Assert.Equal(new[] {"Normal", "Diagnostic"}, ldf.Schedules.Select(s => s.Name));
            Assert.Same(ldf.Frames[2], ldf.Schedules[0].Elements[2].LINFrame);
            // Delays are in seconds, so 0.02 is a 20 ms slot.
            Assert.Equal(0.02, ldf.Schedules[1].Elements[0].Delay, 6);

            var seat = ldf.LINNodeAttributes.Single(a => a.LinNode.Name == "Seat");
            Assert.Equal(1, seat.ConfiguredNad);
        }

        [Fact]
        public void Ldf_FaultyFrameRaisesError()
        {
            // LIN frames carry at most 8 data bytes, so a size of 9 must make the constructor
            // throw.
            string text = BenchLdf.Replace("SeatStatus: 0x10, Seat, 2", "SeatStatus: 0x10, Seat, 9");
            var ex = Assert.Throws<Exception>(() => new LINLdf(text));
            Assert.Contains("Invalid length: 9", ex.Message);
        }

        [Fact]
        public void Ldf_FrameOfUnknownNodeIsDroppedWithWarning()
        {
            // A frame whose sender is no known node does not throw; it is left out and a warning
            // is added instead.
            string text = BenchLdf.Replace("MirrorControl: 0x21, Gateway, 1", "MirrorControl: 0x21, Nobody, 1");
            LINLdf ldf = new LINLdf(text);
            Assert.DoesNotContain(ldf.Frames, f => f.Name == "MirrorControl");
            Assert.NotEmpty(ldf.GetWarnings());
        }

        [Fact]
        public void Ldf_UnbalancedBraceIsReported()
        {
            // One extra closing brace after otherwise valid text must fail the parse.
            Assert.Throws<Exception>(() => new LINLdf(BenchLdf + "}"));
        }

        [Fact]
        public void Ldf_WrittenTextReadsBackTheSameModel()
        {
            LINLdf ldf = new LINLdf(BenchLdf);
            LINLdf again = new LINLdf(ldf.ToString());
            // Frames are compared as joined name, ID and size strings, so order and all three
            // values must survive the round trip.
            Assert.Equal(ldf.Frames.Select(f => f.Name + f.ID + f.Size), again.Frames.Select(f => f.Name + f.ID + f.Size));
            Assert.Equal(ldf.Schedules.SelectMany(s => s.Elements).Select(e => e.Name), again.Schedules.SelectMany(s => s.Elements).Select(e => e.Name));

            // A node without initial_NAD (-1) is written without the line.
            LINLdf noInitialNad = new LINLdf(BenchLdf.Replace("initial_NAD = 2;", ""));
            again = new LINLdf(noInitialNad.ToString());
            // The expected pairs read "configured initial": Mirror, with its initial_NAD removed,
            // comes back as 2 and -1.
            Assert.Equal(new[] {"1 1", "2 -1"}, again.LINNodeAttributes.Select(a => a.ConfiguredNad + " " + a.InitialNad));
        }
    }
}
