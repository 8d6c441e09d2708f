/*
 * Installs a USB driver package from an INF file and binds it to USB hubs found through WMI. The
 * constructor reads the Win32_USBHub device IDs once, and Install later uses that list. Install
 * stages the INF, offers it to each recorded ID, and keeps a topmost notice window open for at
 * least the requested time while pumping UI messages.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace LORREVEX.Framework.Tools
{
    public class DriverInstaller
    {
        [System.Runtime.InteropServices.DllImport("setupapi.dll")]
        static extern bool SetupCopyOEMInf(string sourceInfFileName, string oemSourceMediaLocation, int oemSourceMediaType, int copyStyle, string destinationInfFileName, int destinationInfFileNameSize, int requiredSize, string destinationInfFileNameComponent);

        [System.Runtime.InteropServices.DllImport("newdev.dll")]
        static extern bool UpdateDriverForPlugAndPlayDevices(IntPtr hwndParent, string hardwareId, string fullInfPath, uint installFlags, bool bRebootRequired);

        /// <summary>
        /// Stays empty when the WMI query in the constructor throws, because the assignment there
        /// only runs on success; Install then only stages the INF.
        /// </summary>
        private readonly List<string> usbDeviceIDs = new List<string>();
        public DriverInstaller()
        {
            try
            {
                usbDeviceIDs = GetUSBDeviceIDs();
            }
            catch
            {
            }

        }

        /// <summary>
        /// waitTime is a minimum total duration in milliseconds counted from entry, so a slow
        /// installation shortens the extra wait instead of adding to it.
        /// </summary>
        public void Install(string path, int waitTime, string hardwareTitle)
        {
            int tickCount = Environment.TickCount;
            System.Windows.Forms.Form waitForm = new System.Windows.Forms.Form() { TopMost = true, Text = "USB Driver Installation", Size = new System.Drawing.Size(400, 100), FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog, ShowIcon = false, MaximizeBox = false, MinimizeBox = false };
            System.Windows.Forms.Label infoLabel = new System.Windows.Forms.Label() { AutoSize = false, Dock = System.Windows.Forms.DockStyle.Fill, Text = "Please, disconnect any " + hardwareTitle + " and reconnect the hardware after driver installation!", TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            waitForm.Controls.Add(infoLabel);
            // Show followed by Update paints the notice before the blocking native calls below;
            // without it the window could stay blank until they return.
            waitForm.Show();
            waitForm.Update();
            try
            {
                // The INF is staged first, and only if that succeeds is it offered to the recorded
                // devices. Exceptions from either step are caught here so the wait and the form
                // disposal still happen.
                bool status = SetupCopyOEMInf(path, null, 1, 0, null, 0, 0, null);
                if (status)
                {
                    foreach (string id in usbDeviceIDs)
                    {
                        // Each recorded hub DeviceID is passed as the hardware ID together with
                        // the original INF path.
                        UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, id, path, 0, false);
                    }
                }
            }
            catch
            {
            }
            // Example: waitTime 5000 with 1200 ms spent installing leaves 3800, giving 38 sleeps
            // of 100 ms; a remainder of 3850 rounds up to 39. TickCount counts milliseconds.
            int waitTimeLeft = Math.Max(0, waitTime - (Environment.TickCount - tickCount));
            for (int i = 0; i < waitTimeLeft; i += 100)
            {
                System.Threading.Thread.Sleep(100);
                // DoEvents keeps the notice window responsive during the sleeps, since the form
                // lives on the calling thread.
                System.Windows.Forms.Application.DoEvents();
            }
            waitForm.Dispose();
        }

        private static List<string> GetUSBDeviceIDs()
        {
            List<string> deviceIDs = new List<string>();
            foreach (USBDeviceInfo hub in GetUSBDevices())
            {
                deviceIDs.Add(hub.DeviceID);
            }
            return deviceIDs;
        }

        /// <summary>
        /// Queries WMI for every Win32_USBHub instance and copies DeviceID, PNPDeviceID and
        /// Description into USBDeviceInfo objects. The result is a fully built list, not a lazy
        /// sequence.
        /// </summary>
        public static IEnumerable<USBDeviceInfo> GetUSBDevices()
        {
            var devices = new List<USBDeviceInfo>();

            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection)
            {
                devices.Add(new USBDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description")
                ));
            }

            // The collection outlives the searcher's using block, so it is disposed explicitly
            // once all entries are copied.
            collection.Dispose();
            return devices;
        }
    }
}
