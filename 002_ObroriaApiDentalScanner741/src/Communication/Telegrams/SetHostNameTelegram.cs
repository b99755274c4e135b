using System;
using System.Collections.Generic;
using System.Text;




namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 Parameters:
		 Byte No.    Parameter           Value 
		 0           Telegram Type       0x02 (00000010b) 
		 1           Command-code        0x05 (00000101b) 
		 2           Namelength          0x xxx 
		 3           Name 
		 .. 
		
	Success: 
		Byte No.    Parameter           Value 
		0           Telegram Type       0x02 
		1           Command-code        0x05 
		2           Error-code          0x00 
		3
	 */
	internal class SetHostNameTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		/// <summary>
		/// 64 characters encode to 128 bytes in UTF-16, which still fits in the 1-byte length
		/// prefix.
		/// </summary>
		public const int MaxNameLength = 64;

		private string _name;
		public SetHostNameTelegram() : this("")
		{

		}

		public SetHostNameTelegram(string name)
			: base(DentalScannerCommand.SetHostName)
		{
			Name = name;
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Null is rejected here, unlike SetClientNameTelegram, which turns null into an
				// empty string.
				if (value == null || value.Length > MaxNameLength)
				{
					throw new ArgumentException("Length limitation exceeded.");
				}
				_name = value;
			}
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			var clientNameBytes = Encoding.Unicode.GetBytes(Name);

			Enqueue(data, (byte)clientNameBytes.Length);   // UCHAR Namelength    
			foreach (var nameByte in clientNameBytes)
			{
				Enqueue(data, nameByte);
			}
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			int nameLength = DequeueByte(data);   // UCHAR Namelength	- value includes '\0'
			// Only the announced bytes are decoded, and the trailing terminator is dropped.
			var nameBytes = new byte[Math.Min(nameLength, data.Count)];
			for (int i = 0; i < nameBytes.Length; i++)
			{
				nameBytes[i] = data.Dequeue();
			}
			Name = Encoding.Unicode.GetString(nameBytes).TrimEnd('\0');
		}
	}
}
