/*
 * Computes a 16-bit CRC over a byte array using a 256-entry table that the constructor fills once.
 * Bits are processed least-significant first in a right-shifting register that starts at zero, and
 * the result comes back as a number or as its two bytes.
 */
namespace LORREVEX.Framework.Tools
{
    using System;

    public class Crc16
    {
        public Crc16()
        {
            ushort index;
            // Each entry is the register after eight shifts of its index alone; for index 1 every
            // step feeds back, giving 0xc0c1.
            for (index = 0; index < this.table.Length; index = (ushort)(index + 1))
            {
                ushort crc = 0;
                ushort value = index;
                for (byte i = 0; i < 8; i = (byte)(i + 1))
                {
                    if (((crc ^ value) & 1) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ polynomial);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }
                    value = (ushort)(value >> 1);
                }
                this.table[index] = crc;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                // The register's low byte mixed with the data byte picks the entry while the rest
                // shifts down eight bits; an empty array returns 0.
                byte index = (byte) (crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ this.table[index]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = this.ComputeChecksum(bytes);
            return BitConverter.GetBytes(crc);
        }

        private const ushort polynomial = 0xa001;
        private ushort[] table = new ushort[0x100];
    }
}
