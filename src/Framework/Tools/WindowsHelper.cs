/*
 * Writes two current-user desktop registry values and refreshes the taskbar notification area. The
 * registry path reads both values and rewrites them only when they differ from 1 and 0. Each layer
 * wraps failures in a new exception that adds context to the inner message.
 * TryDisableTaskBarFlashingIfNeeded turns any failure into false. The tray refresh locates toolbar
 * windows by class and title and sweeps mouse-move messages across them, logging errors to the
 * console instead of throwing.
 */
namespace LORREVEX.Framework.Tools
{
    using Microsoft.Win32;
    using System;
    using System.Runtime.InteropServices;

    public static class WindowsHelper
    {
        /// <summary>
        /// Writes ForegroundFlashCount = 1 and ForegroundLockTimeout = 0 unconditionally; the key
        /// is closed in finally even if a write fails.
        /// </summary>
        public static void DisableTaskBarFlashing()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", true);
                if (key == null)
                {
                    throw new Exception("Can't open key for writing: Control Panel\\Desktop");
                }
                try
                {
                    // SetValue with an int stores a DWORD value.
                    SetIntValue(key, "ForegroundFlashCount", 1);
                    SetIntValue(key, "ForegroundLockTimeout", 0);
                }
                finally
                {
                    key.Close();
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Can't disable taskbar flashing. " + exception.Message, exception);
            }
        }

        /// <summary>
        /// If either value is absent, GetIntValue throws and nothing is written. The message then
        /// chains, e.g. "Can't disable taskbar flashing if needed. Can't read registry value:
        /// ForegroundFlashCount in HKEY_CURRENT_USER\Control Panel\Desktop. Value not exists: ...".
        /// </summary>
        public static void DisableTaskBarFlashingIfNeeded()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", false);
                if (key == null)
                {
                    throw new Exception("Can't open current user registry key for reading: Control Panel\\Desktop");
                }
                int flashCount = 0;
                int lockTimeout = 0;
                try
                {
                    flashCount = GetIntValue(key, "ForegroundFlashCount");
                    lockTimeout = GetIntValue(key, "ForegroundLockTimeout");
                }
                finally
                {
                    key.Close();
                }
                // Writes only when something differs, e.g. flashCount 7 or lockTimeout 200000
                // triggers the write, while 1 and 0 leave the registry untouched.
                if ((flashCount != 1) || (lockTimeout != 0))
                {
                    DisableTaskBarFlashing();
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Can't disable taskbar flashing if needed. " + exception.Message, exception);
            }
        }
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        /// <summary>
        /// Reads a value and converts it to int, wrapping both a missing value and a failed
        /// conversion in one exception that names the value and key.
        /// </summary>
        private static int GetIntValue(RegistryKey registryKey, string name)
        {
            try
            {
                object value = registryKey.GetValue(name);
                if (value == null)
                {
                    throw new Exception("Value not exists: " + name + " in " + registryKey.Name);
                }
                return Convert.ToInt32(value);
            }
            catch (Exception exception)
            {
                throw new Exception("Can't read registry value: " + name + " in " + registryKey.Name + ". " + exception.Message, exception);
            }
        }
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);
        /// <summary>
        /// Walks Shell_TrayWnd → TrayNotifyWnd → SysPager → ToolbarWindow32 to reach the visible
        /// icon toolbar.
        /// </summary>
        public static void RefreshTrayArea()
        {
            try
            {
                IntPtr trayHandle = FindWindow("Shell_TrayWnd", null);
                IntPtr notifyHandle = FindWindowEx(trayHandle, IntPtr.Zero, "TrayNotifyWnd", null);
                IntPtr pagerHandle = FindWindowEx(notifyHandle, IntPtr.Zero, "SysPager", null);
                IntPtr toolbarHandle = FindWindowEx(pagerHandle, IntPtr.Zero, "ToolbarWindow32", null);
                // When the untitled toolbar is not found, it retries by title and also sweeps the
                // overflow window's toolbar.
                if (toolbarHandle == IntPtr.Zero)
                {
                    toolbarHandle = FindWindowEx(pagerHandle, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
                    refreshTrayArea(FindWindowEx(FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area"));
                }
                refreshTrayArea(toolbarHandle);
            }
            catch (Exception exception)
            {
                Console.WriteLine("RefreshTrayArea >> " + exception.Message);
            }
        }

        /// <summary>
        /// Sends a mouse-move at every 5-pixel grid point of the window's client area, mimicking
        /// the pointer passing over each icon.
        /// </summary>
        private static void refreshTrayArea(IntPtr windowHandle)
        {
            RECT lpRect;
            GetClientRect(windowHandle, out lpRect);
            for (int i = 0; i < lpRect.right; i += 5)
            {
                for (int j = 0; j < lpRect.bottom; j += 5)
                {
                    // lParam packs y into the high word and x into the low word: x = 10, y = 5
                    // gives 0x0005000A. 0x200 is WM_MOUSEMOVE.
                    SendMessage(windowHandle, 0x200, 0, (j << 0x10) + i);
                }
            }
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
        /// <summary>
        /// Wraps any write failure with the value name and key path.
        /// </summary>
        private static void SetIntValue(RegistryKey registryKey, string name, int value)
        {
            try
            {
                registryKey.SetValue(name, value);
            }
            catch (Exception exception)
            {
                throw new Exception("Can't write registry value for: " + name + " in " + registryKey.Name + ". " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns false instead of throwing, so callers can ignore registry problems.
        /// </summary>
        public static bool TryDisableTaskBarFlashingIfNeeded()
        {
            try
            {
                DisableTaskBarFlashingIfNeeded();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private const string ControlPanelDesktopKeyName = "Control Panel\\Desktop";
        private const string ForegroundFlashCountValueName = "ForegroundFlashCount";
        private const string ForegroundLockTimeoutValueName = "ForegroundLockTimeout";

        /// <summary>
        /// Field order matches the native RECT; for a client rectangle left and top are 0, so right
        /// and bottom are the width and height.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
    }
}
