/*
 * Starts a separate debugger assistant process and connects to a remoting object it publishes on
 * an IPC channel. It then forwards show, hide, message, code and end requests to that object.
 * StartDebugger must succeed first: until then the held proxy is null, so every forwarding method
 * silently does nothing.
 */
namespace LORREVEX.Framework.DebuggerInterface
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    public class DebuggerController
    {
        private DebuggerRemotingInterface debuggerRemotingInterface;
        /// <summary>
        /// Default executable path, replaced when the constructor taking a path is used.
        /// </summary>
        private readonly string path = "LORREVEXDebuggerAssistant.exe";

        public DebuggerController()
        {
        }

        public DebuggerController(string path)
        {
            this.path = path;
        }

        public bool IsRunning()
        {
            // Matches any process with this name, including one not started by this controller.
            return Process.GetProcessesByName("LORREVEXDebuggerAssistant").Length > 0;
        }

        public void CloseDebugger()
        {
            this.debuggerRemotingInterface?.EndDebugger();
        }

        public void HideDebugger()
        {
            this.debuggerRemotingInterface?.Hide();
        }

        public void SendDebugMessage(string message)
        {
            this.debuggerRemotingInterface?.PrintDebugMessage(message);
        }

        public void SendCode(string code)
        {
            this.debuggerRemotingInterface?.SetCode(code);
        }

        public void ShowDebugger()
        {
            this.debuggerRemotingInterface?.Show();
        }

        public void StartDebugger()
        {
            // Once connected, further calls neither launch another process nor reconnect.
            if (this.debuggerRemotingInterface != null)
            {
                return;
            }

            Process.Start(this.path);

            var time = Environment.TickCount;
            bool timeout;
            bool notRunning;
            do
            {
                // Busy-waits up to about 3000 ms; int subtraction still gives the elapsed time if
                // TickCount wraps.
                timeout = Environment.TickCount - time > 3000;
                // Forced to false on timeout, so the loop ends either when the process appears or
                // when time runs out.
                notRunning = !timeout && !this.IsRunning();
            }
            while (notRunning);

            if (timeout)
            {
                throw new Exception("Timeout. Could not start debugger");
            }

            Thread.Sleep(2000);
            // GetObject only builds a proxy, so the first network call, and any connection
            // failure, comes at Attach.
            var debuggerRemotingInterface =
                (DebuggerRemotingInterface)Activator.GetObject(
                    typeof(DebuggerRemotingInterface),
                    "ipc://LORREVEX.LORREVEXDebuggerAssistant/DebuggerRemotingInterface");

            var processId = Process.GetCurrentProcess().Id;
            debuggerRemotingInterface.Attach(processId);
            // Stored only after Attach returns, so if Attach throws the controller stays
            // unconnected and a retry launches the process again.
            this.debuggerRemotingInterface = debuggerRemotingInterface;
            this.debuggerRemotingInterface.PrintDebugMessage($"Debugger connected to toolmonitor with pid={processId}");
        }
    }
}
