using System.Drawing;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Saved settings of one logic block (XML-serialised in LogicDesignerConfig.LogicNodeConfigs).
    /// Each block type uses the fields it needs; Flash keeps its high and low times in
    /// InputHoldTime and OutputHoldTime.
    /// </summary>
    public class LogicNodeConfig
    {
        public LogicNodeType Type { get; set; }
        public string Text { get; set; }
        public string Comment { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public bool InvertOutput { get; set; }
        public bool InvertInput1 { get; set; }
        public bool InvertInput2 { get; set; }
        public bool InvertInput3 { get; set; }
        public bool InvertInput4 { get; set; }
        public ConnectorStatus InitStatus { get; set; }
        public int InputHoldTime { get; set; }
        public int OutputHoldTime { get; set; }
        public EdgeMode EdgeMode { get; set; }
        public bool DisableInputDuringOutput { get; set; }
        public FlipFlopType FlipFlopType { get; set; }
        public string Input { get; set; }
        public bool Optimize { get; set; }
        public ConnectorConfig[] InputConnectors { get; set; }
    }
}
