using System;
using System.Collections.Generic;



namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// DisplayImage command with subcommand 16. It shows the page with the given id.
	/// </summary>
	internal class DisplayImageTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		/// <summary>
		/// dufte nicht überschritten werden (255 - 6[Standby, Light, Sleep, Shutdown, Red (Alarm), Yellow])
		/// </summary>
		private const ushort MaximalAllowedPageId = 255-6;

		private ushort _page;

		#region properties

		public ushort Page 
		{ 
			get { return _page; }
			set 
			{
				if (value > MaximalAllowedPageId)
				{
					throw new ArgumentOutOfRangeException("value", "only values between 0 and " + MaximalAllowedPageId + " are allowed");
				}
				_page = value;
			}
		}
		#endregion

		public override int SendTimeout
		{
			// Timeouts are longer than usual because showing a page can take a long time on the
			// device.
			get { return 20000; }
		}

		public override int ReceiveTimeout
		{
			get { return 65000; }
		}

		public DisplayImageTelegram(int page)
			: base(DentalScannerCommand.DisplayImage, 16)
		{
			// The int is cast before the range check, so a negative page wraps to a large value
			// and then fails the check.
			Page = (ushort)page;
		}

		public DisplayImageTelegram()
			: this(0)
		{
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			Enqueue(data, Page); // USHORT
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			// Both bytes written by Serialize are read, in the same order.
			Page = DequeueUInt16(data); //USHORT
		}
	}
}
