using System;
using System.Windows.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Controls;
using vxlapi_NET;

namespace LORREVEX.Options
{
    /// <summary>
    /// LIN communication options control.
    /// </summary>
    public partial class LINOptionsControl : OptionsControl
    {
        #region Private Fields

        private readonly LDFSelectionOptions ldfSelectionOptions;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public LINOptionsControl(LDFSelectionOptions ldfSelectionOptions)
        {
            // Assigned before anything else because the control event handlers write into
            // ldfSelectionOptions, and the assignments below already raise them.
            this.ldfSelectionOptions = ldfSelectionOptions;

            InitializeComponent();

            pathLorrevexTextBox.Text = ldfSelectionOptions.PathToLDF;
            // Raises ValueChanged, which writes the same value back. NumericUpDown throws
            // ArgumentOutOfRangeException for values outside 0 to 10000.
            testerPresentCycleTimeLorrevexNumericUpDown.Value = ldfSelectionOptions.TesterPresentCycleTime;
            testerPresentLorrevexTextBox.Text = ldfSelectionOptions.TesterPresent;

            // Setting Checked raises the handler only when the value differs from the designer
            // default of true, so when UseLDF is true the group boxes must be enabled here
            // directly.
            useLDFmcdCheckBox.Checked = ldfSelectionOptions.UseLDF;

            useLDFGroupBox.Enabled = ldfSelectionOptions.UseLDF;
            dontuseLDFGroupBox.Enabled = !ldfSelectionOptions.UseLDF;

            loadVectorDevices();
        }
        #endregion

        #region Private Methods

        private void TitleTextBoxTextChanged(object sender, System.EventArgs e)
        {
            SetTreeNodeTitle();
        }

        private void SetTreeNodeTitle()
        {
            var baseTitle = titleTextBox.Text;
            // An empty title falls back to the instance name so the tree node never shows a blank
            // label.
            TreeNode.Text = (baseTitle != string.Empty) ? baseTitle : InstanceName;
        }

        #endregion

        #region ActiveCheckBoxCheckedChanged Method

        private void ActiveCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            SetTreeNodeTitle();
        }

        #endregion

        private void openFileDialogLorrevexButton_Click(object sender, System.EventArgs e)
        {
            DialogResult result = openFileDialog.ShowDialog(this);
            if (result != DialogResult.OK)
                return;

            pathLorrevexTextBox.Text = openFileDialog.FileName;
            ldfSelectionOptions.PathToLDF = openFileDialog.FileName;
        }

        private void testerPresentLorrevexTextBox_TextChanged(object sender, System.EventArgs e)
        {
            ldfSelectionOptions.TesterPresent = testerPresentLorrevexTextBox.Text;
        }

        private void testerPresentCycleTimeLorrevexNumericUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            // DecimalPlaces is left at 0, so the cast does not lose a fraction.
            ldfSelectionOptions.TesterPresentCycleTime = (int)testerPresentCycleTimeLorrevexNumericUpDown.Value;
        }

        private void pathLorrevexTextBox_TextChanged(object sender, System.EventArgs e)
        {
            ldfSelectionOptions.PathToLDF = pathLorrevexTextBox.Text;
        }

        private void useLDFmcdCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            ldfSelectionOptions.UseLDF = useLDFmcdCheckBox.Checked;
            useLDFGroupBox.Enabled = useLDFmcdCheckBox.Checked;
            dontuseLDFGroupBox.Enabled = !useLDFmcdCheckBox.Checked;
        }

        private void loadVectorDevices()
        {
            // load hardware config
            try
            {
                // Any failure in this block is swallowed by the catch below. The device list then
                // keeps whatever entries were added before the failure, and no error is shown.
                var driver = new XLDriver();

                // open vector driver
                XLDefine.XL_Status xlStatus = driver.XL_OpenDriver();
                if (xlStatus != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new System.Exception("Could not open vector driver: " + xlStatus);
                }

                // get hardware info
                var driverConfig = new XLClass.xl_driver_config();
                xlStatus = driver.XL_GetDriverConfig(ref driverConfig);
                if (xlStatus != XLDefine.XL_Status.XL_SUCCESS)
                {
                    throw new System.Exception("Could not load driver config: " + xlStatus);
                }

                // show available LIN interfaces
                foreach(var channel in driverConfig.channel)
                {
                    // Certain other, non LIN devices have serial numbers assigned.
                    // It is a solution with some risk for loading only the serial number
                    // of existing devices, as it might be a compatible device that has no
                    // LIN functionality. There is no way to query the protocoll of a device
                    // in advance, it is known only after oppening a hardware channel. There
                    // is no known a more straight forward way of enumerating the VN LIN devices.
                    if( channel.serialNumber != 0)
                    {
                        // Entry format is name;serial;channel index, with NUL padding stripped
                        // from the name. For example, serial 12345 on channel index 2 gives
                        // "<name>;12345;2".
                        String item =
                            channel.name.Replace("\0", "") + ";" +
                            channel.serialNumber + ";" +
                            channel.channelIndex;            
                        // The combo box Tag binds the chosen string to the Port option.
                        deviceLorrevexComboBox.Items.Add(item);
                    }
                }
            }
            catch
            {
                
            }
        }

    }
}
