using System;
using System.Windows.Forms;
using LORREVEX.Framework.Hardware;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Lists the FTDI devices the driver reports, read again every refresh interval while the
    /// window is shown.
    /// </summary>
    public class DeviceList : DockForm
    {
        private readonly Logger.Logger logger;
        private readonly ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly Timer timer = new Timer();

        public DeviceList(Logger.Logger logger, string name, int refreshInterval)
        {
            this.logger = logger;
            Text = name;
            TabText = name;
            foreach (string column in new[] { "Type", "ID", "Serial number", "Description" })
            {
                listView.Columns.Add(column, 120);
            }
            Controls.Add(listView);
            timer.Interval = refreshInterval;
            timer.Tick += (sender, e) => RefreshList();
            VisibleChanged += (sender, e) =>
            {
                timer.Enabled = Visible;
                if (Visible)
                {
                    RefreshList();
                }
            };
        }

        private void RefreshList()
        {
            try
            {
                listView.BeginUpdate();
                listView.Items.Clear();
                foreach (DeviceInfo device in FtdiHardware.GetDeviceList())
                {
                    listView.Items.Add(new ListViewItem(new[] { device.Type, device.ID.ToString(), device.SerialNumber, device.Description }));
                }
            }
            catch (Exception ex)
            {
                logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
            finally
            {
                listView.EndUpdate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
