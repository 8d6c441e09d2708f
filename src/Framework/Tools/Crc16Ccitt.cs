/*
 * Computes a 16-bit CRC most-significant bit first, with a left-shifting register whose start
 * value is given to the constructor. The constructor fills the 256-entry table, which
 * ComputeChecksum then reads once per data byte.
 */
namespace LORREVEX.Framework.Tools
{
    using System;

    public class Crc16Ccitt
    {
        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            for (int i = 0; i < this.table.Length; i++)
            {
                ushort crc = 0;
                // The index sits in the top byte so the loop can test bit 15; for i = 1 the set
                // bit reaches 0x8000 only on the eighth step, so table[1] is 0x1021.
                ushort value = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    if (((crc ^ value) & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ poly);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                    value = (ushort)(value << 1);
                }
                this.table[i] = crc;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; i++)
            {
                // The register's high byte mixed with the data byte gives an index of 0 to 255; an
                // empty array returns the start value unchanged.
                int index = (crc >> 8) ^ (0xff & bytes[i]);
                crc = (ushort)((crc << 8) ^ this.table[index]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = this.ComputeChecksum(bytes);
            return BitConverter.GetBytes(crc);
        }

        private const ushort poly = 0x1021;
        private ushort[] table = new ushort[0x100];
        private ushort initialValue = 0;
    }
}
