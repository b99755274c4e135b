namespace Obroria.IO
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads primitive data types as binary values in a specific byte order and by using UTF-8 encoding.
    /// </summary>
    public class BinaryReader2 : BinaryReader
    {
        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryReader2"/> class based on the supplied stream and using UTF-8 encoding.
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="System.ArgumentException">The stream does not support reading, is null,
        /// or is already closed.</exception>
        /// <exception cref="System.IO.FileNotFoundException">The file cannot be found.</exception>
        /// <exception cref="System.UnauthorizedAccessException">Write access is specified for a read-only file.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid, such as being on an
        /// unmapped drive.</exception>
        public BinaryReader2(Stream input)
            : base(input)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryReader2"/> class based on the supplied stream and a specific character encoding.
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="System.ArgumentException">The stream does not support reading, is null, or is already closed. </exception>
        /// <exception cref="System.IO.FileNotFoundException">The file cannot be found. </exception>
        /// <exception cref="System.UnauthorizedAccessException">Write access is specified for a read-only file. </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid, such as being on an unmapped drive. </exception>
        public BinaryReader2(Stream input, Encoding encoding)
            : base(input, encoding)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryReader2"/> class based on the supplied stream using a specified byte order and UTF-8 encoding.
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="System.ArgumentException">The stream does not support reading, is null,
        /// or is already closed.</exception>
        /// <exception cref="System.IO.FileNotFoundException">The file cannot be found.</exception>
        /// <exception cref="System.UnauthorizedAccessException">Write access is specified for a read-only file.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid, such as being on an
        /// unmapped drive.</exception>
        public BinaryReader2(Stream input, ByteOrder byteOrder)
            : base(input)

        {
            // If byteOrder equals the system order, the setter returns early. The field
            // initializer has already built a converter for that case.
            ByteOrder = byteOrder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryReader2"/> class based on the supplied stream using a specified byte order and
        /// a specific character encoding.
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        /// <exception cref="System.ArgumentException">The stream does not support reading, is null, or is already closed. </exception>
        /// <exception cref="System.IO.FileNotFoundException">The file cannot be found. </exception>
        /// <exception cref="System.UnauthorizedAccessException">Write access is specified for a read-only file. </exception>
        /// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid, such as being on an unmapped drive. </exception>
        public BinaryReader2(Stream input, ByteOrder byteOrder, Encoding encoding)
            : base(input, encoding)
        {
            // The encoding applies only to string reads. Number reads go through the byte-order
            // converter.
            ByteOrder = byteOrder;
        }
        #endregion
        #region Public Properties


        /// <summary>
        /// Gets or sets the byte order.
        /// </summary>
        public ByteOrder ByteOrder
        {
            get { return _order; }
            set
            {
                // A converter is rebuilt only when the value actually changes.
                if (_order == value) return;

                _order = value;
                // A new converter is made, so any converter already handed out by BitConverter
                // keeps the old order.
                _converter = new BitConverter2(value);
            }
        }
        #endregion
        #region Protected Propterties

        /// <summary>
        /// Gets the converter used by the BinaryReader to give the proper ByteOrder.
        /// </summary>
        protected BitConverter2 BitConverter
        {
            // The property name hides System.BitConverter inside this class, so the read methods
            // below use this converter.
            get { return _converter; }
        }
        #endregion
        #region BinaryReader overrides

        #region BinaryReader unimplemented methods

        /// <summary>
        /// Withdraws a two-byte unsigned char from the stream and advances the position within the stream by two bytes.
        /// Since the C# char is not compatible with the C char, this method is not implemented and should not be used
        /// </summary>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override char ReadChar()
        {
            // ReadChar always throws.
            throw new System.NotImplementedException();
        }
        #endregion

        #region BinaryReader Methods that depend on byte order

        /// <summary>
        /// Withdraws a two-byte signed integer from the stream and advances the position within the
        /// stream by two bytes according to the specified byte order.
        /// </summary>
        /// <returns>A two-byte signed integer read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override short ReadInt16()
        {
            // ReadBytes returns fewer bytes at the end of the stream. The conversion then throws
            // ArgumentException instead of EndOfStreamException.
            byte[] bytes = base.ReadBytes(2);
            // With the opposite byte order, the bytes 01 02 become 0x0102 in big-endian. In
            // little-endian they are 0x0201.
            return BitConverter.ToInt16(bytes, 0);
        }

        /// <summary>
        /// Withdraws a four-byte signed integer from the stream and advances the position within the
        /// stream by four bytes dependent on the specified byte order. .
        /// </summary>
        /// <returns>A four-byte signed integer read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override int ReadInt32()
        {
            // The conversion relies on reading exactly 4 bytes. Fewer bytes throw during
            // conversion.
            byte[] bytes = base.ReadBytes(4);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Withdraws an eight-byte signed integer from the stream and advances the position
        /// within the stream by eight bytes according to the specified byte order.
        /// </summary>
        /// <returns>An eight-byte signed integer read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override long ReadInt64()
        {
            // The conversion relies on reading exactly 8 bytes.
            byte[] bytes = base.ReadBytes(8);
            return BitConverter.ToInt64(bytes, 0);
        }


        /// <summary>
        /// Withdraws a two-byte unsigned integer from the stream and advances the position
        /// within the stream by two bytes according to the specified byte order.
        /// </summary>
        /// <returns>A two-byte unsigned integer read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override ushort ReadUInt16()
        {
            // Reading 2 bytes and converting them follows the same end-of-stream rule as
            // ReadInt16.
            byte[] bytes = base.ReadBytes(2);
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Withdraws a four-byte unsigned integer from the stream and advances the position
        /// within the stream by four bytes according to the specified byte order.
        /// </summary>
        /// <returns>A four-byte unsigned integer read from the current stream in the specified byte order.</returns>
        /// /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override uint ReadUInt32()
        {
            // The conversion relies on reading exactly 4 bytes.
            byte[] bytes = base.ReadBytes(4);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Withdraws an eight-byte unsigned integer from the stream and advances the position within
        /// the stream by eight bytes according to the specified byte order.
        /// </summary>
        /// <returns>An eight-byte unsigned integer read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override ulong ReadUInt64()
        {
            // The conversion relies on reading exactly 8 bytes.
            byte[] bytes = base.ReadBytes(8);
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Withdraws a four-byte floating point value from the stream and advances the position
        /// within the stream by four bytes according to the specified byte order.
        /// </summary>
        /// <returns>A four-byte floating point value read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override float ReadSingle()
        {
            // The float is reversed as raw bytes, so the IEEE bit pattern stays intact.
            byte[] bytes = base.ReadBytes(4);
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Withdraws an eight-byte floating point value from the stream and advances the position within
        /// the stream by eight bytes according to the specified byte order.
        /// </summary>
        /// <returns>An eight-byte floating point value read from the current stream in the specified byte order.</returns>
        /// <exception cref="System.IO.IOException">An I/O error occurs. </exception>
        public override double ReadDouble()
        {
            // The double is reversed as raw bytes in the same way.
            byte[] bytes = base.ReadBytes(8);
            return BitConverter.ToDouble(bytes, 0);
        }
        #endregion
        #endregion

        #region Private Members

        /// <summary>
        /// Both fields start in the system order, so readers built without a byte order behave like
        /// BinaryReader.
        /// </summary>
        ByteOrder _order = BitConverter2.SystemByteOrder;
        /// <summary>
        /// This default converter must match _order, or the early return in the setter would leave
        /// them inconsistent.
        /// </summary>
        BitConverter2 _converter = new BitConverter2();
        #endregion
    }
}
