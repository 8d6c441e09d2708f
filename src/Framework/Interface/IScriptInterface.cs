using System;
using System.Runtime.InteropServices;
using System.Data;

using LORREVEX.Framework.Forms;
using LORREVEX.Framework.ScriptReportData;

namespace LORREVEX.Framework.Interface
{
  /// <summary>
  /// Interface to the script interface.
  /// </summary>
  [ComVisible(true)]
  public interface IScriptInterface
  {
    /// <summary>
    /// Run the Main script.
    /// </summary>
    void RunUserScript();

    /// <summary>
    /// Run a script by name.
    /// </summary>
    /// <param name="name">The script name to run.</param>
    void RunUserScriptByName(string name);

    /// <summary>
    /// Run UserScript the speified name, with no parameters.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameNoParameter(string name, bool async);

    /// <summary>
    /// Run UserScript the speified name, with string defined Variable.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterValue">The parameter's value.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterString(string name, bool async, string parameterValue);

    /// <summary>
    /// Run UserScript the speified name, with string arraz definde Variable.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterValue">The parameter's values as a string array.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterStringArray(string name, bool async, string[] parameterValue);

    /// <summary>
    /// Run script with the value of the specified interfaceVar.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterValue">The value of the interfaceVar.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterValue(string name, bool async, double parameterValue);

    /// <summary>
    /// Run script with the values of the specified interfaceVar.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterValue">The values of the interfaceVar.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterValueArray(string name, bool async, double[] parameterValue);

    /// <summary>
    /// Run script using the speified name and a parameter with name.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterName">Name of parameter.</param>
    /// <param name="parameterValue">String value of parameter.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterNameParameterString(string name, bool async, string parameterName, string parameterValue);

    /// <summary>
    /// Run script using the speified name and a parameter with name.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterName">Name of parameter.</param>
    /// <param name="parameterValue">String array value of parameter.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterNameParameterStringArray(string name, bool async, string parameterName, string[] parameterValue);

    /// <summary>
    /// Run script with a named parameter value.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterName">Name of parameter.</param>
    /// <param name="parameterValue">Value of parameter.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterNameParameterValue(string name, bool async, string parameterName, double parameterValue);

    /// <summary>
    /// Run script with a named parameter value.
    /// </summary>
    /// <param name="name">Script name without .stp extension to run.</param>
    /// <param name="async">Run asynchronous.</param>
    /// <param name="parameterName">Name of parameter.</param>
    /// <param name="parameterValue">Array of values of parameter.</param>
    /// <returns>a task-Id for the async call</returns>
    string RunUserScriptByNameParameterNameParameterValueArray(string name, bool async, string parameterName, double[] parameterValue);

    /// <summary>
    /// Waits for execition of a asynchronous started script by name.
    /// </summary>
    /// <param name="name">The name of the script to wait for.</param>
    /// <param name="millisecondsTimeout">Timeout for wait in milliseconds.</param>
    /// <returns>true in case of script was found and wait completed.</returns>
    bool WaitForUserScript(string name, int millisecondsTimeout);

    /// <summary>
    /// Interrupts the current UserSCript.
    /// </summary>
    void Stop();

    /// <summary>
    /// Gets the active Script created by CreateScript() or main.
    /// </summary>
    Script UserScript();

    /// <summary>
    /// With params, callers may pass the values as separate arguments. Passing none gives an empty
    /// array, not null.
    /// </summary>
    void Debug(System.Drawing.Color color, params Object[] value);

    void CreateScript();

    /// <summary>
    /// Registers the virtual interface script variablename. Is used by the predef $*_Scrip_VirtualInterface scriptmethod. 
    /// </summary>
    /// <param name="name">The name of the variable in the script.</param>
    void RegisterVirtualInterfaceName(string name);

    /// <summary>
    /// The interface does not tie the lengths of dataNames, scaleRight, displayIndex, minimum and
    /// maximum to the channel count of data; each implementation has to decide how mismatches are
    /// handled.
    /// </summary>
    void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond, string[] dataNames, bool setAllChannelsInOneGrahph,
      bool allChannelsInOneGrahph, bool[] scaleRight, int[] displayIndex, double[] minimum, double[] maximum);
  }

  /// <summary>
  /// Named parameterless delegates, one per return type. Delegate types with equal signatures stay
  /// distinct, so a Func of the same type does not convert to them implicitly.
  /// </summary>
  public delegate string[] StringArrayDelegate();
  public delegate int[] IntArrayDelegate();
  public delegate double[] DoubleArrayDelegate();
  /// <summary>
  /// Returns a jagged array, whose rows may differ in length and may be null. DoubleArray2Delegate
  /// below returns a rectangular array instead.
  /// </summary>
  public delegate double[][] DoubleArrayOfArraysDelegate();
  public delegate double[,] DoubleArray2Delegate();
  public delegate byte[] ByteArrayDelegate();

  public delegate System.Data.DataTable DataTableDelegate();
  public delegate ScriptReportDataSet.ScriptReportDataTable ScriptReportDataTableDeleagte();

  public delegate bool BoolDelegate();

  public delegate int IntDelegate();

  public delegate double DoubleDelegate();

  public delegate byte ByteDelegate();

  /// <summary>
  /// Value types returned through this delegate come back boxed.
  /// </summary>
  public delegate object ObjectDelegate();

  /// <summary>
  /// Types of paths which should be usable as paths in the MacroStrings of the TestManager2012 TreeView-Context Menu using $Tooling strings. The paths can be used as serial paths values where all values are combined within the TestManager2012 TreeView-Context Menu.
  /// </summary>
  [Flags]
  public enum AllowedTestManagerPaths
  {
    /// <summary>
    /// Each path kind is one bit. All is 0x7F, the OR of all seven (1+2+4+8+16+32+64 = 127). A new
    /// kind takes 0x0080, and All must be raised or it will not include the new kind.
    /// </summary>
    None = 0x0000,
    LNG = 0x0001,
    LOG = 0x0002,
    SYS = 0x0004,
    TYP = 0x0008,
    TDR = 0x0010,
    IPS = 0x0020,
    PRG = 0x0040,
    All = 0x007F
  }

  /// <summary>
  /// Types of paths which should be usable as paths in the MacroStrings of the ToolMonitor2012 using $* strings. The paths are combined within the ToolMonitor2012 by assigning paths from the XML-Files of the ToolMonitor2012 to the $* strings of the ToolMonitor2012.
  /// </summary>
  [Flags]
  public enum AllowedToolMonitorPaths
  {
    /// <summary>
    /// All is 0x7, which is TMS | TMD | TME. A new kind takes 0x0008, and All must then become
    /// 0x000F.
    /// </summary>
    None = 0x0000,
    TMS = 0x0001,
    TMD = 0x0002,
 TME = 0x0004,
    All = 0x0007
  }
}
