/*
 * Declares option records for the LIN views: each card option type only presets its default name
 * and card name, and LinOptionsData gathers arrays of them together with line, diagnostics line,
 * LDF editor and LDF selection settings. Its constructor fills every property it declares, so a
 * fresh instance has no null collections of its own.
 */
using LORREVEX.Framework.Options;
using System;

namespace LORREVEX.Options
{
    [Serializable]
    public class FramesOptions : CardParameter
    {
        public FramesOptions()
        {
            DefaultName = "Frames";
            // The card name here is the singular Frame, while the other card types repeat their
            // plural default name.
            CardName = "Frame";
        }
    }

    [Serializable]
    public class NodesOptions : CardParameter
    {
        public NodesOptions()
        {
            DefaultName = "Nodes";
            CardName = "Nodes";
        }
    }

    public class SignalsOptions : CardParameter
    {
        public SignalsOptions()
        {
            DefaultName = "Signals";
            CardName = "Signals";
        }
    }

    [Serializable]
    public class SchedulerOptions : CardParameter
    {
        public SchedulerOptions()
        {
            DefaultName = "Scheduler";
            CardName = "Scheduler";
        }
    }

    public class LinOptionsData : OptionsData
    {
        #region Properties

        public NodesOptions[] NodesOptions { get; set; }

        public FramesOptions[] FramesOptions { get; set; }

        public SignalsOptions[] SignalsOptions { get; set; }

        public LinesOptions LinesOptions { get; set; }
        public LinesOptions DiagnosticsLinesOptions { get; set; }

        public SchedulerOptions[] SchedulerOptions { get; set; }

        public LDFEditorOptions LDFEditorOptions { get; set; }

        public LDFSelectionOptions[] LDFSelectionOptions { get; set; }

        #endregion Properties

        #region constructor

        /// <summary>
        /// Arrays start empty rather than null so code can loop over them at once. Only the main
        /// LinesOptions gets a count of 1 and is enabled, while DiagnosticsLinesOptions keeps the
        /// values its own constructor gives.
        /// </summary>
        public LinOptionsData()
        {
            NodesOptions = new NodesOptions[0];
            FramesOptions = new FramesOptions[0];
            SignalsOptions = new SignalsOptions[0];
            LinesOptions = new LinesOptions();
            LinesOptions.LineOptions = new LineOptions[0];
            DiagnosticsLinesOptions = new LinesOptions();
            DiagnosticsLinesOptions.LineOptions = new LineOptions[0];
            SchedulerOptions = new SchedulerOptions[0];
            LDFSelectionOptions = new LDFSelectionOptions[0];
            LDFEditorOptions = new LDFEditorOptions();
            LinesOptions.Count = 1;
            LinesOptions.Enabled = true;
        }

        #endregion constructor
    }
}
