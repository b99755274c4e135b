using System;
using System.IO;
using System.Text;

namespace Obroria.IO
{
	/// <summary>
	/// Writes multi-byte numbers in the chosen ByteOrder through a BitConverter2; writes not
	/// overridden here keep the base BinaryWriter behavior.
	/// </summary>
	public class BinaryWriter2 : BinaryWriter
	{
		/// <summary>
		/// Starts in the machine's byte order, so constructors without a byteOrder argument behave
		/// like a plain BinaryWriter.
		/// </summary>
		private ByteOrder _order = BitConverter2.SystemByteOrder;
		private BitConverter2 _converter = new BitConverter2();

		#region Constructors

		public BinaryWriter2() : base()	{ }

		public BinaryWriter2(Stream output) : base(output) { }

		public BinaryWriter2(Stream output, Encoding encoding) : base(output, encoding) { }

		public BinaryWriter2(Stream output, ByteOrder byteOrder)
			: base(output)
		{
			this.ByteOrder = byteOrder;
		}

		public BinaryWriter2(Stream output, ByteOrder byteOrder, Encoding encoding)
			: base(output, encoding)
		{
			this.ByteOrder = byteOrder;
		}

		#endregion

		#region Properties

		public ByteOrder ByteOrder
		{
			get { return _order; }
			set
			{
				// Setting the current order keeps the existing converter; any change replaces it,
				// so later writes use the new order.
				if (_order == value) return;
				else
				{
					_order = value;
					_converter = new BitConverter2(value);
				}
			}
		}

		protected BitConverter2 BitConverter
		{
			get { return _converter; }
		}

		#endregion

		#region Int16

		public override void Write(short value)
		{
			// BitConverter here is the protected BitConverter2 property, not System.BitConverter;
			// the base Write(byte[]) emits its bytes as given.
			Write(BitConverter.GetBytes(value));
		}

		public override void Write(int value)
		{
			Write(BitConverter.GetBytes(value));
		}

		public override void Write(long value)
		{
			Write(BitConverter.GetBytes(value));
		}

		public override void Write(ushort value)
		{
			Write(BitConverter.GetBytes(value));
		}

		public override void Write(uint value)
		{
			Write(BitConverter.GetBytes(value));
		}

		public override void Write(ulong value)
		{
			Write(BitConverter.GetBytes(value));
		}

		#endregion

		#region Float/Double

		public override void Write(float value)
		{
			Write(BitConverter.GetBytes(value));
		}

		public override void Write(double value)
		{
			Write(BitConverter.GetBytes(value));
		}

		#endregion
	}
}
