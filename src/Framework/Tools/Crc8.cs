/*
 * Computes an 8-bit CRC most-significant bit first, from a table built in the constructor and a
 * start byte supplied by the caller; each data byte replaces the register with one table lookup.
 */
namespace LORREVEX.Framework.Tools
{
    using System;

    public class Crc8
    {

        public Crc8(byte initialValue)
        {
            this.initialValue = initialValue;
            for (int i = 0; i < this.table.Length; i++)
            {
                // The register is a ushort, so shifted-out bits pile up above bit 7, but only 0x80
                // is tested and the cast to byte drops them; index 1 ends as 0x2f.
                ushort crc = (ushort)i;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ poly);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
                this.table[i] = (byte)crc;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            byte crc = this.initialValue;
            for (int i = 0; i < bytes.Length; i++)
            {
                crc = this.table[crc ^ (0xff & bytes[i])];
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // The byte result is widened to ushort, so the array holds two bytes in the machine's
            // byte order.
            ushort crc = this.ComputeChecksum(bytes);
            return BitConverter.GetBytes(crc);
        }

        private const byte poly = 0x2f;
        private byte[] table = new byte[0x100];
        private byte initialValue = 0;
    }
}
