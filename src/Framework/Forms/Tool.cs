using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A tool monitor: another program built on this framework, started from ToolOptions.Path
    /// through its DllInterface. It runs in its own application domain, so its statics (remoting,
    /// process-wide Windows Forms settings) stay apart from the host's, with its main form on its
    /// own thread. The main form forwards "ToolName.Name" calls to it. Native re-parenting into a
    /// host window exists only on Windows, so ShowTool shows the tool's main form as its own
    /// window.
    /// </summary>
    public class Tool : IDisposable
    {
        private const int StartTimeout = 60000;
        private readonly AppDomain domain;
        private readonly ToolHost host;

        /// <summary>
        /// Starts the tool when its options are active. Relative tool and setup paths are taken
        /// from path (the folder of the host's setup file).
        /// </summary>
        public Tool(MainForm mainForm, Logger.Logger logger, ToolOptions toolOptions, string path, bool hardwareActive)
        {
            ToolOptions = toolOptions;
            if (!toolOptions.Active)
            {
                return;
            }
            string file = Path.GetFullPath(Path.Combine(path, toolOptions.Path));
            string setup = string.IsNullOrEmpty(toolOptions.Setup) ? string.Empty : Path.GetFullPath(Path.Combine(path, toolOptions.Setup));
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Tool program not found: " + file, file);
            }
            domain = AppDomain.CreateDomain(toolOptions.ToolName, null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(file), ConfigurationFile = file + ".config" });
            host = (ToolHost)domain.CreateInstanceFromAndUnwrap(typeof(ToolHost).Assembly.Location, typeof(ToolHost).FullName);
            // A tool whose start fails before its main form exists would keep the host waiting.
            Task start = Task.Run(() => host.Start(file, setup, toolOptions.ToolName, !hardwareActive, mainForm.Text));
            try
            {
                if (!start.Wait(StartTimeout))
                {
                    throw new TimeoutException("Tool " + toolOptions.ToolName + " did not start: " + file);
                }
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
            logger.Log(GetType().ToString(), LogLevel.Info, "Tool " + toolOptions.ToolName + " started: " + file);
        }

        public ToolOptions ToolOptions { get; }

        private ToolHost Host
        {
            get
            {
                if (host == null)
                {
                    throw new InvalidOperationException("Tool " + ToolOptions.ToolName + " is not active");
                }
                return host;
            }
        }

        public void ShowTool()
        {
            Host.Show();
        }

        public VirtualInterfaceType GetInterfaceType(string name)
        {
            return (VirtualInterfaceType)Host.GetInterfaceType(name);
        }

        public double GetValue(string name)
        {
            return Host.GetValue(name);
        }

        public string GetString(string name)
        {
            return Host.GetString(name);
        }

        public double[] GetStream(string name)
        {
            return Host.GetStream(name);
        }

        public string[] GetStringStream(string name)
        {
            return Host.GetStringStream(name);
        }

        public void SetEvent(string name)
        {
            Host.SetEvent(name);
        }

        public void SetValue(string name, string value)
        {
            Host.SetValue(name, value);
        }

        public void SetStream(string name, double[] value)
        {
            Host.SetStream(name, value);
        }

        public void SetStringStream(string name, string[] value)
        {
            Host.SetStringStream(name, value);
        }

        public string RemoteMethode(string name, string parameter)
        {
            return Host.RemoteMethode(name, parameter);
        }

        /// <summary>
        /// Closes the tool's main form and unloads its domain.
        /// </summary>
        public void Dispose()
        {
            if (host != null)
            {
                try
                {
                    host.Close();
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }

        /// <summary>
        /// Lives in the tool's domain and calls the tool's Interface. The tool may be built with
        /// its own copy of the framework, so its types are reached late-bound.
        /// </summary>
        private class ToolHost : MarshalByRefObject
        {
            private dynamic tool;

            public override object InitializeLifetimeService()
            {
                return null;
            }

            public void Start(string file, string setup, string instance, bool hardwareDisabled, string hostSystem)
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                // The program class derived from the framework's Program, else Program itself.
                Type programType = types.Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null && FrameworkProgram(t) != null)
                    .OrderBy(t => t.FullName == "LORREVEX.Framework.Program").FirstOrDefault();
                if (programType == null)
                {
                    throw new Exception("No program of this framework found in " + file);
                }
                Type dllInterfaceType = FrameworkProgram(programType).Assembly.GetType("LORREVEX.Framework.Interface.DllInterface", true);
                dynamic dllInterface = Activator.CreateInstance(dllInterfaceType, programType);
                // Closing the tool's window only hides it; it starts hidden and without splash screen.
                dllInterface.InitEx(false, true, true, false, true, false, setup, instance, false, false, false, hardwareDisabled, hostSystem, string.Empty, string.Empty);
                tool = dllInterface.Interface;
            }

            private static Type FrameworkProgram(Type type)
            {
                while (type != null && type.FullName != "LORREVEX.Framework.Program")
                {
                    type = type.BaseType;
                }
                return type;
            }

            public void Show() { tool.Show(); }

            public void Close() { tool.Close(); }

            public int GetInterfaceType(string name) { return tool.GetInterfaceType(name); }

            public double GetValue(string name) { return tool.GetValue(name); }

            public string GetString(string name) { return tool.GetString(name); }

            public double[] GetStream(string name) { return tool.GetStream(name); }

            public string[] GetStringStream(string name) { return tool.GetStringStream(name); }

            public void SetEvent(string name) { tool.SetEvent(name); }

            public void SetValue(string name, string value) { tool.SetValue(name, value); }

            public void SetStream(string name, double[] value) { tool.SetStream(name, value); }

            public void SetStringStream(string name, string[] value) { tool.SetStringStream(name, value); }

            public string RemoteMethode(string name, string parameter) { return tool.RemoteMethode(name, parameter); }
        }
    }
}
