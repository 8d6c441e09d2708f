/*
 * Holds the identifiers of one device, set once in the constructor; the private setters are not
 * used anywhere else in the class.
 */
namespace LORREVEX.Framework.Hardware
{
    /// <summary>
    /// One FTDI device as FtdiHardware.GetDeviceList reports it.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string type, uint id, string serialNumber, string description)
        {
            Type = type;
            ID = id;
            SerialNumber = serialNumber;
            Description = description;
        }

        public string Type { get; private set; }
        public uint ID { get; private set; }
        public string SerialNumber { get; private set; }
        public string Description { get; private set; }
    }
}
