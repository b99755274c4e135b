/*
 * Computes a 16-bit CRC with a 256-entry lookup table built once per instance, starting each
 * checksum from the chosen initial value.
 */
using System;

namespace Obroria
{
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort initialValue;
        ushort[] table = new ushort[256];

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;

            ushort temp, a;

            // Each table entry is the register after the byte i, placed in the high 8 bits, is
            // shifted through eight steps, with poly XORed in whenever the top bit shifts out.
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }

                table[i] = temp;
            }
        }

        /// <summary>
        /// Computes the checksum.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;

            for (int i = 0; i < bytes.Length; ++i)
            {
                // Processes one byte per step, most significant bit first. The high byte of crc
                // XORed with the input byte picks the table entry, and the ushort cast drops bits
                // shifted past 16. An empty array returns the initial value.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }

            return crc;
        }

        /// <param name="bytes"></param>
        /// <returns>Checksum bytes in the machine's byte order.</returns>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort checksum = this.ComputeChecksum(bytes);

            return BitConverter.GetBytes(checksum);
        }
    }
}
