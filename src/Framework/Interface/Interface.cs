/*
 * Exposes a COM-visible facade through which outside callers read and write named values, streams
 * and global variables, run user scripts, exchange events and drive the main window. Nearly every
 * method puts its work in a lambda, wraps it in the delegate type that matches its result, and
 * passes it to the MainForm Safe*Invoke helper for that type, so MainForm does the real work. A
 * few methods use Control.Invoke directly or call MainForm with no wrapper at all. All methods
 * share the MainForm reference set by the constructor or SetMainForm, and none of them can work
 * until it is set. Window and display calls pass an extra true to the wrapper, and the data calls
 * mostly do not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Forms;
using System.Runtime.InteropServices;

namespace LORREVEX.Framework.Interface
{
    /// <summary>
    /// Visible to COM, but with ClassInterfaceType.None no class interface is generated
    /// automatically for this type.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Interface
    {
        /// <summary>
        /// Leaves MainForm and Script null, so SetMainForm must be called before any other member,
        /// or the first MainForm dereference throws NullReferenceException.
        /// </summary>
        public Interface()
        {
        }

        public Interface(MainForm mainForm)
        {
            Initialize(mainForm);
        }

        /// <summary>
        /// The one shared reference every member forwards to, assigned only through Initialize.
        /// </summary>
        protected MainForm MainForm { get; private set; }

        /// <summary>
        /// Created by Initialize from the same MainForm, so it is replaced whenever SetMainForm is
        /// called again.
        /// </summary>
        public ScriptInterface Script { get; private set; }

        /// <summary>
        /// Sets MainForm and creates Script from it, as the MainForm constructor does.
        /// </summary>
        public void SetMainForm(MainForm mainForm)
        {
            Initialize(mainForm);
        }

        public double GetValue(string name)
        {
            // The trailing string literal is handed through unchanged; GetString and the
            // out-string overload below pass the same "GetValue" literal.
            return MainForm.SafeDoubleInvoke(new DoubleDelegate(() => MainForm.GetValue(name, false, "GetValue")));
        }

        public int GetInterfaceType(string name)
        {
            // The enum returned by MainForm is cast to int so it fits the int-returning wrapper
            // and the int result of this method.
            return MainForm.SafeIntInvoke(new IntDelegate(() => (int)MainForm.GetInterfaceType(name)));
        }

        public void GetValue(string name, out string value)
        {
            value = MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.GetString(name, false, "GetValue")));
        }

        public void GetValue(string name, out double value)
        {
            value = MainForm.SafeDoubleInvoke(new DoubleDelegate(() => MainForm.GetValue(name, false, "GetValue")));
        }

        public string GetString(string name)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.GetString(name, false, "GetValue")));
        }

        public void SetValue(string name, string value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetValue(name, value, false, "SetValue")));
        }

        public void SetString(string name, string value)
        {
            // Identical to SetValue(string, string); both forward the "SetValue" literal.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetValue(name, value, false, "SetValue")));
        }

        public void SetValue(string name, double value)
        {
            // double.ToString() formats with the current culture, so 1.5 may arrive as "1,5" when
            // the process runs under a culture whose decimal separator is a comma.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetValue(name, value.ToString(), false, "SetValue")));
        }

        public void RegisterUserData(string name, DataSet dataSet)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.RegisterUserData(name, dataSet)));
        }

        public void ClearUserData(string name)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ClearUserData(name)));
        }

        public void RegisterUserData(string name, IEnumerable enumerable)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.RegisterUserData(name, enumerable)));
        }

        public void SetEvent(string name)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetEvent(name, false, "SetEvent")));
        }

        public void SetStream(string name, double[] value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetStream(name, value, false, "SetStream")));
        }

        public void SetStringStream(string name, string[] value)
        {
            // Shares the "SetStream" literal with SetStream and relies on a string[] overload of
            // MainForm.SetStream.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetStream(name, value, false, "SetStream")));
        }

        public double[] GetStream(string name)
        {
            return MainForm.SafeDoubleArrayInvoke(new DoubleArrayDelegate(() => MainForm.GetStream(name, false, "GetStream")));
        }

        public string[] GetStringStream(string name)
        {
            return MainForm.SafeStringArrayInvoke(new StringArrayDelegate(() => MainForm.GetStringStream(name, false, "GetStringStream")));
        }

        public string ExecuteUserScript(string name, string parameter)
        {
            // Passes a caller label but, unlike the value calls, no false flag.
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ExecuteUserScript(name, parameter, "ExecuteUserScript")));
        }

        public string RemoteMethode(string name, string parameter)
        {
            // Calls MainForm directly with no Safe* wrapper, so it runs on whichever thread the
            // caller is on.
            return MainForm.RemoteMethode(name, parameter);
        }

        public void ExecuteUserScriptAsync(string name, string parameter)
        {
            // Also unwrapped; the call runs on the caller's thread, whatever MainForm then does
            // with it.
            MainForm.ExecuteUserScriptAsync(name, parameter);
        }

        public void Close()
        {
            // IsClosed is checked first so that no invoke is attempted on a form that is already
            // closed, and the wrapper gets InvokeLevel.None instead of true.
            if(!MainForm.IsClosed)
                MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ForceClose()), InvokeLevel.None);
        }

        public void Minimize()
        {
            // Unlike Maximize, ShowNormal and Show, this does not leave embedded mode first.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.WindowState = FormWindowState.Minimized; } ), true);
        }

        public void Maximize()
        {
            // The ShowToolmonitorEmbedded call with a zero parent and zero bounds is the same call
            // ShowToolmonitorNonEmbedded makes, and it runs before the window state changes inside
            // the same delegate.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false); MainForm.WindowState = FormWindowState.Maximized; } ), true);
        }

        public void ShowNormal()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false); MainForm.WindowState = FormWindowState.Normal; } ), true);
        }

        public void Show()
        {
            // Leaves embedded mode exactly as Maximize does, then shows the form.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false); MainForm.Show(); } ), true);
        }

        public void SetPos(int x, int y)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetPos(x, y)), true);
        }

        public void SetSize(int w, int h)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetSize(w, h)), true);
        }

        public void SetTopMost(bool value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetTopMost(value)), true);
        }

        public void ShowMainMenu()
        {
            // Leaves embedded mode before showing the menu; HideMainMenu below does not.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false); MainForm.ShowMainMenu(true); } ), true);
        }

        public void HideMainMenu()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.HideMainMenu(true)), true);
        }

        public void ShowWindowEx(string title, int mode, bool activate, int x, int y, int w, int h, bool setPos, bool setSize, bool dockFull, int parent)
        {
            // The int parent is widened to an IntPtr window handle; 0 becomes IntPtr.Zero.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ShowWindow(title, mode, activate, x, y, w, h, setPos, setSize, dockFull, (IntPtr) parent)), true);
        }

        public void ChangeParent(int parent)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ChangeParent((IntPtr)parent)), true);
        }

        public void ShowWindow(string title, int mode, bool activate)
        {
            // Short form of ShowWindowEx: zero position and size, setPos, setSize and dockFull
            // false, and no parent.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ShowWindow(title, mode, activate, 0, 0, 0, 0, false, false, false, IntPtr.Zero)), true);
        }

        public void UpdateWindow(string title)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.UpdateWindow(title)), true);
        }

        public void SetWindowTitle(string title, string value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetWindowTitle(title, value)), true);
        }

        public void HideWindow(string title)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.HideWindow(title)), true);
        }

        public void Hide()
        {
            // The form and all its floating windows are hidden in one invocation.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.Hide(); MainForm.HideAllFlotingWindows(); } ), true);
        }

        public uint GetWindowHandle()
        {
            // Reads Handle directly without an invoke. The explicit IntPtr-to-int conversion
            // throws OverflowException on a 64-bit process if the handle does not fit, and the
            // unchecked cast to uint reinterprets the sign bit, so -1 becomes 4294967295.
            return (uint)(int)MainForm.Handle;
        }

        public void Activate()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.Activate()), true);
        }

        public void SetUserLevel(UserLevel value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetUserLevel(value)), true);
        }

        public void SetTestMode(TestMode value)
        {
            // The request is dropped silently unless test-mode switching is enabled and the setup
            // is not encrypted; the caller gets no error either way.
            if (MainForm.SetTestModeEnabled && !MainForm.Options.GeneralOptions.EncryptSetup)
                MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetTestMode(value)), true);
        }

        public void SavePreset(string value)
        {
            // Saving and the options adjustment run in one delegate so that both happen within a
            // single invocation, in this order.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => { MainForm.SavePreset(value, true); MainForm.AdjustLastLoadedOptions(); }));
        }

        public void LoadPreset(string value, bool windowPositionsOnly)
        {
            // windowPositionsOnly picks between reloading only the dock layout and loading the
            // whole preset.
            if (windowPositionsOnly)
                MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.LoadDockContentFromFile(value)));
            else
                MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.LoadPresetFromFile(value, true)));
        }

        public string GetLastError()
        {
            // Uses Control.Invoke, which runs the delegate synchronously on the form's UI thread
            // and returns object, hence the cast; the Safe* wrappers are bypassed here and in the
            // next three methods.
            return (string)MainForm.Invoke(new StringDelegate(() => MainForm.GetLastError()));
        }

        public string GetVersionString()
        {
            return (string)MainForm.Invoke(new StringDelegate(() => MainForm.GetVersionString()));
        }

        public int GetVersion()
        {
            return (int)MainForm.Invoke(new IntDelegate(() => MainForm.GetVersion()));
        }

        public void SetInvokeMode(InvokeLevel mode)
        {
            // Changes the mode through plain Invoke rather than a Safe* wrapper, so the switch
            // itself does not depend on the current mode.
            MainForm.Invoke(new VoidDelegate(() => MainForm.SetSafeInvoke(mode)));
        }

        public void SetEventQueue(uint pid, string remoteIdent, object eventQueue)
        {
            // pid is accepted but not used; the queue is keyed by remoteIdent alone.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetTestManagerEventQueue(remoteIdent, eventQueue)));
        }

        public void ReleaseEventQueue(uint pid, string remoteIdent)
        {
            // As in SetEventQueue, pid is ignored.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ReleaseEventQueue(remoteIdent)));
        }

        public void AddToTestManagerEventQueue(string value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetTestManagerEvent(value)));
        }

        public void ShowToolmonitorEmbedded(int parent, int left, int top, int width, int height, bool show)
        {
            // Always passes setSize false; ShowToolmonitorEmbeddedEx lets the caller choose.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ShowToolmonitorEmbedded((IntPtr)parent, left, top, width, height, false, show)), true);
        }

        public void ShowToolmonitorEmbeddedEx(int parent, int left, int top, int width, int height, bool setSize, bool show)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ShowToolmonitorEmbedded((IntPtr)parent, left, top, width, height, setSize, show)), true);
        }

        public void ShowToolmonitorNonEmbedded()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false)), true);
        }

        public void ResizeEmbeddedForms(int width, int height)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ResizeEmbeddedForms(width, height)), true);
        }

        public void ResizeEmbeddedFormsEx(int width, int height)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ResizeEmbeddedFormsEx(width, height)), true);
        }

        public void HideEmbeddedForms()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.HideEmbeddedForms()), true);
        }

        public void Log(string instance, LogLevel logLevel, string message)
        {
            // Passes true to the wrapper like the window calls do.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.Logger.Log(instance, logLevel, message)), true);
        }

        public void SetTitle(string value)
        {
            // Writes the form's Text property directly inside the delegate.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.Text = value), true);
        }

        /// <summary>
        /// MainForm is assigned before Script is built because the ScriptInterface constructor
        /// receives the property value; swapped, it would get the previous or null form.
        /// </summary>
        protected void Initialize(MainForm mainForm)
        {
            MainForm = mainForm;
            Script = new ScriptInterface(MainForm);
        }

        public void ClearLastError()
        {
            // Like GetLastError, goes through plain Invoke.
            MainForm.Invoke(new VoidDelegate(() => MainForm.ClearLastError()));
        }

        public void SetPriority(System.Diagnostics.ProcessPriorityClass value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetPriorityViaInterface(value)), true);
        }

        public string GetNextEvent()
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.GetNextEvent()));
        }

        public bool HasEvents()
        {
            return MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.HasEvents()));
        }

        public void ClearEvents()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.ClearEvents()));
        }

        public void SetRemoteEvent(string value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetRemoteEvent(value)));
        }

        public bool VisualizationActive()
        {
            return MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.VisualizationActive()));
        }

        /// <summary>
        /// Internal and unwrapped: returns the control from the caller's thread without any invoke.
        /// </summary>
        internal Control GetUserScreenControl(string userScreen, string controlName)
        {
            return MainForm.GetUserScreenControl(userScreen, controlName);
        }

        internal MainForm GetMainForm()
        {
            // Internal access to the shared form for code in the same assembly.
            return MainForm;
        }

        public void SetGlobalVariable(string name, double value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetGlobalVariable(name, value)));
        }

        public void SetGlobalVariable(string name, string value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetGlobalVariable(name, value)));
        }

        public void SetGlobalVariable(string name, double[] value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetGlobalVariable(name, value)));
        }

        public void SetGlobalVariable(string name, string[] value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetGlobalVariable(name, value)));
        }

        public bool GetGlobalVariable(string name, out double value)
        {
            // C# lambdas cannot capture out parameters, so a captured local receives the result.
            // For example, if MainForm sets it to 3.5, value becomes 3.5; the -999999999 start
            // value survives only if the delegate never runs.
            double retval = -999999999;
            // The bool from MainForm is returned as is; value is copied out whatever that bool is.
            bool tmp = MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.GetGlobalVariable(name, out retval)));
            value = retval;
            return tmp;
        }

        public bool GetGlobalVariable(string name, out string value)
        {
            // Same local-capture pattern as the double overload, starting from an empty string.
            string retval = string.Empty;
            bool tmp = MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.GetGlobalVariable(name, out retval)));
            value = retval;
            return tmp;
        }

        public bool GetGlobalVariable(string name, out double[] value)
        {
            // Starts as an empty array, not null, so a caller never receives null unless MainForm
            // assigns it.
            double[] retval = new double[0]{};
            bool tmp = MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.GetGlobalVariable(name, out retval)));
            value = retval;
            return tmp;
        }

        public bool GetGlobalVariable(string name, out string[] value)
        {
            string[] retval = new string[0]{};
            bool tmp = MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.GetGlobalVariable(name, out retval)));
            value = retval;
            return tmp;
        }

        public bool GetGlobalVariable(string name, out object value)
        {
            // Unlike the other overloads, starts as null.
            object retval = null;
            bool tmp = MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.GetGlobalVariable(name, out retval)));
            value = retval;
            return tmp;
        }

        public GlobalVariableType GetGlobalVariableType(string name)
        {
            // The type travels through the int wrapper and is cast back to GlobalVariableType.
            return (GlobalVariableType)MainForm.SafeIntInvoke(new IntDelegate(() => (int)MainForm.GetGlobalVariableType(name)));
        }

        public bool ExistsGlobalVariable(string name)
        {
            return MainForm.SafeBoolInvoke(new BoolDelegate(() => MainForm.ExistsGlobalVariable(name)));
        }

        public void DeleteGlobalVariable(string name)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.DeleteGlobalVariable(name)));
        }

        public string GetToolmonitorLockIdent()
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.GetToolmonitorLockIdent()));
        }

        public void SetTestManagerInfo(ushort processIdent, string remoteIdent, string pathExe, string pathAktTypData, string pathLogFiles, string pathTypDataRoot, string pathSystem, string pathIpSteps, string pathLanguage, string typeCode, string familyCode, string typInfo, int ecStart, int ecStop, int adapterCode, int adapterKtkPos, int adapterTstPos, string[] userFieldNames, string[] userFieldValues, string languageName, int testMode, string testModeName, int passwordLevel, string passwordLevelName)
        {
            // Type data (codes, EC range, adapter positions, user fields) and global data (paths,
            // language, test mode, password level) are grouped into their own objects, then
            // combined with processIdent and remoteIdent; all of this is built inside the
            // delegate.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetTestManagerInfo(new TestManagerInfo(new TestManagerTypeInfo(typeCode, familyCode, typInfo, ecStart, ecStop, adapterCode, adapterKtkPos, adapterTstPos, userFieldNames, userFieldValues), new TestManagerGlobalInfo(pathExe, pathAktTypData, pathLogFiles, pathTypDataRoot, pathSystem, pathIpSteps, pathLanguage, languageName, testMode, testModeName, passwordLevel, passwordLevelName), processIdent, remoteIdent))));
        }

        public void SetTestManagerEvent(ushort processIdent, string remoteIdent, ushort eventNumber, string eventName, int intInfo, string stringInfo)
        {
            // Overload with explicit process and remote identity; AddToTestManagerEventQueue
            // forwards a single string to the one-argument MainForm.SetTestManagerEvent.
            MainForm.SafeVoidInvoke(new VoidDelegate(() => MainForm.SetTestManagerEvent(processIdent, remoteIdent, eventNumber, eventName, intInfo, stringInfo)));
        }

        public int GetInterfaceVersion()
        {
            // A fixed constant answered here without touching MainForm, so it works even before
            // SetMainForm has been called.
            return 2;
        }
    }
}
