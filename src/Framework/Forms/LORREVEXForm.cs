using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Base of the main form and of every window the main form manages.
    /// </summary>
    public class LORREVEXForm : DockContent
    {
        private IntPtr parentWindow = IntPtr.Zero;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// The menu item that shows this form (set by MainForm.AddDockForm).
        /// </summary>
        public ToolStripItem MainMenuItem { get; set; }

        /// <summary>
        /// Native parent window, used to embed the form into a host program's window. Changing
        /// the native parent only exists on Windows; elsewhere the value is kept.
        /// </summary>
        public IntPtr ParentWindow
        {
            get { return parentWindow; }
            set
            {
                parentWindow = value;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    SetParent(Handle, value);
                }
            }
        }

        /// <summary>
        /// Releases the form when the main form takes its windows down (reset, exit).
        /// </summary>
        public virtual void Deinitialize()
        {
            Hide();
            Dispose();
        }

        /// <summary>
        /// Called once all the forms of the main form exist.
        /// </summary>
        public virtual void OnInitializeFormsCompleted()
        {
        }

        /// <summary>
        /// Writes the form's state into its options before they are saved.
        /// </summary>
        public virtual void UpdateOptions(bool withLayout)
        {
        }

        /// <summary>
        /// Splits the first segment off name and returns the rest: "Simulate.Seat" leaves name
        /// "Simulate" and returns "Seat". A name without a dot is kept and "" is returned.
        /// </summary>
        public static string GetAttribute(ref string name)
        {
            int index = name.IndexOf('.');
            if (index < 0)
            {
                return string.Empty;
            }
            string attribute = name.Substring(index + 1);
            name = name.Substring(0, index);
            return attribute;
        }
    }
}
