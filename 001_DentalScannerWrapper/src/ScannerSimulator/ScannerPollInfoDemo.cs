using System.Drawing;
using System.Net;
using Obroria.Api.DentalScanner741;

namespace ScannerSimulator
{
    partial class DentalScanner
    {
        /// <summary>
        /// The poll info the simulator reports, read from its current values when PollInfo is
        /// asked: the host is connected while the device is selected, the host is this PC (so the
        /// wrapper finds its own lock), and the image and key state are the simulator's. Values the
        /// simulator does not model are 0.
        /// </summary>
        public class ScannerPollInfoDemo : IScannerPollInfo
        {
            private readonly DentalScanner _scanner;

            public ScannerPollInfoDemo(DentalScanner scanner)
            {
                _scanner = scanner;
            }

            public int ImagingPlateType
            {
                get { return _scanner.ImagePlateType; }
            }

            public Size ImagingPlateSize
            {
                get { return Size.Empty; }
            }

            public int ErrorSource
            {
                get { return 0; }
            }

            public int ErrorReason
            {
                get { return 0; }
            }

            public int Hv
            {
                get { return 0; }
            }

            public bool HostConnected
            {
                get { return _scanner.IsConnected; }
            }

            public IPAddress HostIp
            {
                get { return _scanner._HostIPAddress; }
            }

            public ushort Resolution
            {
                get { return (ushort)_scanner.Resolution; }
            }

            public int ScanCount
            {
                get { return _scanner.Info.ScanCounter; }
            }

            public ushort KeyState
            {
                get { return _scanner.KeyState; }
            }

            public int ImagingPlateActualSize
            {
                get { return _scanner._FoilSize; }
            }

            public int LaserPower
            {
                get { return 0; }
            }

            public int ProcessPercent
            {
                get { return _scanner.ProcessPercent; }
            }

            public int ImageAvail
            {
                get { return _scanner.ImageAvail; }
            }
        }
    }
}
