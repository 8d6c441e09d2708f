/*
 * Lets a host create and close the tool application in-process. InitEx builds a Program of the
 * type given at construction, initializes it with the host's flags, starts its main loop and wraps
 * the returned main form in an Interface, which Close shuts down.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Interface
{
    /// <summary>
    /// Emulates a COM-typelib for the DLL.
    /// </summary>
    [ComVisible(true)]
    public class DllInterface
    {
        public Interface Interface;
        private readonly Type programType;

        /// <summary>
        /// Initializes the new instance.
        /// </summary>
        public DllInterface(Type programType)
        {
            this.programType = programType;
        }

        /// <summary>
        /// Initializes the tool monitor in dll mode.
        /// </summary>
        public void InitEx(bool canClose, bool hideOnExit, bool showInTaskBar, bool toolWindow, bool hideOnStartup, bool showSplashScreen, string setup, string instance, bool keepWindowPositions, bool topMost, bool testManagerPresent, bool hardwareDisabled, string hostSystem, string sres2, string sres3)
        {
            // programType must derive from Program and have a public parameterless constructor;
            // otherwise GetConstructor yields null and the Invoke fails.
            Program program = (Program)programType.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
            program.Init(canClose, hideOnExit, showInTaskBar, toolWindow, hideOnStartup, showSplashScreen, setup, instance, keepWindowPositions, topMost, testManagerPresent, hardwareDisabled, hostSystem, sres2, sres3);
            // Init must run first. The MainForm from ThreadedMainLoop goes to the InterfaceType
            // constructor that takes a single MainForm.
            this.Interface = (Interface)program.InterfaceType.GetConstructor(new Type[] { typeof(MainForm) }).Invoke(new object[] { program.ThreadedMainLoop() });
        }

        #region ToolMonitor

        /// <summary>
        /// Closes the interface.
        /// </summary>
        public void Close()
        {
            // Before InitEx has run, the field is null and Close does nothing.
            if (this.Interface != null)
            {
                this.Interface.Close();
            }
        }

        #endregion

    }

}
