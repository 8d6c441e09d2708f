/*
 * Opens a LabVIEW VI through COM automation with late binding, and lets callers run it, read and
 * set its controls, and manage its front panel. The constructor finds the application type by prog
 * ID, falling back to the "LabView" development server. It retries creating the application until
 * a timeout, then searches several directories for the VI file and keeps a reference to it. Every
 * later member goes through GetProperty, SetProperty or InvokeMethod, which call members by name
 * on that VI reference through typeFromProgID. The constructor must succeed before any of them can
 * be used.
 */
using System;
using System.IO;
using System.Reflection;

namespace LORREVEX.Framework.LabView
{
	public class RTVI : IVI
	{
		private readonly object rtApplication;
		private readonly object virtualInstrument;
		private readonly Type typeFromProgID;

		public RTVI(string server, string viPathIn, int labViewTimeout)
		{
            // Only the exact server name "LabView" counts as the development environment. The flag
            // later decides the AutomaticClose value and whether a fallback is tried.
            IsLabViewDevelopment = server == "LabView";

            string serverIn = server + ".Application";

            // This single-argument overload returns null rather than throwing when the prog ID is
            // not registered, so the null checks below are the only detection.
            typeFromProgID = Type.GetTypeFromProgID(serverIn);
            if (typeFromProgID == null)
            {
                // A missing runtime server falls back to the development environment, and the flag
                // is switched so AutomaticClose is set as for development.
                if (!IsLabViewDevelopment)
                {
                    serverIn = "LabView.Application";
                    IsLabViewDevelopment = true;
                    typeFromProgID = Type.GetTypeFromProgID(serverIn);
                }
                if (typeFromProgID == null)
                {
                    throw new Exception("Can't found " + serverIn);
                }
            }

            Exception exception = null;

            // Each failed attempt sleeps 3 s, and `continue` goes straight to the elapsed-time
            // check. With labViewTimeout 10000, attempts run at about 0, 3, 6 and 9 s, and at 12 s
            // the loop ends. A timeout of zero or less still makes one attempt.
            int tickCount = Environment.TickCount;
            do
            {
                try
                {
                    rtApplication = Activator.CreateInstance(typeFromProgID);
                }
                catch (Exception e)
                {
                    // Only the most recent failure is kept, and its message goes into the
                    // exception thrown below.
                    exception = e;

                    System.Threading.Thread.Sleep(3000);

                    continue;
                }

                break;
            }
            while (Environment.TickCount - tickCount < labViewTimeout);

            if (rtApplication == null)
            {
                if (exception == null)
                {
                    throw new Exception("Can't start " + server + ".Application, can't create instance from prog ID");
                }
                else
                {
                    throw new Exception("Can't start " + server + ".Application, " + exception.Message);
                }
            }

            // The value passed is the negation of IsLabViewDevelopment. It is true for a runtime
            // server and false for the development environment.
            typeFromProgID.InvokeMember("AutomaticClose", BindingFlags.SetProperty, null, rtApplication, new object[] { !IsLabViewDevelopment });

            string viPath;
            // For a rooted path the candidates are the path itself, then the file name in the
            // application's directory, then the file name next to the executing assembly. Each
            // later candidate is tried only when the previous one does not exist.
            if (Path.IsPathRooted(viPathIn))
            {
                viPath = viPathIn;

                if (!File.Exists(viPath))
                {
                    string applicationDirectory = (string)typeFromProgID.InvokeMember("ApplicationDirectory", BindingFlags.GetProperty, null, rtApplication, new object[] { });
                    viPath = applicationDirectory + "\\" + Path.GetFileName(viPathIn);
                }

                if (!File.Exists(viPath))
                {
                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    viPath = directory + "\\" + Path.GetFileName(viPathIn);
                }
            }
            else
            {

                // For a relative path, the candidates are first the path as given relative to the
                // assembly's directory and the application's directory, then the bare file name in
                // each of those directories.
                viPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + viPathIn;

                if (!File.Exists(viPath))
                {
                    string applicationDirectory = (string)typeFromProgID.InvokeMember("ApplicationDirectory", BindingFlags.GetProperty, null, rtApplication, new object[] { });
                    viPath = applicationDirectory + "\\" + viPathIn;
                }

                if (!File.Exists(viPath))
                {
                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    viPath = directory + "\\" + viPathIn;
                }

                if (!File.Exists(viPath))
                {
                    string applicationDirectory = (string)typeFromProgID.InvokeMember("ApplicationDirectory", BindingFlags.GetProperty, null, rtApplication, new object[] { });
                    viPath = applicationDirectory + "\\" + Path.GetFileName(viPathIn);
                }

                if (!File.Exists(viPath))
                {
                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    viPath = directory + "\\" + Path.GetFileName(viPathIn);
                }
            }

            // Only the last candidate is checked here. The error reports the caller's original
            // path, not the path that was searched.
            if (File.Exists(viPath))
            {
                virtualInstrument = typeFromProgID.InvokeMember("GetVIReference", BindingFlags.InvokeMethod, null, rtApplication, new object[] { viPath, string.Empty, false, 0 });
            }
            else
            {
                throw new Exception("File not found: " + viPathIn);
            }

            if (virtualInstrument == null)
            {
                throw new Exception("Can't open " + viPathIn);
            }
        }

        public bool IsLabViewDevelopment { get; private set; }

        /// <summary>
        /// The boolean front-panel properties below read the late-bound value through
        /// Convert.ToBoolean and write it back through SetProperty.
        /// </summary>
        public bool ShowMenuBar
        {
            get { return Convert.ToBoolean(GetProperty("FPShowMenuBar")); }
            set { SetProperty("FPShowMenuBar", value); }
        }

		public bool TitleBarVisible 
		{
			get { return Convert.ToBoolean(GetProperty("FPTitleBarVisible")); }	
			set {SetProperty("FPTitleBarVisible", value); }
		}

		public bool Resizeable 
		{
			get { return Convert.ToBoolean(GetProperty("FPResizeable")); }	
			set { SetProperty("FPResizeable", value); }
		}

		public bool TestButtonsVisible 
		{
			get { return Convert.ToBoolean(GetProperty("TBVisible")); }	
			set { SetProperty("TBVisible", value); }
		}

		public bool IsIdle 
		{
			get { return (GetExecState() == ExecStateEnum.eIdle); }	
		}

		/// <summary>
		/// Only eRunTopLevel counts as running. In state eRunning (3), both IsIdle and IsRunning
		/// return false.
		/// </summary>
		public bool IsRunning 
		{
			get{ return (GetExecState() == ExecStateEnum.eRunTopLevel); }
		}

		public bool ShowScrollBars 
		{
			get{ return Convert.ToBoolean(GetProperty("FPShowScrollBars")); }
			set{ SetProperty("FPShowScrollBars", value); }
		}
		
		/// <summary>
		/// Minimized and maximized panels match none of the four IsFrontPanel checks.
		/// </summary>
		public bool IsFrontPanelClosed 
		{
			get { return (GetFpState() == FPStateEnum.eClosed); }	
		}

		public bool IsFrontPanelHidden 
		{
			get { return (GetFpState() == FPStateEnum.eHidden); }	
		}

		public bool IsFrontPanelVisible 
		{
			get{ return (GetFpState() == FPStateEnum.eVisible); }
		}

		public IntPtr Handle
		{
			get { return (IntPtr)Convert.ToInt32(GetProperty("_FPWinOSWindow")); }
		}

		public bool IsFrontPanelInvalid
		{
			get { return (GetFpState() == FPStateEnum.eInvalidFPState); }
		}		

		public void Run()
		{
			InvokeMethod("Run", true);
		}

		public void CloseFrontPanel()
		{
			InvokeMethod("CloseFrontPanel");
		}

		public void SetControlValue(string name, object value)
		{
            InvokeMethod("SetControlValue", name, value);
		}

		public void Abort()
		{
			InvokeMethod("Abort");
		}

		public object GetControlValue(string name)
		{
			return InvokeMethod("GetControlValue", name);
		}

		public void HideFrontPanel()
		{
			// Hiding and showing both call OpenFrontPanel. They differ only in the FPStateEnum
			// value passed as the second argument.
			InvokeMethod("OpenFrontPanel", false, FPStateEnum.eHidden);
		}

		public void ShowFrontPanel()
		{
			InvokeMethod("OpenFrontPanel", false, FPStateEnum.eVisible);
		}


		/// <summary>
		/// The call targets the VI reference, not the application object. Errors raised by the
		/// server reach the caller as exceptions from InvokeMember.
		/// </summary>
		private object GetProperty(string name)
		{
			return typeFromProgID.InvokeMember(name, BindingFlags.GetProperty, null, virtualInstrument, new object[] {});
		}

		private object InvokeMethod(string name, params object[] values)
        {
			return typeFromProgID.InvokeMember(name, BindingFlags.InvokeMethod, null, virtualInstrument, values);
		}

		/// <summary>
		/// Values are typed as bool, so only boolean properties can be written through this helper.
		/// </summary>
		private void SetProperty(string name, bool value)
		{
			typeFromProgID.InvokeMember(name,	BindingFlags.SetProperty, null, virtualInstrument, new object[] {value}	);
		}

		private ExecStateEnum GetExecState()
		{
			// The Int32 conversion lets any integer-typed result become an enum value, including
			// values with no named member.
			return (ExecStateEnum)Convert.ToInt32(GetProperty("ExecState"));
		}

		private FPStateEnum GetFpState()
		{
			return (FPStateEnum)Convert.ToInt32(GetProperty("FPState"));
		}

		public enum ExecStateEnum
		{
			eBad = 0,
			eIdle = 1,
			eRunTopLevel = 2,
			eRunning = 3
		}

		public enum FPStateEnum
		{
			eInvalidFPState = 0,
			eVisible = 1,
			eClosed = 2,
			eHidden = 3,
			eMinimized = 4,
			eMaximized = 5
		}
	}
}
