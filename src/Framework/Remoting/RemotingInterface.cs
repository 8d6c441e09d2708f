using System;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Interface;

namespace LORREVEX.Framework.Remoting
{
    /// <summary>
    /// The object other tool monitors reach over remoting ("ipc://channel/RemotingInterface" or
    /// "tcp://host:port/RemotingInterface"). Each call is queued to the running program's main
    /// form through MainForm.RemotingInvoke and waits until the UI thread has run it; exceptions
    /// travel back to the caller.
    /// </summary>
    public class RemotingInterface : MarshalByRefObject
    {
        private static MainForm MainForm
        {
            get { return RemotingProgram.Program.MainForm; }
        }

        /// <summary>
        /// The singleton lives as long as the process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public int GetInterfaceType(string name)
        {
            return (int)MainForm.RemotingInvoke(new IntDelegate(() => (int)MainForm.GetInterfaceType(name)));
        }

        public double GetValue(string name)
        {
            return (double)MainForm.RemotingInvoke(new DoubleDelegate(() => MainForm.GetValue(name, false, "GetValue")));
        }

        public string GetString(string name)
        {
            return (string)MainForm.RemotingInvoke(new StringDelegate(() => MainForm.GetString(name, false, "GetValue")));
        }

        public double[] GetStream(string name)
        {
            return (double[])MainForm.RemotingInvoke(new DoubleArrayDelegate(() => MainForm.GetStream(name, false, "GetStream")));
        }

        public string[] GetStringStream(string name)
        {
            return (string[])MainForm.RemotingInvoke(new StringArrayDelegate(() => MainForm.GetStringStream(name, false, "GetStringStream")));
        }

        public void SetEvent(string name)
        {
            MainForm.RemotingInvoke(new VoidDelegate(() => MainForm.SetEvent(name, false, "SetEvent")));
        }

        /// <summary>
        /// The double is sent as text, as MainForm.SetValue(string, double) does.
        /// </summary>
        public void SetValue(string name, double value)
        {
            MainForm.RemotingInvoke(new VoidDelegate(() => MainForm.SetValue(name, value.ToString(), false, "SetValue")));
        }

        public void SetValue(string name, string value)
        {
            MainForm.RemotingInvoke(new VoidDelegate(() => MainForm.SetValue(name, value, false, "SetValue")));
        }

        public void SetStream(string name, double[] value)
        {
            MainForm.RemotingInvoke(new VoidDelegate(() => MainForm.SetStream(name, value, false, "SetStream")));
        }

        public void SetStringStream(string name, string[] value)
        {
            MainForm.RemotingInvoke(new VoidDelegate(() => MainForm.SetStream(name, value, false, "SetStream")));
        }
    }
}
