/*
 * Exposes script-engine operations to COM clients through IScriptInterface and forwards every call
 * to the MainForm held by the SubInterface base. Most methods wrap the engine call in a delegate
 * and pass it to MainForm.SafeVoidInvoke or SafeStringInvoke; the latter hands back the engine's
 * string result. UserScript and WaitForUserScript call into MainForm directly. The
 * RunUserScriptByName variants differ only in the parameter shape they forward, and the argument
 * types decide at compile time which engine overload runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Interface
{
    // Schnittstelle zu den Script-Funktionen des LORREVEX-Frameworks

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ScriptInterface : SubInterface, IScriptInterface
    {
        /// <summary>
        /// mainForm is stored by the base class and reached through the protected MainForm
        /// property.
        /// </summary>
        public ScriptInterface(LORREVEX.Framework.Forms.MainForm mainForm) : base(mainForm) { }

        public void CreateScript()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptEngine.CreateScript(true, false, false); }));
        }

        public void Debug(Color color, params object[] value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptEngine.Debug(color, value); }));
        }

        public void RegisterVirtualInterfaceName(string name)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.RegisterVirtualInterfaceNameFromScript(name); }));
        }

        public void RunUserScript()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptEngine.RunScript(); }));
        }

        public void RunUserScriptByName(string name)
        {
            // Starts the script with three true flags and empty type and argument arrays. Nothing
            // is returned to the caller, unlike the string-returning variants below.
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptEngine.RunScriptByName(name, true, true, true, new Type[] { }, new object[] { }); }));
        }

        public string RunUserScriptByNameNoParameter(string name, bool async)
        {
            // The engine's string result is passed back through SafeStringInvoke, and async is
            // forwarded unchanged.
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async)));
        }

        public string RunUserScriptByNameParameterNameParameterString(string name, bool async, string parameterName, string parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterName, parameterValue)));
        }

        public string RunUserScriptByNameParameterNameParameterStringArray(string name, bool async, string parameterName, string[] parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterName, parameterValue)));
        }

        /// <summary>
        /// Same shape as the string variant, but a double parameterValue selects the numeric engine
        /// overload.
        /// </summary>
        public string RunUserScriptByNameParameterNameParameterValue(string name, bool async, string parameterName, double parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterName, parameterValue)));
        }

        public string RunUserScriptByNameParameterNameParameterValueArray(string name, bool async, string parameterName, double[] parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterName, parameterValue)));
        }

        public string RunUserScriptByNameParameterString(string name, bool async, string parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterValue)));
        }

        public string RunUserScriptByNameParameterStringArray(string name, bool async, string[] parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterValue)));
        }

        public string RunUserScriptByNameParameterValue(string name, bool async, double parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterValue)));
        }

        public string RunUserScriptByNameParameterValueArray(string name, bool async, double[] parameterValue)
        {
            return MainForm.SafeStringInvoke(new StringDelegate(() => MainForm.ScriptEngine.RunScriptByName(name, async, parameterValue)));
        }

        public void SetScriptCurveDisplay(
            string cardName,
            double[,] data,
            double samplesPerSecond,
            string[] dataNames,
            bool setAllChannelsInOneGrahph,
            bool allChannelsInOneGrahph,
            bool[] scaleRight,
            int[] displayIndex,
            double[] minimum,
            double[] maximum
        )
        {
            // The support flag is checked before anything is invoked. An unsupported program
            // therefore throws NotSupportedException to the caller and SetData is never reached;
            // all other arguments are forwarded unchanged.
            if (!MainForm.Program.ScriptCurveDisplaySupport)
            {
                throw new NotSupportedException("Script curve display not supported");
            }

            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptCurveDisplay.SetData(cardName, data, samplesPerSecond, dataNames, setAllChannelsInOneGrahph, allChannelsInOneGrahph, scaleRight, displayIndex, minimum, maximum); }));
        }

        public void Stop()
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptEngine.StopScript(); }));
        }

        public void Trace(object value)
        {
            MainForm.SafeVoidInvoke(new VoidDelegate(delegate { MainForm.ScriptEngine.AddTrace(value); }));
        }

        /// <summary>
        /// Runs MainForm's two checks first, then creates a script through CreateScript only if the
        /// engine has none. The final ?? means the caller always receives a Script object, a new
        /// empty one if the engine still has none.
        /// </summary>
        public Script UserScript()
        {
            MainForm.CheckInvokeMode();
            MainForm.CheckInterface();

            if (MainForm.ScriptEngine.GetScript() == null)
            {
                CreateScript();
            }

            return MainForm.ScriptEngine.GetScript() ?? new Script();
        }

        /// <summary>
        /// Calls the engine directly, not through SafeVoidInvoke or SafeStringInvoke, and returns
        /// its result for the given name and timeout.
        /// </summary>
        public bool WaitForUserScript(string name, int millisecondsTimeout)
        {
            return MainForm.ScriptEngine.WaitForScriptByName(name, millisecondsTimeout);
        }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class SubInterface
    {
        /// <summary>
        /// Stores mainForm without a null check; subclasses use it for every call.
        /// </summary>
        public SubInterface(LORREVEX.Framework.Forms.MainForm mainForm)
        {
            MainForm = mainForm;
        }

        /// <summary>
        /// The private setter means only the constructor assigns it.
        /// </summary>
        protected LORREVEX.Framework.Forms.MainForm MainForm { get; private set; }
    }
}
