/*
 * Holds the settings of one I2C line: port count, four device addresses, device type, an active
 * flag and nested line, digital IO, power supply and EEPROM options. Each default lives in one
 * constant that both the constructor and the matching DefaultValue attribute use, so changing a
 * constant moves both together.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
    [System.Serializable]
    public class I2CLineOptions : CardParameter
    {
        #region Constants
        private const int NumberPortsDefault = 1;
        private const int I2CAddressDefault = 0;
        /// <summary>
        /// The four addresses default to 0, 1, 2 and 3, so a fresh line starts with distinct
        /// addresses.
        /// </summary>
        private const int I2CAddress2Default = 1;
        private const int I2CAddress3Default = 2;
        private const int I2CAddress4Default = 3;
        private const string DeviceTypeDefault = "";
        private const bool ActiveDefault = false;
        #endregion

        /// <summary>
        /// Property initializers run before this body, so LineOptions and
        /// PowerSupplySettingsOptions end up non-null despite their null initializers below;
        /// DigitalIOOptions, PowerSupplyMeasurementOptions and EEPROMOptions stay null until
        /// assigned.
        /// </summary>
        public I2CLineOptions()
        {
            LineOptions = new LineOptions();
            NumberPorts = NumberPortsDefault;
            I2CAddress = I2CAddressDefault;
            I2CAddress2 = I2CAddress2Default;
            I2CAddress3 = I2CAddress3Default;
            I2CAddress4 = I2CAddress4Default;

            DeviceType = DeviceTypeDefault;
            Active = ActiveDefault;
            PowerSupplySettingsOptions = new PowerSupplySettingsOptions();
        }

        [DefaultValue(NumberPortsDefault)]
        public int NumberPorts { get; set; }

        [DefaultValue(I2CAddressDefault)]
        public int I2CAddress { get; set; }

        [DefaultValue(I2CAddress2Default)]
        public int I2CAddress2 { get; set; }

        [DefaultValue(I2CAddress3Default)]
        public int I2CAddress3 { get; set; }

        [DefaultValue(I2CAddress4Default)]
        public int I2CAddress4 { get; set; }

        [DefaultValue(DeviceTypeDefault)]
        public string DeviceType { get; set; }

        [DefaultValue(ActiveDefault)]
        public bool Active { get; set; }

        public LineOptions LineOptions { get; set; } = null;
        public I2CDigitalIOOptions DigitalIOOptions { get; set; } = null;
        public PowerSupplySettingsOptions PowerSupplySettingsOptions { get; set; } = null;
        public PowerSupplyMeasurementOptions PowerSupplyMeasurementOptions { get; set; } = null;

        public LineOptions EEPROMOptions { get; set; } = null;
    }
}
