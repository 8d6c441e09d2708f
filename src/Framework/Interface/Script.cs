/*
 * Base class for user scripts, which derive from it and override its empty virtual hooks (message,
 * data, streaming, start-up, value and global-variable callbacks). The host calls these hooks
 * through the non-virtual Script* wrappers, which catch whatever the override throws, prefix the
 * hook name, and pass it to DebugException instead of letting it escape. Most remaining members
 * forward to the Interface property or to the main form reached through it, so Interface must be
 * assigned before they are used. A per-instance list of AsyncHelper objects tracks named
 * background runs from BeginAsync through WaitAsync, EndAsync or AbortAsync, and AbortScript
 * empties it. Static helpers convert between byte messages, hex text and little-endian integers,
 * and reflection helpers list the members declared on the type named LORREVEX.UserScript as
 * delimited strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Drawing;
using LORREVEX.Framework;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.UserSettings;
using System.Data;
using System.Collections;
using LORREVEX.Framework.ScriptReportData;
using TraceLevel = LORREVEX.Framework.Options.TraceLevel;

namespace LORREVEX.Framework.Interface
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface for these public
    /// members, while ComVisible still exposes the type itself to COM.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class Script
    {
        #region ols Funktionen

        /// <summary>
        /// Empty hook for incoming trace messages. A derived script overrides it, and the host
        /// reaches it through ScriptMessageReceived so that an exception thrown by the override is
        /// contained.
        /// </summary>
        public virtual void MessageReceived(String port, TraceLevel traceLevel, string message, string comment)
        {
        }

        /// <summary>
        /// The two try blocks do different jobs. The inner one rethrows with the hook name prefixed
        /// and keeps the original as InnerException. The outer one hands that wrapped exception to
        /// DebugException, so nothing propagates to the caller. If Interface, the main form or its
        /// ScriptEngine is null, DebugException does nothing and the error is silently lost.
        /// </summary>
        public void ScriptMessageReceived(String port, TraceLevel traceLevel, string message, string comment)
        {
            try
            {
                try
                {
                    MessageReceived(port, traceLevel, message, comment);
                }
                catch (Exception e)
                {
                    // Example: an override that throws "Index was outside the bounds of the
                    // array." surfaces as " MessageReceived() Index was outside the bounds of the
                    // array.", including the leading space.
                    throw new Exception(" MessageReceived() " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }
        }

        /// <summary>
        /// Empty hook that receives a block of sample data together with its channel list, counts
        /// and sample rate. ScriptGetData invokes it with the same exception containment as
        /// ScriptMessageReceived.
        /// </summary>
        public virtual void GetData(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate)
        {
        }

        /// <summary>
        /// Same inner-rethrow and outer-report pattern as ScriptMessageReceived, with " GetData() "
        /// as the message prefix.
        /// </summary>
        public void ScriptGetData(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate)
        {
            try
            {
                try
                {
                    GetData(data, activeChannels, channelCount, sampleCount, sampleRate);
                }
                catch (Exception e)
                {
                    throw new Exception(" GetData() " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }
        }

        /// <summary>
        /// Empty hook for filtered sample blocks. Its signature matches GetData, so one override
        /// body can serve both.
        /// </summary>
        public virtual void GetDataFiltered(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate)
        {
        }

        /// <summary>
        /// Contains exceptions from GetDataFiltered in the same way and prefixes them with "
        /// GetDataFiltered() ".
        /// </summary>
        public void ScriptGetDataFiltered(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate)
        {
            try
            {
                try
                {
                    GetDataFiltered(data, activeChannels, channelCount, sampleCount, sampleRate);
                }
                catch (Exception e)
                {
                    throw new Exception(" GetDataFiltered() " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }

        }

        /// <summary>
        /// Empty hook for imported sample blocks, with the same parameter layout as GetData.
        /// </summary>
        public virtual void ImportData(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate)
        {
        }

        /// <summary>
        /// Contains exceptions from ImportData and prefixes them with " ImportData() ".
        /// </summary>
        public void ScriptImportData(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate)
        {
            try
            {
                try
                {
                    ImportData(data, activeChannels, channelCount, sampleCount, sampleRate);
                }
                catch (Exception e)
                {
                    throw new Exception(" ImportData() " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }

        }

        /// <summary>
        /// The override may assign trigger. Because the parameter is ref, the caller sees that
        /// value immediately.
        /// </summary>
        public virtual void GetDataSegment(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate, ref bool trigger)
        {
        }

        /// <summary>
        /// trigger is passed through by ref. An assignment the override makes before it throws
        /// still reaches the caller, even though the exception itself only goes to DebugException.
        /// </summary>
        public void ScriptGetDataSegment(double[,] data, int[] activeChannels, int channelCount, int sampleCount, double sampleRate, ref bool trigger)
        {
            try
            {
                try
                {
                    GetDataSegment(data, activeChannels, channelCount, sampleCount, sampleRate, ref trigger);
                }
                catch (Exception e)
                {
                    throw new Exception(" GetDataSegment() " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }
        }

        /// <summary>
        /// Empty hook called when streaming starts. The override can set dataSegmentsRequired
        /// through the ref parameter to tell the caller its choice.
        /// </summary>
        public virtual void StreamingStart(int[] activeChannels, int channelCount, int sampleCount, double sampleRate, ref bool dataSegmentsRequired)
        {
        }

        /// <summary>
        /// Passes dataSegmentsRequired by ref, so the caller keeps the override's assignment even
        /// if the override later throws.
        /// </summary>
        public void ScriptStreamingStart(int[] activeChannels, int channelCount, int sampleCount, double sampleRate, ref bool dataSegmentsRequired)
        {
            try
            {
                try
                {
                    StreamingStart(activeChannels, channelCount, sampleCount, sampleRate, ref dataSegmentsRequired);
                }
                catch (Exception e)
                {
                    throw new Exception(" StreamingStart() " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }
        }

        /// <summary>
        /// Empty entry point. The parameterless BeginAsync runs it under the instance name "Main".
        /// </summary>
        public virtual void Main()
        {
        }
        #endregion

        // Neu LORREVEX

        public TestManagerCollection TestManagers
        {
            // Throws when there is no main form, either because Interface is unset or because
            // GetMainForm returned null. Otherwise it returns the main form's registered
            // collection directly.
            get
            {
                if (ToolMonitorMainForm == null)
                {
                    throw new Exception("TestManager info not initialized");
                }
                return ToolMonitorMainForm.RegisteredTestManagers;

            }
        }

        /// <summary>
        /// Empty hook for test manager events. The base class ignores every event.
        /// </summary>
        public virtual void OnTestManagerEvent(UInt16 processIdent, string remoteIdent, UInt16 eventNumber, string eventName, int intInfo, string stringInfo)
        {
        }

        public TestManagerInfo TestManager
        {
            // Only succeeds when exactly one test manager is registered. Zero or several cause an
            // exception, and in those cases callers must pick one from TestManagers instead.
            get
            {
                if (ToolMonitorMainForm == null)
                {
                    throw new Exception("TestManager info not initialized");
                }
                if (ToolMonitorMainForm.RegisteredTestManagers.Count == 0)
                {
                    throw new Exception("No test manager registered.");
                }
                if (ToolMonitorMainForm.RegisteredTestManagers.Count > 1)
                {
                    throw new Exception("There is more than one test manager registered. A unique name is required.");
                }
                return ToolMonitorMainForm.RegisteredTestManagers[0];
            }
        }

        protected ToolMonitorInfo ToolMonitor
        {
            get
            {
                // Both the main form and its Program must be available. Each call builds a new
                // ToolMonitorInfo from them, so repeated reads return different wrapper objects.
                if (ToolMonitorMainForm == null || ToolMonitorProgram == null)
                {
                    throw new Exception("Toolmonitor info not initialized");
                }
                return new ToolMonitorInfo(ToolMonitorProgram, ToolMonitorMainForm);
            }
        }

        // neu LORREVEX 
        public string ActualDevice
        {
            get
            {
                // No null guard is applied here, so reading this without an assigned Interface
                // fails with a NullReferenceException.
                return ToolMonitorMainForm.ScriptEngine.ActualDevice;
            }
        }

        #region Interface

        // Interface //

        public LORREVEX.Framework.Interface.Interface Interface { get; set; }

        // Debug //

        public void Debug(params object[] value)
        {
            // Defaults the text colour to black and passes the arguments to the two-argument
            // overload.
            Interface.Script.Debug(Color.Black, value);
        }

        public void Debug(Color textColor, params object[] value)
        {
            Interface.Script.Debug(textColor, value);
        }

        //Log
        public void Log(LogLevel logLevel, string message)
        {
            // Uses "Script" as the instance name. The three-argument overload lets the caller
            // choose its own.
            Interface.Log("Script", logLevel, message);
        }
        public void Log(string instance, LogLevel logLevel, string message)
        {
            Interface.Log(instance, logLevel, message);
        }

        // Trace //

        public void Trace(string data, bool send)
        {
            // send selects both the label and the colour: true gives "Write" in green, false gives
            // "Read" in blue.
            Trace((send) ? "Write" : "Read", data, (send) ? Color.Green : Color.Blue);
        }

        public void Trace(string direction, string data)
        {
            Trace(direction, data, Color.Black);
        }

        public void Trace(string direction, string data, Color color)
        {
            // Each trace row has three columns: local time in 24-hour format with tenths of a
            // second (for example "14:03:07.4"), the direction and the data.
            Interface.Script.Trace(new TraceViewMessage(new List<string>() { DateTime.Now.ToString("HH:mm:ss.f"), direction, data }, color));
        }

        // Variable

        public void SetValue(string name, bool value)
        {
            // Booleans are stored numerically as 1.0 for true and 0.0 for false, so GetValue
            // returns a double for them.
            Interface.SetValue(name, (value ? 1.0 : 0.0));
        }

        public void SetValue(string name, double value)
        {
            Interface.SetValue(name, value);
        }

        public void SetValue(string name, string value)
        {
            Interface.SetValue(name, value);
        }

        public void SetString(string name, string value)
        {
            Interface.SetString(name, value);
        }

        public void SetEvent(string name)
        {
            Interface.SetEvent(name);
        }

        public void SetStream(string name, string[] value)
        {
            Interface.SetStringStream(name, value);
        }

        public void SetStream(string name, double[] value)
        {
            Interface.SetStream(name, value);
        }

        public void SetStream(string name, byte[] value)
        {
            // Byte and int streams are converted to double arrays by NumTools, so every stream
            // reaches Interface.SetStream as double[].
            Interface.SetStream(name, NumTools.ByteArrayToDoubleArray(value));
        }

        public void SetStream(string name, int[] value)
        {
            Interface.SetStream(name, NumTools.IntArrayToDoubleArray(value));
        }

        public void SetStringStream(string name, string[] value)
        {
            Interface.SetStringStream(name, value);
        }

        public Double GetValue(string name)
        {
            return Interface.GetValue(name);
        }

        public string GetString(string name)
        {
            return Interface.GetString(name);
        }

        public Double[] GetStream(string name)
        {
            return Interface.GetStream(name);
        }

        public byte[] GetByteStream(string name)
        {
            // Reads the stream as doubles and converts it back with NumTools. It mirrors the byte
            // overload of SetStream.
            return NumTools.DoubleArrayToByteArray(Interface.GetStream(name));
        }

        public int[] GetIntStream(string name)
        {
            return NumTools.DoubleArrayToIntArray(Interface.GetStream(name));
        }

        public string[] GetStringStream(string name)
        {
            return Interface.GetStringStream(name);
        }

        // Methode //

        public string ExecuteUserScript(string name, string parameter)
        {
            return Interface.ExecuteUserScript(name, parameter);
        }

        public void ExecuteUserScriptAsync(string name, string parameter)
        {
            Interface.ExecuteUserScriptAsync(name, parameter);
        }

        public string RemoteMethode(string toolMonitorName, string methodeName, string parameter)
        {
            // Looks up the remote tool by name and calls the method on it. There is no null check
            // before the call.
            Tool tm = ToolMonitorMainForm.GetRemoteToolmonitor(toolMonitorName);
            return tm.RemoteMethode(methodeName, parameter);
        }

        #region Window

        public void Minimize()
        {
            Interface.Minimize();
        }

        public void Maximize()
        {
            Interface.Maximize();
        }

        public void Show()
        {
            Interface.Show();
        }

        public void Show(int x, int y)
        {
            // Position is set before the window is shown, so it appears at the requested place.
            SetPos(x, y);
            Interface.Show();
        }

        public void Show(int x, int y, int w, int h)
        {
            SetPos(x, y);
            SetSize(w, h);
            Interface.Show();
        }

        /// <summary>
        /// Activation happens only after the window is shown, and only if activate is true.
        /// </summary>
        public void Show(int x, int y, int w, int h, bool activate)
        {
            SetPos(x, y);
            SetSize(w, h);
            Interface.Show();
            if (activate)
                Activate();
        }

        public void Show(int x, int y, int w, int h, bool activate, bool topMost)
        {
            SetPos(x, y);
            SetSize(w, h);
            Interface.Show();

            if (activate)
                Activate();

            // The top-most state is applied last, and it is applied in both directions: passing
            // false actively clears it.
            SetTopMost(topMost);
        }

        public void SetTopMost(bool topMost)
        {
            Interface.SetTopMost(topMost);
        }

        public void ShowNormal()
        {
            Interface.ShowNormal();
        }

        public void Activate()
        {
            Interface.Activate();
        }

        public void Hide()
        {
            Interface.Hide();
        }

        public void Close()
        {
            Interface.Close();
        }

        public void ShowMainMenu()
        {
            Interface.ShowMainMenu();
        }

        public void HideMainMenu()
        {
            Interface.HideMainMenu();
        }

        public void SetPos(int x, int y)
        {
            Interface.SetPos(x, y);
        }

        public void SetSize(int w, int h)
        {
            Interface.SetSize(w, h);
        }

        public void ShowWindow(string title, int mode, bool activate, int x, int y, int w, int h)
        {
            // Unlike the position-only overload below, this one forwards w and h and sets the
            // second of the trailing boolean flags to true. The remaining fixed arguments are the
            // same in both.
            Interface.ShowWindowEx(title, mode, activate, x, y, w, h, true, true, false, 0);
        }

        public void ShowWindow(string title, int mode, bool activate, int x, int y)
        {
            // Passes 0 for width and height together with the flag pattern true, false.
            Interface.ShowWindowEx(title, mode, activate, x, y, 0, 0, true, false, false, 0);
        }

        public void ShowWindow(string title, int mode, bool activate)
        {
            Interface.ShowWindow(title, mode, activate);
        }

        public void ShowWindow(string title, int mode)
        {
            // The shorter overloads fill in mode 0 and activate false.
            Interface.ShowWindow(title, mode, false);
        }

        public void ShowWindow(string title)
        {
            Interface.ShowWindow(title, 0, false);
        }

        public void SetWindowTitle(string title, string value)
        {
            Interface.SetWindowTitle(title, value);
        }

        public void HideWindow(string title)
        {
            Interface.HideWindow(title);
        }

        public void SetUserLevel(UserLevel value)
        {
            Interface.SetUserLevel(value);
        }

        public void LoadPreset(string value, bool windowPositionsOnly)
        {
            Interface.LoadPreset(value, windowPositionsOnly);
        }

        public void SavePreset(string value)
        {
            Interface.SavePreset(value);
        }

        public string GetLastError()
        {
            return Interface.GetLastError();
        }

        public void ClearLastError()
        {
            Interface.ClearLastError();
        }

        public void SetPriority(ProcessPriorityClass processPriorityClass)
        {
            Interface.SetPriority(processPriorityClass);
        }

        public void SetInvokeMode(InvokeLevel invokeLevel)
        {
            Interface.SetInvokeMode(invokeLevel);
        }

        public void SetTitle(string value)
        {
            Interface.SetTitle(value);
        }

        public void SetTestMode(TestMode value)
        {
            Interface.SetTestMode(value);
        }

        public int GetVersion()
        {
            return Interface.GetVersion();
        }

        public string GetVersionString()
        {
            return Interface.GetVersionString();
        }

        protected void Sleep(int time)
        {
            // Blocks the calling thread for the given number of milliseconds.
            Thread.Sleep(time);
        }
        #endregion

        // Update //
        public void UpdateWindow(string title)
        {
            Interface.UpdateWindow(title);
        }

        // Datenlogging //
        protected void LogData(string fileName, params object[] para)
        {
            // Opens the file in append mode, creating it if it does not exist. Each call writes
            // one line in which every value is followed by "; ". For example, LogData("a.txt", 1,
            // "x") appends "1; x; ". A null value contributes an empty field, giving just "; ".
            StreamWriter stream = new StreamWriter(fileName, true);
            foreach (object v in para)
            {
                stream.Write(v + "; ");
            }
            stream.WriteLine();
            stream.Close();
        }
        #endregion

        #region Async

        /// <summary>
        /// Created in the constructor and never replaced. Entries are looked up by Name and,
        /// because of CheckBeginAsync, at most one entry per name is expected.
        /// </summary>
        private readonly List<AsyncHelper> asyncHelperList;

        public AsyncHelper BeginAsync()
        {
            // The name is checked before the helper is created, so a still-running "Main" stops
            // here with an exception.
            CheckBeginAsync("Main");
            return BeginAsync(new AsyncHelper(this, "Main", delegate() { Main(); }));
        }

        public AsyncHelper BeginAsync(string instanceName, VoidDelegate asyncDelegate)
        {
            CheckBeginAsync(instanceName);
            return BeginAsync(new AsyncHelper(this, instanceName, asyncDelegate));
        }

        public AsyncHelper BeginAsync(string instanceName, DoubleDelegate asyncDelegate)
        {
            CheckBeginAsync(instanceName);
            return BeginAsync(new AsyncHelper(this, instanceName, asyncDelegate));
        }

        public AsyncHelper BeginAsync(string instanceName, DoubleArrayDelegate asyncDelegate)
        {
            CheckBeginAsync(instanceName);
            return BeginAsync(new AsyncHelper(this, instanceName, asyncDelegate));
        }

        public AsyncHelper BeginAsync(string instanceName, StringDelegate asyncDelegate)
        {
            CheckBeginAsync(instanceName);
            return BeginAsync(new AsyncHelper(this, instanceName, asyncDelegate));
        }

        public AsyncHelper BeginAsync(string instanceName, StringArrayDelegate asyncDelegate)
        {
            CheckBeginAsync(instanceName);
            return BeginAsync(new AsyncHelper(this, instanceName, asyncDelegate));
        }

        /// <summary>
        /// Only records the helper and returns it. Every public overload calls CheckBeginAsync
        /// before reaching this method.
        /// </summary>
        private AsyncHelper BeginAsync(AsyncHelper helper)
        {
            AsyncHelper asyncHelper = helper;
            asyncHelperList.Add(asyncHelper);
            return asyncHelper;
        }

        /// <summary>
        /// Looks for the first helper with the same name and polls it with Wait(0), which does not
        /// block. A finished helper is removed so the name can be reused. A running one makes this
        /// throw. Returning right after the removal keeps the loop index valid, and the early
        /// return relies on there being at most one entry per name. If no match is found, the
        /// method returns and the new helper is added.
        /// </summary>
        private void CheckBeginAsync(string instanceName)
        {
            for (int i = 0; i < asyncHelperList.Count; i++)
            {
                AsyncHelper asyncHelper = asyncHelperList[i];
                if (asyncHelper.Name == instanceName)
                {
                    if (asyncHelper.Wait(0))
                    {
                        asyncHelperList.Remove(asyncHelper);
                        return;
                    }
                    else
                    {
                        throw new Exception("Method running: " + instanceName);
                    }
                }
            }
        }

        /// <summary>
        /// Waits on the first helper with this name and returns its result. The entry stays in the
        /// list either way, so EndAsync or a later BeginAsync with the same name must still deal
        /// with it.
        /// </summary>
        public bool WaitAsync(string instanceName, int millisecondsTimeout)
        {
            foreach (AsyncHelper helper in asyncHelperList)
                if (helper.Name == instanceName)
                    return helper.Wait(millisecondsTimeout);

            // An unknown name is an error here. AbortAsync, by contrast, ignores unknown names.
            throw new Exception("Method not found: " + instanceName);
        }

        public Object EndAsync(string name, int millisecondsTimeout)
        {
            for (int i = 0; i < asyncHelperList.Count; i++)
            {
                AsyncHelper helper = asyncHelperList[i];
                if (helper.Name == name)
                {
                    // The result comes from the helper before the entry is removed. If the
                    // helper's EndAsync throws, the removal is skipped and the entry stays in the
                    // list.
                    object result = helper.EndAsync(millisecondsTimeout);
                    asyncHelperList.Remove(helper);
                    return result;
                }
            }

            throw new Exception("Method not found: " + name);
        }

        /// <summary>
        /// Aborts and removes the first helper with this name. An unknown name is silently ignored.
        /// </summary>
        public void AbortAsync(string name)
        {
            for (int i = 0; i < asyncHelperList.Count; i++)
            {
                AsyncHelper helper = asyncHelperList[i];
                if (helper.Name == name)
                {
                    helper.Abort();
                    asyncHelperList.Remove(helper);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false for unknown names. A finished helper that is still listed reports its own
        /// IsAlive value.
        /// </summary>
        public bool IsAlive(string name)
        {
            for (int i = 0; i < asyncHelperList.Count; i++)
            {
                AsyncHelper helper = asyncHelperList[i];
                if (helper.Name == name)
                {
                    return helper.IsAlive;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any listed helper is alive. It is false for an empty list.
        /// </summary>
        public bool IsActive
        {
            get
            {
                foreach (AsyncHelper helper in asyncHelperList)
                {
                    if (helper.IsAlive)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Empty lifecycle hooks that a derived script may override.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual void InitializeUserScreenControls()
        {
        }

        protected void DebugHex(double value, int digits)
        {
            // The double is cast to UInt32 first, which drops the fraction. The "X" format with
            // digits pads to at least that many uppercase hex digits. Example: 255.7 with 4 digits
            // prints "00FF".
            Debug(((UInt32)value).ToString("X" + digits));
        }

        /// <summary>
        /// Liefert als String den Returntyp einer im Skript enthaltenen Methode.
        /// Existiert die übergebene Methode nicht wird String.Empty zurückgegeben.
        /// </summary>
        /// <param name="name">Name der Methode</param>
        /// <returns>Name des Returntyps</returns>
        public string GetMethodReturnType(string name)
        {
            // GetMethod(name) only finds public methods and throws an AmbiguousMatchException if
            // the name is overloaded. The result is the full type name, for example
            // "System.Double", or an empty string if nothing is found.
            MethodInfo mi = GetType().GetMethod(name);
            string returnType = String.Empty;
            if (mi != null)
            {
                returnType = mi.ReturnType.ToString();
            }
            return returnType;
        }

        public string GetPropertyType(string name)
        {
            // Public properties are checked first, and public fields are the fallback. If neither
            // matches, the result is an empty string. Like GetMethodReturnType, it returns full
            // type names.
            PropertyInfo pi = GetType().GetProperty(name);
            string propertyType = String.Empty;
            if (pi != null)
            {
                propertyType = pi.PropertyType.ToString();
            }
            else
            {
                FieldInfo fi = GetType().GetField(name);
                if (fi != null)
                {
                    propertyType = fi.FieldType.ToString();
                }
            }
            return propertyType;
        }

        /// <summary>
        /// Liefert eine Liste der im Skript enthaltenen Methoden.
        /// Der Rückgabewert ist eine Zeichenkette mit dem folgenden Aufbau.
        /// Methode:Returntyp|Parameter1:Parametertyp1|ParameterN:ParametertypN;Methode:Returntyp|Parameter1:Parametertyp1|ParameterN:ParametertypN;
        /// </summary>
        /// <returns>String</returns>
        public string GetMethods()
        {
            StringBuilder responseString = new StringBuilder();
            // GetMethods returns public methods, including inherited ones. The filter below keeps
            // only those whose DeclaringType is LORREVEX.UserScript, which includes any Script
            // hook that type overrides. IsSpecialName removes property accessors and operators.
            MethodInfo[] mis = GetType().GetMethods();
            foreach (MethodInfo mi in mis)
            {
                if (mi.IsPublic == true)
                {
                    if (mi.IsSpecialName == false) //don't get property accessors
                    {
                        if (mi.DeclaringType.FullName == "LORREVEX.UserScript") // User defined methods
                        {
                            // The separator is added before every entry except the first, so the
                            // string has no trailing ';'. Example:
                            // "Measure:Double|count:Int32;Reset:Void". These are short type names,
                            // not the full names that GetMethodReturnType returns.
                            if (responseString.Length > 0)
                            {
                                responseString.Append(";");
                            }
                            responseString.Append(mi.Name);
                            responseString.Append(":");
                            responseString.Append(mi.ReturnType.Name);
                            ParameterInfo[] pis = mi.GetParameters();
                            foreach (ParameterInfo pi in pis)
                            {
                                responseString.Append("|");
                                responseString.Append(pi.Name);
                                responseString.Append(":");
                                responseString.Append(pi.ParameterType.Name);
                            }
                        }
                    }
                }
            }
            return responseString.ToString();
        }

        /// <summary>
        /// Liefert eine Liste der im Skript enthaltenen Properties.
        /// Der Rückgabewert ist eine Zeichenkette mit dem folgenden Aufbau.
        /// Name:typ;Name:typ;
        /// </summary>
        /// <returns>String</returns>
        public string GetProperties()
        {
            StringBuilder responseString = new StringBuilder();
            // Properties are listed first, followed by public fields, all in one ';'-joined
            // string. Example: "Gain:Double;Label:String".
            PropertyInfo[] pis = GetType().GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                if (pi.DeclaringType.FullName == "LORREVEX.UserScript")
                {
                    if (responseString.Length > 0)
                    {
                        responseString.Append(";");
                    }
                    responseString.Append(pi.Name);
                    responseString.Append(":");
                    responseString.Append(pi.PropertyType.Name);
                }
            }
            // Fields use the same separator rule and continue the same string, so a field entry
            // follows a property entry without a gap.
            FieldInfo[] fis = GetType().GetFields();
            foreach (FieldInfo fi in fis)
            {
                if (fi.IsPublic == true)
                {
                    if (fi.DeclaringType.FullName == "LORREVEX.UserScript")
                    {
                        if (responseString.Length > 0)
                        {
                            responseString.Append(";");
                        }
                        responseString.Append(fi.Name);
                        responseString.Append(":");
                        responseString.Append(fi.FieldType.Name);
                    }
                }
            }
            return responseString.ToString();
        }

        public Control GetUserScreenControl(string userScreen, string controlName)
        {
            // Returns whatever control the interface finds for that user screen and control name.
            return Interface.GetUserScreenControl(userScreen, controlName);
        }

        public void Invoke(MethodInvoker scriptDelegate)
        {
            // When called from a thread other than the main form's UI thread, Control.Invoke
            // marshals the delegate there and blocks until it finishes. On the UI thread the
            // delegate runs directly, which avoids a self-invoke.
            LORREVEX.Framework.Forms.MainForm mainForm = Interface.GetMainForm();
            if (mainForm.InvokeRequired)
            {
                mainForm.Invoke(scriptDelegate);
            }
            else
            {
                scriptDelegate();
            }
        }

        // Neu LORREVEX
        #region LORREVEX
        public LORREVEX.Framework.Forms.MainForm ToolMonitorMainForm
        {
            // Returns null rather than throwing when Interface is not set. TestManagers and
            // ToolMonitor turn that null into their own exception.
            get
            {
                MainForm mf = null;
                if (Interface != null)
                {
                    mf = Interface.GetMainForm();
                }
                return mf;
            }
        }

        public Program ToolMonitorProgram
        {
            get
            {
                // Returns null when there is no main form, so callers can test availability
                // without catching exceptions.
                Program prg = null;
                MainForm mf = ToolMonitorMainForm;
                if (mf != null)
                {
                    prg = mf.Program;
                }
                return prg;
            }
        }

        public void SetPersistentValue(string name, object value)
        {
            // The persistent-value methods go straight to the ScriptEngine with no null checks, so
            // they need a live main form.
            ToolMonitorMainForm.ScriptEngine.SetPersistentValue(name, value);
        }

        public object GetPersistentValue(string name, Type type)
        {
            return ToolMonitorMainForm.ScriptEngine.GetPersistentValue(name, type);
        }

        public string[] GetPersistentValues()
        {
            return ToolMonitorMainForm.ScriptEngine.GetPersistentValues();
        }

        public void DeletePersistentValue(string name)
        {
            ToolMonitorMainForm.ScriptEngine.DeletePersistentValue(name);
        }

        public void DeletePersistentValue()
        {
            ToolMonitorMainForm.ScriptEngine.DeletePersistentValue();
        }

        public virtual void ScriptInitialized()
        {
        }

        public virtual void UserScreensInitialized()
        {
        }

        public virtual void Deinitialize()
        {
        }

        public void RegisterDesignerUserControl(Type type)
        {
            ToolMonitorMainForm.RegisterDesignerUserControl(type);
        }

        public bool ExistsUserSettingsValue(string settingsName, string valueName)
        {
            // Returns false when there is no main form or when the program does not support user
            // settings. Otherwise the main form answers.
            MainForm mainForm = Interface.GetMainForm();
            if (mainForm != null)
            {
                if (mainForm.Program.UserSettingsSupport)
                {
                    if (Interface != null)
                    {
                        return mainForm.ExistsUserSettingsValue(settingsName, valueName);
                    }
                }
            }
            return false;
        }

        public Object GetUserSettingsValue(string settingsName, string valueName)
        {
            MainForm mainForm = Interface.GetMainForm();
            if (mainForm != null)
            {
                if (mainForm.Program.UserSettingsSupport)
                {
                    if (Interface != null)
                    {
                        return mainForm.GetUserSettingsValue(settingsName, valueName);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// When settings are unavailable this returns null, not defaultValue. The default only
        /// applies within the main form's own lookup.
        /// </summary>
        public Object GetUserSettingsValue(string settingsName, string valueName, object defaultValue)
        {
            MainForm mainForm = Interface.GetMainForm();
            if (mainForm != null)
            {
                if (mainForm.Program.UserSettingsSupport)
                {
                    if (Interface != null)
                    {
                        return mainForm.GetUserSettingsValue(settingsName, valueName, defaultValue);
                    }
                }
            }
            return null;
        }

        public void SetUserSettingsValue(string settingsName, string valueName, Object value)
        {
            // Silently does nothing when there is no main form or user settings are not supported.
            MainForm mainForm = Interface.GetMainForm();
            if (mainForm != null)
            {
                if (mainForm.Program.UserSettingsSupport)
                {
                    if (Interface != null)
                    {
                        mainForm.SetUserSettingsValue(settingsName, valueName, value);
                    }
                }
            }
        }

        public SetupList GetUserSettings()
        {
            // Returns null in the same cases where the setter does nothing.
            MainForm mainForm = Interface.GetMainForm();
            if (mainForm != null)
            {
                if (mainForm.Program.UserSettingsSupport)
                {
                    if (Interface != null)
                    {
                        SetupList result = mainForm.GetUserSettings();
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Virtual-interface hooks. The base class returns false for every name and leaves the host
        /// to its own handling.
        /// </summary>
        public virtual bool OnSetValue(string name, string value)
        {
            return false;
        }

        public virtual bool OnGetValue(string name, out double value)
        {
            // out parameters must be assigned, so the unhandled case still sets value, here to
            // -999999999.0.
            value = -999999999.0;
            return false;
        }

        public virtual bool OnGetString(string name, out string value)
        {
            value = String.Empty;
            return false;
        }

        public virtual bool OnSetEvent(string name)
        {
            return false;
        }

        public virtual bool OnSetStream(string name, double[] value)
        {
            return false;
        }

        public virtual bool OnSetStringStream(string name, string[] value)
        {
            return false;
        }

        public virtual bool OnGetStream(string name, out double[] value)
        {
            // Returns an empty array rather than null when nothing is handled. The string-stream
            // hook does the same.
            value = new double[0];
            return false;
        }

        public virtual bool OnGetStringStream(string name, out string[] value)
        {
            value = new String[0];
            return false;
        }

        public virtual bool OnGetInterfaceType(string name, out VirtualInterfaceType virtualInterfaceType)
        {
            // Reports VirtualInterfaceType.None together with false for unknown names.
            virtualInterfaceType = VirtualInterfaceType.None;
            return false;
        }

        public virtual void RegisterVirtualInterface()
        {
        }

        public void RegisterVirtualInterfaceName(string name)
        {
            // Forwards the name to Interface.Script. The hook RegisterVirtualInterface, defined
            // just above, is empty in the base class.
            Interface.Script.RegisterVirtualInterfaceName(name);
        }

        #region GlobalVariables

        /// <summary>
        /// Global-variable accessors forward to Interface. The overloads differ only in value type:
        /// double, string, double[] or string[].
        /// </summary>
        protected void SetGlobalVariable(string name, double value)
        {
            Interface.SetGlobalVariable(name, value);
        }

        protected void SetGlobalVariable(string name, string value)
        {
            Interface.SetGlobalVariable(name, value);
        }

        protected void SetGlobalVariable(string name, double[] value)
        {
            Interface.SetGlobalVariable(name, value);
        }

        protected void SetGlobalVariable(string name, string[] value)
        {
            Interface.SetGlobalVariable(name, value);
        }

        /// <summary>
        /// The bool result reports whether the variable was found with the requested type. The out
        /// value comes straight from Interface.
        /// </summary>
        protected bool GetGlobalVariable(string name, out double value)
        {
            return Interface.GetGlobalVariable(name, out value);
        }

        protected bool GetGlobalVariable(string name, out string value)
        {
            return Interface.GetGlobalVariable(name, out value);
        }

        protected bool GetGlobalVariable(string name, out double[] value)
        {
            return Interface.GetGlobalVariable(name, out value);
        }

        protected bool GetGlobalVariable(string name, out string[] value)
        {
            return Interface.GetGlobalVariable(name, out value);
        }

        protected GlobalVariableType GetGlobalVariableType(string name)
        {
            return Interface.GetGlobalVariableType(name);
        }

        protected bool ExistsGlobalVariable(string name)
        {
            return Interface.ExistsGlobalVariable(name);
        }

        /// <summary>
        /// Falls back to defaultValue whenever the lookup reports false.
        /// </summary>
        protected double GetGlobalVariable(string name, double defaultValue)
        {
            double result;
            if (Interface.GetGlobalVariable(name, out result)) return result;
            else return defaultValue;
        }

        protected string GetGlobalVariable(string name, string defaultValue)
        {
            string result;
            if (Interface.GetGlobalVariable(name, out result)) return result;
            else return defaultValue;
        }

        protected double[] GetGlobalVariable(string name, double[] defaultValue)
        {
            double[] result;
            // The fallback returns a clone, so changing the result never alters the caller's
            // default array. This requires defaultValue to be non-null. A found value is returned
            // exactly as Interface supplied it.
            if (Interface.GetGlobalVariable(name, out result)) return result;
            else return (double[])defaultValue.Clone();
        }

        protected string[] GetGlobalVariable(string name, string[] defaultValue)
        {
            string[] result;
            if (Interface.GetGlobalVariable(name, out result)) return result;
            else return (string[])defaultValue.Clone();
        }

        protected bool GetGlobalVariable(string name, out object value)
        {
            return Interface.GetGlobalVariable(name, out value);
        }

        protected object GetGlobalVariable(string name)
        {
            object result;
            // Returns null when the variable does not exist.
            if (Interface.GetGlobalVariable(name, out result)) return result;
            else return null;
        }

        protected void DeleteGlobalVariable(string name)
        {
            Interface.DeleteGlobalVariable(name);
        }

        /// <summary>
        /// Empty hook for global-variable changes.
        /// </summary>
        public virtual void GlobalVariableChanged(GlobalVariableChangedEventArgs globalVariableChangedEventArgs)
        {
        }
        #endregion

        public string GetToolmonitorLockIdent()
        {
            return Interface.GetToolmonitorLockIdent();
        }

        public void Trace(object value)
        {
            Interface.Script.Trace(value);
        }

        /// <summary>
        /// Unlike the other Script* wrappers, this one does not rewrap the exception, so
        /// DebugException receives the original.
        /// </summary>
        public void ScriptActiveDebug()
        {
            try
            {
                ActiveDebug();
            }
            catch (Exception e)
            {
                DebugException(e);
            }

        }

        /// <summary>
        /// Each link in the chain Interface, main form and ScriptEngine is null-checked. If any of
        /// them is missing, the exception is dropped without a trace.
        /// </summary>
        public void DebugException(Exception e)
        {
            if (Interface != null)
            {
                MainForm mainForm = Interface.GetMainForm();
                if (mainForm != null)
                {
                    if (mainForm.ScriptEngine != null)
                    {
                        mainForm.ScriptEngine.DebugException(e);
                    }
                }
            }
        }

        /// <summary>
        /// The wrapper message is fixed at "Script: Error in StartUp()", and the original error is
        /// available only as InnerException, not in the text.
        /// </summary>
        public void ScriptStartUp()
        {
            try
            {
                try
                {
                    StartUp();
                }
                catch (Exception e)
                {
                    throw new Exception("Script: Error in StartUp()", e);
                }
            }
            catch (Exception e)
            {
                DebugException(e);
            }
        }

        public virtual void ActiveDebug() { }
        public virtual void StartUp() { }
        #endregion
        // Debug

        public void Debug()
        {
            // Breaks into an attached debugger and does nothing otherwise, so it can stay in
            // production scripts.
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        public void SetRemoteEvent(string value)
        {
            Interface.SetRemoteEvent(value);
        }

        public void RegisterUserData(string name, DataSet dataSet)
        {
            Interface.RegisterUserData(name, dataSet);
        }

        public void ClearUserData(string name)
        {
            Interface.ClearUserData(name);
        }

        public void RegisterUserData(string name, IEnumerable enumerable)
        {
            Interface.RegisterUserData(name, enumerable);
        }

        /// <summary>
        /// Returns null when there is no main form or no toolbar instead of throwing.
        /// </summary>
        public LORREVEXButton GetToolbarButton(string name)
        {
            if (ToolMonitorMainForm != null)
            {
                if (ToolMonitorMainForm.ToolbarBase != null)
                {
                    return ToolMonitorMainForm.ToolbarBase.GetToolbarButton(name);
                }
            }
            return null;
        }

        #region smaller prev. unknown features

        /// <summary>
        /// Protected so that derived scripts can read it. It is true only while AbortScript is
        /// running.
        /// </summary>
        protected bool Abort { get; set; }

        // Abort

        public void AbortScript()
        {
            // Abort stays set while the helpers are stopped and is reset at the end, so a script
            // that checks it during the wait can exit on its own.
            Abort = true;

            // The null check matters when the finalizer runs on an object whose constructor never
            // assigned the list.
            if (asyncHelperList != null)
            {
                foreach (AsyncHelper asyncHelper in asyncHelperList)
                {
                    if (asyncHelper != null)
                    {
                        // Each helper gets up to 100 ms to finish before Abort is called. With
                        // three running helpers, this can block for about 300 ms.
                        asyncHelper.Wait(100);
                        asyncHelper.Abort();
                    }
                }
                // The list is cleared only after the loop, because removing entries inside the
                // foreach would invalidate the enumerator.
                asyncHelperList.Clear();
            }

            Abort = false;
        }

        public virtual void Dispose()
        {
        }

        public Script()
        {
            asyncHelperList = new List<AsyncHelper>();
        }

        ~Script()
        {
            // Runs on the finalizer thread and stops any helpers still listed.
            AbortScript();
        }
        #endregion
        #region "Conversions"

        public object[] ExecuteUserScript(string tool, string methode, object[] parameter)
        {
            // Encodes the call as a value name and reads the reply through GetString. Example:
            // tool "Tool1" and methode "Calc" give
            // "Tool1.Script.ExecuteUserScriptByRef.Calc(...)", with the parameters formatted by
            // StringTools. The reply is split on ',' with '"' as the quote character.
            string returnParameterString = GetString(String.Format("{0}.Script.ExecuteUserScriptByRef.{1}({2})", tool, methode, StringTools.CreateParameterString(parameter)));
            return StringTools.ParseParamterString(returnParameterString, ',', '"');
        }

        public void ExecuteUserScriptAsyn(string tool, string methode, object[] parameter)
        {
            // Uses the ExecuteUserScriptAsync prefix and sends it as an event, so no result comes
            // back.
            SetEvent(String.Format("{0}.Script.ExecuteUserScriptAsync.{1}({2})", tool, methode, StringTools.CreateParameterString(parameter)));
        }

        public object[] ExecuteUserScript(string methode, object[] parameter)
        {
            // Same encoding without the tool prefix, so the target is
            // "Script.ExecuteUserScriptByRef.<methode>(...)".
            string returnParameterString = GetString(String.Format("Script.ExecuteUserScriptByRef.{0}({1})", methode, StringTools.CreateParameterString(parameter)));
            return StringTools.ParseParamterString(returnParameterString, ',', '"');
        }

        public void ExecuteUserScriptAsyn(string methode, object[] parameter)
        {
            SetEvent(String.Format("Script.ExecuteUserScriptAsync.{0}({1})", methode, StringTools.CreateParameterString(parameter)));
        }

        /// <summary>
        /// Text inside brackets is stripped first. Each pass removes the span from the first '[' to
        /// the first ']'. Passes stop when either bracket is missing, or when the first ']' comes
        /// before the first '['. Example: "01 [hdr] 0A ff" becomes "01  0A ff".
        /// </summary>
        public static byte[] HexStringToMessage(string message)
        {
            bool again;
            int pos1, pos2;
            do
            {
                again = false;
                pos1 = message.IndexOf("[");
                if (pos1 >= 0)
                {
                    pos2 = message.IndexOf("]");
                    if (pos2 >= 0)
                    {
                        if (pos2 > pos1)
                        {
                            message = message.Remove(pos1, pos2 - pos1 + 1);
                            again = true;
                        }
                    }
                }
            } while (again);

            // Only spaces separate tokens, and empty entries are dropped. Each token is parsed as
            // base-16. An invalid token causes a FormatException, and a token above FF, such as
            // "100", causes an OverflowException. Example result: {0x01, 0x0A, 0xFF}.
            string[] stringList = message.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            int messageLength = stringList.Length;
            byte[] userMessage = new byte[messageLength];
            for (int i = 0; i < messageLength; i++)
            {
                userMessage[i] = Convert.ToByte(stringList[i], 16);
            }
            return userMessage;
        }

        public static string MessageToHexString(IEnumerable<byte> userMessage)
        {
            // Each byte becomes two uppercase hex digits followed by a space, so {0x0A, 0xFF}
            // gives "0A FF ", with a trailing space. An empty input gives "[Empty message]", which
            // HexStringToMessage turns back into an empty array because the bracketed text is
            // stripped.
            string hexString = String.Empty;
            foreach (byte value in userMessage)
            {
                hexString += value.ToString("X2");
                hexString += " ";
            }
            if (hexString.Equals(String.Empty))
            {
                hexString = "[Empty message]";
            }
            return hexString;
        }

        public static string MessageToString(byte[] message, int start, int length)
        {
            // The length is clamped to what remains after start. Example: a 10-byte message with
            // start 8 and length 5 gives 2 characters. If start is at or past the end, or length
            // is not positive, the result is empty. Each byte maps to the char with the same
            // numeric value.
            int actualLength = Math.Min(message.Length - start, length);
            string result = string.Empty;
            if (actualLength > 0)
            {
                for (int i = 0; i < actualLength; i++)
                {
                    result += Convert.ToChar(message[start + i]).ToString();
                }
            }
            return result;
        }

        public static byte[] ExtractMessage(byte[] message, int start, int length)
        {
            // Uses the same clamping as MessageToString. An empty array, not null, is returned
            // when nothing is left to copy.
            int actualLength = Math.Min(message.Length - start, length);
            byte[] result = new byte[0];
            if (actualLength > 0)
            {
                result = new byte[actualLength];
                for (int i = 0; i < actualLength; i++)
                {
                    result[i] = message[start + i];
                }
            }
            return result;
        }

        public static byte[] ExtractMessage(byte[] message, int start)
        {
            // short.MaxValue caps the copy at 32767 bytes, so anything past that point after start
            // is not returned.
            return ExtractMessage(message, start, short.MaxValue);
        }

        public static byte[] ExtractMessage(byte[] message)
        {
            // Skips the first five bytes and returns the rest, up to the same 32767-byte cap.
            return ExtractMessage(message, 5, short.MaxValue);
        }

        public static short MessageToShort(byte[] message, int index)
        {
            // The local names do not match their roles. message[index] is the least significant
            // byte, so the layout is little-endian. Example: {0x34, 0x12} gives 0x1234, which is
            // 4660. Sums of 0x8000 or more wrap negative in the cast, so {0x00, 0x80} gives
            // -32768.
            byte lowByte = message[index + 1];
            byte highByte = message[index];
            return (short)((lowByte * 256) + highByte);
        }

        public static ushort MessageToUshort(byte[] message, int index)
        {
            // Same little-endian layout as MessageToShort, but without the sign wrap: {0x00, 0x80}
            // gives 32768.
            byte lowByte = message[index + 1];
            byte highByte = message[index];
            return (ushort)((lowByte * 256) + highByte);
        }

        public static int MessageToInt(byte[] message, int index)
        {
            // Four bytes in little-endian order, with message[index] least significant. When the
            // top byte is 0x80 or more, the int multiplication overflows. With overflow checking
            // off, which is the C# default, this yields the two's-complement value, so {0xFF,
            // 0xFF, 0xFF, 0xFF} gives -1.
            byte lowWordHighByte = message[index + 3];
            byte lowWordLowByte = message[index + 2];
            byte highWordHighByte = message[index + 1];
            byte highWordLowByte = message[index];
            return (lowWordHighByte * 256 * 256 * 256) + (lowWordLowByte * 256 * 256) + (highWordHighByte * 256) + highWordLowByte;
        }

        public static uint MessageToUint(byte[] message, int index)
        {
            byte lowWordHighByte = message[index + 3];
            byte lowWordLowByte = message[index + 2];
            byte highWordHighByte = message[index + 1];
            byte highWordLowByte = message[index];
            // Same byte order, computed in uint so nothing wraps. Example: {0x78, 0x56, 0x34,
            // 0x12} gives 0x12345678.
            return (uint)((lowWordHighByte * 256u * 256u * 256u) + (lowWordLowByte * 256u * 256u) + (highWordHighByte * 256u) + highWordLowByte);
        }

        public static void CheckMessageLength(ICollection<byte> message, int length)
        {
            // Requires an exact length. The exception text includes both lengths and a hex dump of
            // the message for diagnosis.
            if (message.Count != length)
            {
                string exceptionMessage = string.Format("Wrong message length expected: {0}, reseived: {1}, message: {2}", length, message.Count, MessageToHexString(message));
                throw new Exception(exceptionMessage);
            }
        }

        public static void CheckMessageLength(ICollection<byte> message, int minLength, int maxLength)
        {
            // A maxLength of 0 means the message must be exactly minLength long. Example: min 4
            // and max 0 accept only 4, while min 4 and max 8 accept 4 to 8 inclusive.
            if (maxLength == 0)
            {
                maxLength = minLength;
            }
            if (message.Count < minLength || message.Count > maxLength)
            {
                string exceptionMessage = string.Format("Wrong message length expected: {0}..{1}, reseived: {2}, message: {3}", minLength, maxLength, message.Count, MessageToHexString(message));
                throw new Exception(exceptionMessage);
            }
        }

        #endregion

        #region UpdateData
        public void SetTestManagerEvent(string value)
        {
            // Adds the value to the interface's test manager event queue.
            Interface.AddToTestManagerEventQueue(value);
        }

        #endregion

        #region Report

        public ScriptReportDataSet.ScriptReportDataTable GetScriptReport()
        {
            // Reaches the ScriptEngine with no null check, so it needs a live main form.
            return ToolMonitorMainForm.ScriptEngine.CreateScriptReport();
        }

        #endregion

        #region ScriptCurveDisplay
        public void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond)
        {
            // Overloads without allChannelsInOneGrahph pass nulls down the chain and end at
            // Interface.Script with false for both boolean flags and null limits.
            SetScriptCurveDisplay(cardName, data, samplesPerSecond, (string[])null);
        }

        public void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond, string[] dataNames)
        {
            SetScriptCurveDisplay(cardName, data, samplesPerSecond, dataNames, (bool[])null);
        }

        public void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight)
        {
            SetScriptCurveDisplay(cardName, data, samplesPerSecond, dataNames, scaleRight, (int[])null);
        }

        public void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight, int[] displayIndex)
        {
            Interface.Script.SetScriptCurveDisplay(cardName, data, samplesPerSecond, dataNames, false, false, scaleRight, displayIndex, null, null);
        }

        public void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight, int[] displayIndex, bool allChannelsInOneGrahph)
        {
            // Overloads with allChannelsInOneGrahph pass true as the first flag, along with the
            // caller's choice and limits. When called from here, the limits are null.
            SetScriptCurveDisplay(cardName, data, samplesPerSecond, dataNames, scaleRight, displayIndex, allChannelsInOneGrahph, null, null);
        }

        public void SetScriptCurveDisplay(string cardName, double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight, int[] displayIndex, bool allChannelsInOneGrahph, double[] minimum, double[] maximum)
        {
            Interface.Script.SetScriptCurveDisplay(cardName, data, samplesPerSecond, dataNames, true, allChannelsInOneGrahph, scaleRight, displayIndex, minimum, maximum);
        }


        public void SetScriptCurveDisplay(double[,] data, double samplesPerSecond)
        {
            // Variants without cardName pass null for it and otherwise follow the same chain as
            // the named ones.
            SetScriptCurveDisplay((string)null, data, samplesPerSecond, (string[])null);
        }

        public void SetScriptCurveDisplay(double[,] data, double samplesPerSecond, string[] dataNames)
        {
            SetScriptCurveDisplay((string)null, data, samplesPerSecond, dataNames, (bool[])null);
        }

        public void SetScriptCurveDisplay(double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight)
        {
            SetScriptCurveDisplay((string)null, data, samplesPerSecond, dataNames, scaleRight, (int[])null);
        }

        public void SetScriptCurveDisplay(double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight, int[] displayIndex)
        {
            // Calls Interface.Script directly with the same false, false flags as the named
            // four-array overload.
            Interface.Script.SetScriptCurveDisplay(null, data, samplesPerSecond, dataNames, false, false, scaleRight, displayIndex, null, null);
        }

        public void SetScriptCurveDisplay(double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight, int[] displayIndex, bool allChannelsInOneGrahph)
        {
            SetScriptCurveDisplay((string)null, data, samplesPerSecond, dataNames, scaleRight, displayIndex, allChannelsInOneGrahph, null, null);
        }

        public void SetScriptCurveDisplay(double[,] data, double samplesPerSecond, string[] dataNames, bool[] scaleRight, int[] displayIndex, bool allChannelsInOneGrahph, double[] minimum, double[] maximum)
        {
            // Passes true as the first flag together with allChannelsInOneGrahph and the caller's
            // minimum and maximum arrays.
            Interface.Script.SetScriptCurveDisplay(null, data, samplesPerSecond, dataNames, true, allChannelsInOneGrahph, scaleRight, displayIndex, minimum, maximum);
        }

        #endregion
    }
}
