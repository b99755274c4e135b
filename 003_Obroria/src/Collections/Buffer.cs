using System;
using System.Collections.Generic;

namespace Obroria.Collections
{
    public static class Buffer
    {
        /// <summary>
        /// Gets the int16.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="byteOrder">The byte order.</param>
        public static Int16 GetInt16(IList<Byte> buffer, Int32 index, ByteOrder byteOrder)
        {
            switch (byteOrder)
            {
                // Little-endian puts the low byte at index. For example, bytes 0x34,0x12 give
                // 0x1234.
                case ByteOrder.LittleEndian:
                    // Both index and index + 1 must lie inside the buffer. A high byte of 0x80 or
                    // more produces a negative Int16.
                    return (Int16) (buffer[index + 1] << 8 | buffer[index]);

                // Any value other than LittleEndian is read as big-endian. For example, bytes
                // 0x12,0x34 give 0x1234.
                default:
                case ByteOrder.BigEndian:
                    return (Int16) (buffer[index] << 8 | buffer[index + 1]);
            }
        }

        /// <summary>
        /// Gets the u int16.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="byteOrder">The byte order.</param>
        public static UInt16 GetUInt16(IList<Byte> buffer, Int32 index, ByteOrder byteOrder)
        {
            switch (byteOrder)
            {
                case ByteOrder.LittleEndian:
                    return (UInt16)(buffer[index + 1] << 8 | buffer[index]);

                default:
                case ByteOrder.BigEndian:
                    return (UInt16)(buffer[index] << 8 | buffer[index + 1]);
            }
        }

        /// <summary>
        /// Gets the u int16.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <param name="byteOrder">The byte order.</param>
        public static UInt16[] GetUInt16(IList<Byte> buffer, Int32 index, Int32 count, ByteOrder byteOrder)
        {
            // This reads count * 2 consecutive bytes starting at index. For example, index 4 and
            // count 3 read bytes 4 through 9.
            var value = new UInt16[count];
            
            for (int i = 0; i < count; i++)
                value[i] = GetUInt16(buffer, index + i * 2, byteOrder);

            return value;
        }

        /// <summary>
        /// Gets the int32.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="byteOrder">The byte order.</param>
        public static Int32 GetInt32(IList<Byte> buffer, Int32 index, ByteOrder byteOrder)
        {
            switch (byteOrder)
            {
                case ByteOrder.LittleEndian:
                    // The bytes are combined in int arithmetic, so a top byte of 0x80 or more
                    // yields a negative Int32.
                    return (buffer[index + 3] << 24 | buffer[index + 2] << 16 | buffer[index + 1] << 8 | buffer[index]);

                default:
                case ByteOrder.BigEndian:
                    return (buffer[index] << 24 | buffer[index + 1] << 16 | buffer[index + 2] << 8 | buffer[index + 3]);
            }
        }
    }
}
