/*
 * Sends new network settings with the SetNetworkSettings command and no subcommand. After the
 * command byte come the IP address, subnet mask and gateway, then the port as one 16-bit value.
 * DeserializeCore reads them in the same order, so both methods must change together when a field
 * is added.
 */
using System.Collections.Generic;
using System.Net;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class SetNetworkParametersTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        public SetNetworkParametersTelegram(IPAddress address, IPAddress mask, IPAddress gateway, ushort port) : base(DentalScannerCommand.SetNetworkSettings)
        {
            this.IpAddress = address;
            this.SubNetMask = mask;
            this.Gateway = gateway;
            this.Port = port;
        }

        public IPAddress IpAddress { get; set; }
        public IPAddress SubNetMask { get; set; }
        public IPAddress Gateway { get; set; }
        public ushort Port { get; set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            // The three addresses share one encoding, so only their order tells them apart.
            this.Enqueue(data, this.IpAddress);
            this.Enqueue(data, this.SubNetMask);
            this.Enqueue(data, this.Gateway);
            this.Enqueue(data, this.Port);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.IpAddress = this.DequeueIPAddress(data);
            this.SubNetMask = this.DequeueIPAddress(data);
            this.Gateway = this.DequeueIPAddress(data);
            this.Port = this.DequeueUInt16(data);
        }
    }
}
