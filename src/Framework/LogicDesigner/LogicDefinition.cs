/*
 * Enumerations for the logic designer: connector signal states, edge modes, flip-flop variants,
 * node kinds and ways a value can be set.
 */
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Tools;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Undefined is 0, so a default-initialized status is neither Low nor High.
    /// </summary>
    public enum ConnectorStatus: int
    {
      Undefined = 0, 
      Low = 1, 
      High = 2, 
    }
    public enum EdgeMode : int
    {
      Raising,
      Falling,
      Both,
    }
    public enum FlipFlopType: int
    {
      FF, 
      RSFF,
      SRFF, 
    }
    public enum LogicNodeType: int
    {
      /// <summary>
      /// These members have no explicit values, so inserting or reordering them shifts the number
      /// of every later member.
      /// </summary>
      AND, AND4, None, Input, Output, Low, High, OR, OR4, XOR, FlipFlop, EdgeAndPulse, Register, Comment, Delay, Flash, Script2, Script4, Script1, Debouncer, VirtualIO, SubLogicDesign, 
    }
    public enum SetValueType: int
    {
      SetValue, 
      SetString, 
      SetValueOnHigh, 
      SetValueOnLow, 
      SetStringOnHigh, 
      SetStringOnLow, 
      SetEventOnHigh, 
      SetEventOnLow, 
    }
}
