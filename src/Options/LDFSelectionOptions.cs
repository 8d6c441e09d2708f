using System;
using LORREVEX.Framework.Options;

namespace LORREVEX.Options
{
    /// <summary>
    /// LDF file of one LIN line, or, without an LDF, the tester-present frame sent instead.
    /// </summary>
    [Serializable]
    public class LDFSelectionOptions : CardParameter
    {
        public LDFSelectionOptions()
        {
            PathToLDF = string.Empty;
            UseLDF = true;
            TesterPresent = string.Empty;
            TesterPresentCycleTime = 0;
        }

        public string PathToLDF { get; set; }

        public bool UseLDF { get; set; }

        /// <summary>
        /// Hex bytes, the first is the frame ID, e.g. "3C 01 02".
        /// </summary>
        public string TesterPresent { get; set; }

        /// <summary>
        /// Cycle time of the tester-present frame in ms (0 to 10000).
        /// </summary>
        public int TesterPresentCycleTime { get; set; }
    }

    /// <summary>
    /// Settings of the LDF editor window.
    /// </summary>
    [Serializable]
    public class LDFEditorOptions
    {
    }
}
