using System;
using System.Collections.Generic;
using System.Text;



namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 Parameters: 
		 Byte No.   Parameter       Value 
		 0          Telegram Type   0x02 (00000010b) 
		 1          Command-code    0x07 (00000111b) 
		 2          Namelength      0x xxx 
		 3          Name 
		 .. 
	 Success:
		Byte No.    Parameter       Value 
		0           Telegram Type   0x02 
		1           Command-code    0x07 
		2           Error-code      0x xxx 
		3
	 */
	internal class SetClientNameTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		/// <summary>
		/// Counted in characters. Encoded as UTF-16, a name becomes twice as many bytes.
		/// </summary>
		public const int MaxNameLength = 32;

		private string _name;     
		public SetClientNameTelegram() : this(null)
		{

		}

		public SetClientNameTelegram(string name)
			: base(DentalScannerCommand.SetClientName)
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
				if (value != null && value.Length > MaxNameLength)
				{
					throw new ArgumentException("Length limitation exceeded.");
				}
				// Null is stored as an empty string, so SerializeCore always has a string to
				// encode.
				_name = value ?? "";
			}
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			var clientNameBytes = Encoding.Unicode.GetBytes(Name);

			// The length prefix is the UTF-16 byte count, which is 64 for a 32-character name.
			Enqueue(data, (byte)clientNameBytes.Length);
			foreach (var nameByte in clientNameBytes)
			{
				Enqueue(data, nameByte);
			}
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			int nameLength = DequeueByte(data); //Namelength
			// Only the announced bytes are decoded, and the trailing terminator is dropped.
			Name = Encoding.Unicode.GetString(data.ToArray(), 0, Math.Min(nameLength, data.Count)).TrimEnd('\0');
		}
	}
}
