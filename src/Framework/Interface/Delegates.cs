/*
 * Signatures of the calls that read or write a virtual interface name for a tool monitor. Each one
 * takes the tool monitor, then the name. The getters differ only in what they return: an int, a
 * double, a string or an array. The setters differ only in the type of the value they pass.
 */
namespace LORREVEX.Framework.Interface
{
    // The remote delegates run a call of a tool monitor ("toolMonitor") asynchronously on the
    // main form's thread.
    public delegate int GetInterfaceTypeRemoteDlegate(string toolMonitor, string name);

    public delegate double[] GetStreamRemoteDelegate(string toolMonitor, string name);

    public delegate string GetStringValueRemoteDelegate(string toolMonitor, string name);

    public delegate string[] GetStringStreamRemoteDelegate(string toolMonitor, string name);

    public delegate double GetDoubleValueRemoteDelegate(string toolMonitor, string name);

    public delegate void SetEventRemoteDelegate(string toolMonitor, string name);

    public delegate void SetStreamRemoteDelegate(string toolMonitor, string name, double[] value);

    public delegate void SetStringStreamRemoteDelegate(string toolMonitor, string name, string[] value);

    public delegate void SetDoubleValueRemoteDelegate(string toolMonitor, string name, double value);

    public delegate void SetStringValueRemoteDelegate(string toolMonitor, string name, string value);
}
