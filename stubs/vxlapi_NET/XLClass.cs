// Plain stand-in for the LIN interface hardware driver library: simulates the LIN bus in the
// process. These are the structures its callers read and fill.
namespace vxlapi_NET
{
    public class XLClass
    {
        public struct xl_channel_config
        {
            public string name;
            public byte hwType;
            public byte hwIndex;
            public byte hwChannel;
            public byte channelIndex;
            public uint serialNumber;
            public XLDefine.XL_InterfaceVersion interfaceVersion;
        }

        public struct xl_driver_config
        {
            public xl_channel_config[] channel;
        }

        public struct xl_linStatPar
        {
            public XLDefine.XL_LIN_Mode LINMode;
            public int baudrate;
            public XLDefine.XL_LIN_Version LINVersion;
        }

        /// <summary>
        /// A frame seen on the bus: the unprotected id, dlc valid bytes of data and the checksum byte.
        /// </summary>
        public struct xl_lin_msg
        {
            public byte id;
            public byte dlc;
            public byte[] data;
            public byte crc;
        }

        public struct xl_lin_no_ans
        {
            public byte id;
        }

        /// <summary>
        /// The checksum model of the frame in linMsg.
        /// </summary>
        public struct xl_lin_crc_info
        {
            public XLDefine.XL_LINChecksum flags;
        }

        public struct xl_lin_msg_api
        {
            public xl_lin_msg linMsg;
            public xl_lin_no_ans linNoAns;
            public xl_lin_crc_info linCRCinfo;
        }

        public struct xl_tag_data
        {
            public xl_lin_msg_api linMsgApi;
        }

        public struct xl_event
        {
            public XLDefine.XL_EventTags tag;
            public xl_tag_data tagData;
        }
    }
}
