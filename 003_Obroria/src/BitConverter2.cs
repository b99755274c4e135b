namespace Obroria
{
    using System;

    /// <summary>Provides the ability to convert between bytes in different platforms using an ByteOrder.</summary>
    public class BitConverter2
    {
        #region Init

        /// <summary>Initializes a new instance of <see cref="BitConverter2"/> class using the system endian mode.</summary>
        public BitConverter2()
        {
            // This is the same test as SystemByteOrder.
            _order = BitConverter.IsLittleEndian ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
        }

        /// <summary>Initialises a new instance of <see cref="BitConverter2"/> using a specific ByteOrder.</summary>
        public BitConverter2(ByteOrder order)
        {
            // The order is not validated, and any value other than the system order causes
            // reversal.
            _order = order;
        }
        #endregion

        #region Public Properties

        /// <summary>Gets the byte order.</summary>
        public ByteOrder ByteOrder
        {
            get { return _order; }
            // The setter changes the order in place, which affects everyone that shares this
            // instance.
            set { _order = value; }
        }

        /// <summary>Gets the byte order used by the system (the system could also be configured to use an other Endian mode in the Bios for example).</summary>
        public static ByteOrder SystemByteOrder
        {
            // The value is read each time and reflects the running process.
            get { return BitConverter.IsLittleEndian ? ByteOrder.LittleEndian : ByteOrder.BigEndian; }
        }
        #endregion
        #region Convert to Bytes

        /// <summary>Returns the specified Boolean value as an array of bytes.</summary>
        /// <returns>>An array of bytes with length 1.</returns>
        public byte[] GetBytes(bool value)
        {
            // A single byte has no order, so no reversal is needed.
            return BitConverter.GetBytes(value);
        }

        /// <summary>Returns the specified char as an array of bytes with respect of the <see cref="ByteOrder"/>.</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(char value)
        {
            var b = BitConverter.GetBytes(value);
            // The bytes are reversed only when the target order differs from the machine's. For
            // example, 1 as a big-endian short on a little-endian machine becomes 00 01.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified short value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(short value)
        {
            var b = BitConverter.GetBytes(value);
            // Example: 0x0102 in the opposite order comes out as 02 01 reversed to 01 02.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified int value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(int value)
        {
            var b = BitConverter.GetBytes(value);
            // The int is reversed in the same way when the order differs.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified long value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(long value)
        {
            var b = BitConverter.GetBytes(value);
            // The long is reversed in the same way when the order differs.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified ushort value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(ushort value)
        {
            var b = BitConverter.GetBytes(value);
            // The ushort is reversed in the same way when the order differs.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified uint value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(uint value)
        {
            var b = BitConverter.GetBytes(value);
            // The uint is reversed in the same way when the order differs.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified ulong value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(ulong value)
        {
            var b = BitConverter.GetBytes(value);
            // The ulong is reversed in the same way when the order differs.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified float value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(float value)
        {
            var b = BitConverter.GetBytes(value);
            // The float is reversed whole, so the IEEE layout is not altered.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }

        /// <summary>Returns the specified double value as an array of bytes with respect of the ByteOrder</summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetBytes(double value)
        {
            var b = BitConverter.GetBytes(value);
            // The double is reversed whole in the same way.
            if (ByteOrder != SystemByteOrder) Array.Reverse(b);
            return b;
        }
        #endregion
        #region Convert from Bytes using the ByteOrder

        /// <summary>
        /// Returns a Boolean value converted from one byte at a specified
        /// position in a byte array.
        /// </summary>
        /// <returns>true if the byte at startIndex is nonzero; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public bool ToBoolean(byte[] value, int startIndex)
        {
            // A single byte has no order, as in GetBytes(bool).
            return BitConverter.ToBoolean(value, startIndex);
        }

        /// <summary>
        /// Returns a Unicode character converted from two bytes at a specified
        /// position in a byte array.
        /// </summary>
        /// <returns>A character formed by two bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public char ToChar(byte[] value, int startIndex)
        {
            // The copy is skipped when no reversal is needed.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToChar(value, startIndex);
            // The bytes are reversed in a copy so that the caller's array stays untouched.
            var b = new byte[2];
            // Array.Copy throws ArgumentException if fewer than 2 bytes remain at startIndex.
            Array.Copy(value, startIndex, b, 0, 2);
            Array.Reverse(b);
            return BitConverter.ToChar(b, 0);
        }

         /// <summary>
        /// Returns a two-byte signed integer converted from two bytes at a specified
        /// position in a byte array.
        /// </summary>
        /// <returns>A two-byte signed integer formed by two bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 1,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public short ToInt16(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToInt16(value, startIndex);
            var b = new byte[2];
            // Copying the 2 bytes keeps the input unchanged.
            Array.Copy(value, startIndex, b, 0, 2);
            Array.Reverse(b);
            return BitConverter.ToInt16(b, 0);
        }

        /// <summary>
        /// Converts four bytes at a specified position in a byte array to a 32-bit signed integer depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A 32-bit signed integer formed by four bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 3,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public int ToInt32(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToInt32(value, startIndex);
            var b = new byte[4];
            // Copying 4 bytes needs startIndex + 4 to be at most the length.
            Array.Copy(value, startIndex, b, 0, 4);
            Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        /// <summary>
        /// Converts eight bytes at a specified position in a byte array to a 64-bit signed integer depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A 64-bit signed integer formed by eight bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 7,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public long ToInt64(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToInt64(value, startIndex);
            var b = new byte[8];
            // Copying 8 bytes needs startIndex + 8 to be at most the length.
            Array.Copy(value, startIndex, b, 0, 8);
            Array.Reverse(b);
            return BitConverter.ToInt64(b, 0);
        }

        /// <summary>
        /// Returns a 16-bit unsigned integer converted from two bytes at a specified position in a byte array depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A 16-bit unsigned integer formed by two bytes beginning at <paramref name="startIndex"/>.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 1,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public ushort ToUInt16(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToUInt16(value, startIndex);
            var b = new byte[2];
            // The bytes are reversed in a copy, so the input is unchanged.
            Array.Copy(value, startIndex, b, 0, 2);
            Array.Reverse(b);
            return BitConverter.ToUInt16(b, 0);
        }

        /// <summary>
        /// Returns a 32-bit unsigned integer converted from four bytes at a specified position in a byte array depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A 32-bit unsigned integer formed by four bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 3,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public uint ToUInt32(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToUInt32(value, startIndex);
            var b = new byte[4];
            // The 4 bytes are copied before reversal.
            Array.Copy(value, startIndex, b, 0, 4);
            Array.Reverse(b);
            return BitConverter.ToUInt32(b, 0);
        }

        /// <summary>
        /// Returns a 64-bit unsigned integer converted from eight bytes at a specified position in a byte array depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A 64-bit unsigned integer formed by eight bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 7,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public ulong ToUInt64(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToUInt64(value, startIndex);
            var b = new byte[8];
            // The 8 bytes are copied before reversal.
            Array.Copy(value, startIndex, b, 0, 8);
            Array.Reverse(b);
            return BitConverter.ToUInt64(b, 0);
        }

        /// <summary>
        /// Returns a single-precision floating point number converted from four bytes at a specified position
        /// in a byte array depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A single-precision floating point number formed by four bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 3,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public float ToSingle(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToSingle(value, startIndex);
            var b = new byte[4];
            // The raw bytes are reversed before conversion, keeping the float's bits intact.
            Array.Copy(value, startIndex, b, 0, 4);
            Array.Reverse(b);
            return BitConverter.ToSingle(b, 0);
        }

        /// <summary>
        /// Returns a double-precision floating point number converted from eight bytes at a specified position
        /// in a byte array depending on the <see cref="ByteOrder"/>.
        /// </summary>
        /// <returns>A double-precision floating point number formed by eight bytes beginning at startIndex.</returns>
        /// <exception cref="System.ArgumentException">startIndex is greater than or equal to the length of value minus 7,
        /// and is less than or equal to the length of value minus 1.</exception>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero or greater than the length of value minus 1.</exception>
        public double ToDouble(byte[] value, int startIndex)
        {
            // In system order the bytes are converted directly.
            if (ByteOrder == SystemByteOrder) return BitConverter.ToDouble(value, startIndex);
            var b = new byte[8];
            // The raw bytes are reversed before conversion, keeping the double's bits intact.
            Array.Copy(value, startIndex, b, 0, 8);
            Array.Reverse(b);
            return BitConverter.ToDouble(b, 0);
        }
        #endregion

        /// <summary>
        /// Both constructors set the byte order, so it is never left at the enum's default.
        /// </summary>
        private ByteOrder _order;
    }
}
