/*
 * Exposes three stdcall entry points of the native tools.dll to managed code. Their string
 * arguments use the default ANSI marshalling, and IsRegisteredEx returns a raw int result.
 */
namespace LORREVEX.Framework.Tools
{
    using System.Runtime.InteropServices;

    public class ToolsWrapper
    {
        [DllImport("tools.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern void Close();
        [DllImport("tools.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int IsRegisteredEx(string programName, string applicationName, string searchPath);
        [DllImport("tools.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern void ShowRegisterFormEx(string programName, string applicationName);
    }
}
