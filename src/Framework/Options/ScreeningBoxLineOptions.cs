/*
 * Holds the settings of one screening box line: its screening box address, device type, active
 * flag and bus address, plus one slot for each kind of channel options. Defaults come from private
 * constants that both the constructor and the DefaultValue attributes use, so each default is
 * stated once.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
    [System.Serializable]
    public class ScreeningBoxLineOptions : CardParameter
    {
        private const int ScreeningBoxAddressDefault = 0;
        private const string DeviceTypeDefault = "";
        private const bool ActiveDefault = false;
        private const int LorrevexBusAddressDefault = 0;

        /// <summary>
        /// Property initializers run before this body, so LineOptions ends non-null despite its
        /// null initializer, while every channel option property and I2CBaseOptions stays null
        /// until something assigns it.
        /// </summary>
        public ScreeningBoxLineOptions()
        {
            LineOptions = new LineOptions();
            ScreeningBoxAddress = ScreeningBoxAddressDefault;

            DeviceType = DeviceTypeDefault;
            Active = ActiveDefault;
            LorrevexBusAddress = LorrevexBusAddressDefault;
        }

        #region Properties
        [DefaultValue(ScreeningBoxAddressDefault)]
        public int ScreeningBoxAddress { get; set; }

        [DefaultValue(DeviceTypeDefault)]
        public string DeviceType { get; set; }

        [DefaultValue(ActiveDefault)]
        public bool Active { get; set; }

        [DefaultValue(LorrevexBusAddressDefault)]
        public int LorrevexBusAddress { get; set; }

        /// <summary>
        /// These slots are independent of one another; any of them may be null, so code reading one
        /// has to handle null.
        /// </summary>
        public ScreeningBoxDigitalInputOptions DigitalInputOptions { get; set; } = null;
        public ScreeningBoxDigitalOutputOptions DigitalOutputOptions { get; set; } = null;
        public ScreeningBoxAnalogInputOptions AnalogInputOptions { get; set; } = null;
        public ScreeningBoxAudioInputOptions AudioInputOptions { get; set; } = null;
        public ScreeningBoxCurrentSenseOptions CurrentSenseOptions { get; set; } = null;
        public ScreeningBoxAnalogOutputOptions AnalogOutputOptions { get; set; } = null;
        public ScreeningBoxTempSensorOptions TempSensorOptions { get; set; } = null;
        public ScreeningBoxCanHighSpeedOptions CanHighSpeedOptions { get; set; } = null;
        public ScreeningBoxCanLowSpeedOptions CanLowSpeedOptions { get; set; } = null;
        public ScreeningBoxLinOptions LinOptions { get; set; } = null;
        public ScreeningBoxRs232DutOptions Rs232DutOptions { get; set; } = null;
        public ScreeningBoxRs485Options Rs485Options { get; set; } = null;
        public ScreeningBoxI2COptions I2COptions { get; set; } = null;
        public LineOptions LineOptions { get; set; } = null;
        public I2CBaseOptions I2CBaseOptions { get; set; } = null;
        #endregion
    }
}
