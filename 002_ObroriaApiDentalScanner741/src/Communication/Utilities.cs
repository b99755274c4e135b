using System;
using System.Linq;
using System.Text;

namespace Obroria.Api.DentalScanner741.Communication
{
    internal static class Utilities
    {
        #region 16-bit methods

        /// <summary>
        /// Gets the higher byte of a 16-bit value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static byte HigherByte(UInt16 value)
        {
            // Dividing by 256 gives the upper 8 bits; for example, 0x1234 gives 0x12.
            return (byte)(value / 256);
        }

        /// <summary>
        /// Gets the lower byte of a 16-bit value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static byte LowerByte(UInt16 value)
        {
            return (byte)(value & 0xFF);
        }

        #endregion 16-bit methods

        #region Static methods

        /// <summary>
        /// Converts the hex string to byte array.
        /// </summary>
        /// <param name="hex">The hex.</param>
        public static byte[] HexStringToByteArray(string hex)
        {
            // The bytes may be separated by any of these characters; for example, "0x1A,0x2B"
            // gives 1A and 2B.
            char[] delimiterChars = { ' ', ',', ';', '.', ':', '\t' };

            // The "0X" prefix is removed everywhere after upper-casing, so "0x" and "0X" both
            // work.
            string[] hexArray = hex.ToUpper().Replace("0X", "").Split(delimiterChars);
            // The array has one slot per token. Empty tokens from repeated separators stay 0, so
            // "1A  2B" gives three bytes: 1A, 00, 2B.
            int count = hexArray.Count();
            byte[] byteArray = new byte[count];

            for (int index = 0; index < count; index++)
            {
                try
                {
                    if (hexArray[index] != string.Empty)
                    {
                        // A token that starts with a non-alphanumeric character, such as "-1",
                        // makes the whole result null.
                        if (!char.IsLetterOrDigit(hexArray[index], 0))
                        {
                            return null;
                        }
                        // A token outside 00 to FF, or one with non-hex letters, throws. The
                        // catches below turn that into null.
                        byteArray[index] = Convert.ToByte(hexArray[index], 16);
                    }
                }
                catch (ArgumentOutOfRangeException aore)
                {
                    Gurock.SmartInspect.SiAuto.Si.GetSession("TcpApi").LogException(aore);
                    return null;
                }
                catch (FormatException fe)
                {
                    Gurock.SmartInspect.SiAuto.Si.GetSession("TcpApi").LogException(fe);
                    return null;
                }
                catch (OverflowException oe)
                {
                    Gurock.SmartInspect.SiAuto.Si.GetSession("TcpApi").LogException(oe);
                    return null;
                }
            }
            return byteArray;
        }

        /// <summary>
        /// Converts a byte array to a human readable string
        /// </summary>
        /// <param name="data">The data.</param>
        public static string ByteArrayToHexString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // Each byte takes 3 characters, two hex digits and a space, so the result has a
            // trailing space; for example, {10, 255} gives "0A FF ".
            StringBuilder output = new StringBuilder(data.Length * 3);
            foreach (byte current in data)
            {
                // convert value to hex
                output.Append(Convert.ToString(current, 16).PadLeft(2, '0').PadRight(3, ' '));
            }
            return output.ToString().ToUpper();
        }

        /// <summary>
        /// Converts a byte array to 8-bit unsigned value.
        /// </summary>
        /// <param name="data">The data.</param>
        public static byte ByteArrayToUInt8(byte[] data)
        {
            return data[0];
        }

        /// <summary>
        /// Converts an array containing bytes to a single byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startidx">The startidx.</param>
        public static byte ToUInt8(this byte[] source, int startidx)
        {
            return source[startidx];
        }

        /// <summary>
        /// Converts a byte array of 2 to a ushort (Word) value.
        /// </summary>
        /// <param name="data">The data.</param>
        public static UInt16 ToUInt16(byte[] data)
        {
            byte[] val = new byte[2];
            Array.Copy(data, 0, val, 0, 2);
            // The source is big-endian. The bytes are reversed on little-endian hosts, so {0x12,
            // 0x34} gives 0x1234 on every platform.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(val);
            }
            UInt16 value = BitConverter.ToUInt16(val, 0);
            return value;
        }

        /// <summary>
        /// Converts an array containing two bytes to a ushort (Word) value.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startidx">The startidx.</param>
        public static UInt16 ToUInt16(this byte[] source, int startidx)
        {
            byte[] val = new byte[2];
            // Reads two bytes from startidx, so there must be at least startidx plus 2 bytes;
            // otherwise Array.Copy throws.
            Array.Copy(source, startidx, val, 0, 2);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(val);
            }
            UInt16 value = BitConverter.ToUInt16(val, 0);
            return value;
        }

        /// <summary>
        /// Converts a byte array of 4 to a 32-bit unsigned value.
        /// </summary>
        /// <param name="data">The data.</param>
        public static UInt32 ToUInt32(byte[] data)
        {
            byte[] temp = new byte[4];
            Array.Copy(data, 0, temp, 0, 4);
            // The value is read big-endian; {0, 0, 1, 0} gives 256.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(temp);
            }
            UInt32 value = BitConverter.ToUInt32(temp, 0);
            return value;
        }

        /// <summary>
        /// Converts an array containing four bytes to a 32-bit unsigned integer.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startidx">The startidx.</param>
        public static UInt32 ToUInt32(this byte[] source, int startidx)
        {
            byte[] temp = new byte[4];
            Array.Copy(source, startidx, temp, 0, 4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(temp);
            }
            UInt32 value = BitConverter.ToUInt32(temp, 0);
            return value;
        }

        /// <summary>
        /// Converts 4 byte array to a float value.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startidx">The startidx.</param>
        public static float ToFloat(byte[] source, int startidx)
        {
            byte[] temp = new byte[4];
            Array.Copy(source, startidx, temp, 0, 4);
            // The float is read as IEEE 754 big-endian bytes.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(temp);
            }
            // BitConverter.ToSingle does not throw these exceptions for a 4-byte array, so the
            // fallback returns below are not reached for valid input.
            try
            {
                float value = BitConverter.ToSingle(temp, 0);
                return value;
            }
            catch (FormatException fe)
            {
                Gurock.SmartInspect.SiAuto.Si.GetSession("TcpApi").LogException(fe);
            }
            catch (OverflowException oe)
            {
                Gurock.SmartInspect.SiAuto.Si.GetSession("TcpApi").LogException(oe);
                return 999999.0f;
            }
            return 0.0f;
        }

        #endregion Static methods
    }
}
