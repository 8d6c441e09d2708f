/*
 * Checks each checksum class from the tools namespace against fixed results for the nine ASCII
 * digits. A change to a polynomial, initial value or bit order then shows up as a failed equality.
 */
using System.Text;
using LORREVEX.Framework.Tools;
using Xunit;

namespace Lin.Tests
{
    public class CrcTests
    {
        /// <summary>
        /// ASCII gives one byte per digit, nine bytes in all, which the three CRC tests share.
        /// </summary>
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crc16_GivesArcCheckValue()
        {
            Assert.Equal(0xBB3D, new Crc16().ComputeChecksum(Check));
        }

        [Fact]
        public void Crc16Ccitt_GivesCheckValuesForEachInitialValue()
        {
            Assert.Equal(0x31C3, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksum(Check));
            Assert.Equal(0x29B1, new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksum(Check));
            Assert.Equal(0xE5CC, new Crc16Ccitt(InitialCrcValue.NonZero2).ComputeChecksum(Check));
        }

        [Fact]
        public void Crc8_GivesPolynomial2FCheckValue()
        {
            Assert.Equal(0x3E, new Crc8(0).ComputeChecksum(Check));
        }

        [Fact]
        public void Md5_GivesKnownHash()
        {
            Assert.Equal("25F9E794323B453885F5181F1B624D0B", Md5.CalculateMd5Hash("123456789"));
        }
    }
}
