using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.ScriptReportData;

namespace LORREVEX.Framework.Forms
{

  /// <summary>
  /// The values are powers of two, so one name can report several kinds, for example SetValue |
  /// GetValue = 18. Invalid is -1, which has every bit set, so a flag test on it always succeeds;
  /// compare against Invalid before testing any flags.
  /// </summary>
  [Serializable]
  [Flags]
  public enum VirtualInterfaceType
  {
    Invalid = -1,
    None = 0,
    SetEvent = 1,
    SetValue = 2,
    SetStream = 4,
    SetStringStream = 8,
    GetValue = 16,
    GetString = 32,
    GetStream = 64,
    GetStringStream = 128,
  }

  /// <summary>
  /// Declared from High (0) down to None (3); any numeric comparison of levels depends on this
  /// order.
  /// </summary>
  public enum InvokeLevel
  {

    /// <summary>
    /// level where the control of the visualization is able and allowed to do anything 
    /// independent from any conditions. Only use in conjunction with .SetValue to the dut control and threads inside the control
    /// </summary>
    High,

    /// <summary>
    /// level where the visualization can do complex calculations. but is allowed to
    /// invoke the main thread to call for example .setValue... the controller must take 
    /// care that the main thread has enough time to handle all requested events
    /// </summary>
    Medium,

    /// <summary>
    /// level where the visualization can do anything except calling .SetValue... 
    /// </summary>
    Low,

    /// <summary>
    /// level where the visualization can don nothing with respect to the dut and 
    /// the main thread due to other weights for the controler
    /// </summary>
    None,

    /// <summary>
    /// level where a pending last error makes every interface call fail until it is cleared
    /// </summary>
    Normal
  }

  /// <summary>
  /// Overloads that take a toolMonitor take it as the first argument, ahead of the name. Overloads
  /// with disableTrace and traceInfo take those two last.
  /// </summary>
  public interface IVirtualInterfaceDataAccessProvider
  {
    void SetEvent(string name);
    void SetEvent(string name, bool disableTrace, string traceInfo);
    void SetEvent(string toolMonitor, string name);

    void SetStream(string name, double[] value, bool disableTrace, string traceInfo);
    void SetStream(string name, string[] value, bool disableTrace, string traceInfo);

    void SetValue(string name, string value);
    void SetValue(string name, double value);
    void SetValue(string name, double[] value);
    void SetValue(string name, string[] value);
    void SetValue(string name, string value, bool disableTrace, string traceInfo);
    void SetValue(string toolMonitor, string name, double value);
    void SetValue(string toolMonitor, string name, string value);

    double[] GetStream(string name, bool disableTrace, string traceInfo);
    string[] GetStringStream(string name, bool disableTrace, string traceInfo);

    double GetValue(string name);
    string GetString(string name);
    double GetValue(string name, bool disableTrace, string traceInfo);
    string GetString(string name, bool disableTrace, string traceInfo);
    string[] GetStringStream(string name);

    void SetRemoteEvent(string value);

    List<ValidVirtualInterfaceName> GetValidVirtualInterfaceNames();

    /// <summary>
    /// An optional parameter's default is compiled into each caller, so changing false here affects
    /// a caller only after that caller is rebuilt.
    /// </summary>
    List<ValidVirtualInterfaceName> GetAllValidVirtualInterfaceNames(bool stored = false);

    void SetStream(string toolMonitor, string name, double[] value);
    void SetStringStream(string toolMonitor, string name, string[] value);

    double[] GetStream(string toolMonitor, string name);
    string[] GetStringStream(string toolMonitor, string name);

    double GetValue(string toolMonitor, string name);
    string GetString(string toolMonitor, string name);

    /// <summary>
    /// The result can combine several flags, so test it bit by bit rather than for equality.
    /// </summary>
    VirtualInterfaceType GetInterfaceType(string name);
    VirtualInterfaceType GetInterfaceType(string toolMonitor, string name);
  }
}
