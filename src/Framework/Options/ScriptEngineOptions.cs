using System;
using System.Collections.Generic;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Settings of the script engine: script texts, compile settings, editor layout and the user
    /// screens.
    /// </summary>
    [Serializable]
    public class ScriptEngineOptions : CardParameter
    {
        public ScriptEngineOptions()
        {
            // Scripts reach the engine's names as "Script.<name>" (Script.ExecuteUserScript).
            DefaultName = "Script";
            CardName = "Script";
            Usings = string.Join(Environment.NewLine, new[] { "System", "System.Collections.Generic", "System.Drawing", "System.IO", "System.Text", "System.Threading", "System.Windows.Forms", "LORREVEX.Framework.Interface" });
            References = string.Empty;
            Text = string.Empty;
            ProjectOutlines = new int[0];
            AddTabs = new List<string>();
            AddText = new List<string>();
            AddProjectOutlines = new List<int[]>();
            Layout = string.Empty;
            TraceBoxHeight = 150;
            NumberUserScreens = 0;
            UserScreenOptions = new List<UserScreenOptions>();
            ShowDesignerMenus = true;
        }

        #region Properties
        /// <summary>
        /// Namespaces put as using lines in front of every script, one per line.
        /// </summary>
        public string Usings { get; set; }

        /// <summary>
        /// Additional assemblies for the script compiler, one path per line.
        /// </summary>
        public string References { get; set; }

        /// <summary>
        /// Single project script of older setups; the engine moves it into AddText.
        /// </summary>
        public string Text { get; set; }
        public int[] ProjectOutlines { get; set; }

        /// <summary>
        /// Project tabs: name, text and collapsed outlines at the same index.
        /// </summary>
        public List<string> AddTabs { get; set; }
        public List<string> AddText { get; set; }
        public List<int[]> AddProjectOutlines { get; set; }

        /// <summary>
        /// Docking layout XML of the script editor windows; empty means the default layout.
        /// </summary>
        public string Layout { get; set; }
        public int TraceBoxHeight { get; set; }

        public int NumberUserScreens { get; set; }
        public List<UserScreenOptions> UserScreenOptions { get; set; }
        public bool ShowDesignerMenus { get; set; }

        /// <summary>
        /// Number of report forms of older setups; moved to OptionsData.NumberReportForms on load.
        /// </summary>
        public int NumberReportForms_ { get; set; }

        /// <summary>
        /// Null until the script curve display is first used.
        /// </summary>
        public ScriptCurveDisplay.ScriptCurveDisplayOptions ScriptCurveDisplayOptions { get; set; }
        #endregion
    }

    /// <summary>
    /// Root used to read a lone ScriptEngineOptions element cut out of a setup file.
    /// </summary>
    public class ScriptEngineOptionsHelper
    {
        public ScriptEngineOptions ScriptEngineOptions { get; set; }
    }

    /// <summary>
    /// Settings of one user screen.
    /// </summary>
    [Serializable]
    public class UserScreenOptions : CardParameter
    {
        /// <summary>
        /// The screen's controls and their layout as XML.
        /// </summary>
        public string Content { get; set; } = string.Empty;

        public bool ShowInToolsMenu { get; set; } = true;

        /// <summary>
        /// Menu path of the screen's menu item, parts separated by '/'; empty: Visualization.
        /// </summary>
        public string MenuTree { get; set; } = string.Empty;
    }
}
