/*
 * Remoting object that the controller reaches over IPC. Each call is passed straight to the static
 * RemoteHandler, which the hosting process must assign; while it is null, calls are dropped.
 */
namespace LORREVEX.Framework.DebuggerInterface
{
    using System;
    using System.Threading;

    public class DebuggerRemotingInterface : MarshalByRefObject, IDebuggerRemoteHandler
    {
        /// <summary>
        /// Static, so every instance the remoting layer creates forwards to the same handler.
        /// </summary>
        public static IDebuggerRemoteHandler RemoteHandler;

        /// <summary>
        /// Incremented on construction but decremented only when the finalizer runs, so IsAlive
        /// stays true until garbage collection finalizes every instance.
        /// </summary>
        private static int instanceCounter;

        public DebuggerRemotingInterface()
        {
            Interlocked.Increment(ref instanceCounter);
        }

        ~DebuggerRemotingInterface()
        {
            Interlocked.Decrement(ref instanceCounter);
        }

        public static bool IsAlive()
        {
            return instanceCounter > 0;
        }

        public void PrintDebugMessage(string message)
        {
            RemoteHandler?.PrintDebugMessage(message);
        }

        public void Attach(int processIdentifier)
        {
            RemoteHandler?.Attach(processIdentifier);
        }

        public void Show()
        {
            RemoteHandler?.Show();
        }

        public void Hide()
        {
            RemoteHandler?.Hide();
        }

        public void EndDebugger()
        {
            RemoteHandler?.EndDebugger();
        }

        public void SetCode(string code)
        {
            RemoteHandler?.SetCode(code);
        }
    }
}
