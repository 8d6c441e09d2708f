/*
 * Owns one Interpreter and passes its requests to the host through events. Script execution is
 * raised with the temp file name, and global variable updates with a name and value.
 * ComSourceInterfaces exposes these events to COM clients through ICallBackEvents.
 */
using System.Runtime.InteropServices;

namespace LORREVEX.Framework.TestManager
{
    [ComSourceInterfaces(typeof(ICallBackEvents))]
    public class Step
    {
        private Interpreter interpreter;

        public Interpreter Interpreter
        {
            get
            {
                return interpreter;
            }
        }

        public Step()
        {
            interpreter = new Interpreter(this);
        }

        public delegate void ExecuteInterpreterEventHandler(string text);

        public event ExecuteInterpreterEventHandler ExecuteInterpreterEvent;

        /// <summary>
        /// Raises the event directly, so a handler must be attached before any Interpreter call.
        /// </summary>
        public void ExecuteInterpreter(string fileName)
        {
            ExecuteInterpreterEvent(fileName);
        }

        public delegate void SetGlobalVarEventHandler(string name, string value);

        public event SetGlobalVarEventHandler SetGlobalVarEvent;

        public void SetGlobalVar(string name, string value)
        {
            SetGlobalVarEvent(name, value);
        }
    }
}
