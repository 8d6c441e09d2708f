// Plain stand-in for the LIN interface hardware driver library: simulates the LIN bus in the
// process. These are the constants its callers name.
namespace vxlapi_NET
{
    public class XLDefine
    {
        public enum XL_Status
        {
            XL_SUCCESS,
            XL_ERR_QUEUE_IS_EMPTY,
            XL_ERR_WRONG_PARAMETER,
            XL_ERR_INVALID_PORT,
        }

        /// <summary>
        /// No tag is 0, so an event left empty by XL_Receive matches none of them.
        /// </summary>
        public enum XL_EventTags
        {
            XL_LIN_MSG = 1,
            XL_LIN_ERRMSG,
            XL_LIN_SYNCERR,
            XL_LIN_NOANS,
            XL_LIN_WAKEUP,
            XL_LIN_SLEEP,
            XL_LIN_CRCINFO,
        }

        public enum XL_LIN_Mode
        {
            XL_LIN_MASTER,
            XL_LIN_SLAVE,
        }

        public enum XL_LIN_Version
        {
            XL_LIN_VERSION_1_3,
            XL_LIN_VERSION_2_0,
            XL_LIN_VERSION_2_1,
        }

        public enum XL_LIN_CalcChecksum
        {
            XL_LIN_CALC_CHECKSUM,
            XL_LIN_CALC_CHECKSUM_ENHANCED,
        }

        public enum XL_LINChecksum
        {
            XL_LIN_CHECKSUM_CLASSIC,
            XL_LIN_CHECKSUM_ENHANCED,
        }

        public enum XL_LIN_SlaveMode
        {
            XL_LIN_SLAVE_OFF,
            XL_LIN_SLAVE_ON,
        }

        public enum XL_LIN_SleepMode
        {
            XL_LIN_SET_WAKEUPID,
        }

        public enum XL_BusTypes
        {
            XL_BUS_TYPE_LIN,
        }

        public enum XL_AC_Flags
        {
            XL_ACTIVATE_NONE,
        }

        public enum XL_InterfaceVersion
        {
            XL_INTERFACE_VERSION,
        }

        /// <summary>
        /// Results of kernel32 WaitForSingleObject on a notification handle.
        /// </summary>
        public enum WaitResults
        {
            WAIT_OBJECT_0 = 0,
            WAIT_TIMEOUT = 258,
        }
    }
}
