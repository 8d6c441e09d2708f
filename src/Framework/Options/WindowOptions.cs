using System;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Settings of the log monitor.
    /// </summary>
    [Serializable]
    public class LoggerOptions : CardParameter
    {
        public LoggerOptions() : base("Logger")
        {
            LogLevel = LogLevel.Info;
            TraceLevel = TraceLevel.Streaming;
        }

        /// <summary>
        /// Lowest level that is logged.
        /// </summary>
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Lowest level of device messages the trace window shows.
        /// </summary>
        public TraceLevel TraceLevel { get; set; }

        /// <summary>
        /// Also writes the log to a file.
        /// </summary>
        public bool LogToFile { get; set; }
    }

    /// <summary>
    /// Settings of the trace window.
    /// </summary>
    [Serializable]
    public class TraceOptions : CardParameter
    {
        public TraceOptions() : base("Trace")
        {
        }
    }

    /// <summary>
    /// Settings of the virtual interface window.
    /// </summary>
    [Serializable]
    public class VirtualInterfaceOptions : CardParameter
    {
        public VirtualInterfaceOptions() : base("VirtualInterface")
        {
        }
    }

    /// <summary>
    /// Settings of the global variables window.
    /// </summary>
    [Serializable]
    public class GlobalVariablesOptions : CardParameter
    {
        public GlobalVariablesOptions() : base("GlobalVariables")
        {
        }
    }

    /// <summary>
    /// Settings of the status light; it is created only while Active is set.
    /// </summary>
    [Serializable]
    public class StatusLightOptions : CardParameter
    {
        public StatusLightOptions() : base("StatusLight")
        {
        }

        public bool Active { get; set; }
    }

    /// <summary>
    /// Settings of one report view (OptionsData.ReportOptions).
    /// </summary>
    [Serializable]
    public class ReportViewOptions : CardParameter
    {
        public ReportViewOptions() : base("ReportView")
        {
        }
    }

    /// <summary>
    /// Settings of the toolbar; it is shown only while Active is set.
    /// </summary>
    [Serializable]
    public class ToolbarOptions
    {
        public bool Active { get; set; }
    }

    /// <summary>
    /// The embedded tool monitors of the Tools menu. ToolOptions is trimmed or padded to Count
    /// by the main form.
    /// </summary>
    [Serializable]
    public class ToolsOptions
    {
        public ToolsOptions()
        {
            Active = true;
            HardwareActive = true;
            Count = 0;
            ToolOptions = new ToolOptions[0];
        }

        public bool Active { get; set; }

        /// <summary>
        /// Passed to every tool: false runs the tools without their hardware.
        /// </summary>
        public bool HardwareActive { get; set; }
        public int Count { get; set; }
        public ToolOptions[] ToolOptions { get; set; }
    }

    /// <summary>
    /// One embedded tool monitor; an empty name becomes "Tool n".
    /// </summary>
    [Serializable]
    public class ToolOptions
    {
        public string ToolName { get; set; } = string.Empty;
        public bool Active { get; set; } = true;

        /// <summary>
        /// The tool program's file and its setup file (empty: none), absolute or relative to the
        /// host's setup folder.
        /// </summary>
        public string Path { get; set; } = string.Empty;
        public string Setup { get; set; } = string.Empty;
    }
}
