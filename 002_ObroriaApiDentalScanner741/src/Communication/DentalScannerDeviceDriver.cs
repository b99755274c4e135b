using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Gurock.SmartInspect;
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using Obroria.DeviceCommunication;

namespace Obroria.Api.DentalScanner741.Communication
{
    /// <summary>
    /// Driver of the dental scanner: sends one telegram at a time, fills the answer prepared by
    /// the telegram and reports it, and polls the scanner state with alive telegrams. When a poll
    /// fails, a <see cref="DummyAnswerTelegram"/> reports the lost link once.
    /// </summary>
    internal abstract class DentalScannerDeviceDriver : DeviceDriver, IDisposable
    {
        /// <summary>
        /// Polling time used until SetAlivePollingTime is called (the driver.config default).
        /// </summary>
        private const ushort DefaultAlivePollingTime = 150;

        private readonly object _pollLock = new object();
        private Timer _pollTimer;
        private volatile bool _pollingSuspended;
        private bool _linkLost;
        private int _lastId;

        protected DentalScannerDeviceDriver()
        {
            SendLock = new object();
        }

        /// <summary>
        /// Gets or sets whether this computer holds the scanner's lock.
        /// </summary>
        public bool LockedConnection { get; set; }

        /// <summary>
        /// Held while a telegram is on the way, so only one request runs at a time.
        /// </summary>
        protected object SendLock { get; private set; }

        protected static Session Log
        {
            get { return SiAuto.Si.GetSession("DentalScannerDrivers"); }
        }

        /// <summary>
        /// Connects to the scanner and starts the state polling.
        /// </summary>
        /// <param name="localPcIp">Local address to send from; null lets the system choose.</param>
        public abstract void Connect(IPAddress localPcIp, IPAddress ipAddress, int port, int timeout);

        public virtual void Disconnect()
        {
            lock (_pollLock)
            {
                if (_pollTimer != null)
                {
                    _pollTimer.Dispose();
                    _pollTimer = null;
                }
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        public void SuspendStatePolling()
        {
            _pollingSuspended = true;
        }

        public void ResumeStatePolling()
        {
            _pollingSuspended = false;
        }

        public override void SetAlivePollingTime(ushort time)
        {
            base.SetAlivePollingTime(time);
            lock (_pollLock)
            {
                _pollTimer?.Change(time, time);
            }
        }

        protected void StartPolling()
        {
            var time = AlivePollingTime != 0 ? AlivePollingTime : DefaultAlivePollingTime;
            lock (_pollLock)
            {
                _linkLost = false;
                _pollTimer = new Timer(Poll, null, time, time);
            }
        }

        /// <summary>
        /// Sends the serialized telegram <paramref name="request"/> ([type][subtype] + payload)
        /// and returns the answer as [type][subtype] + payload; returns null without waiting when
        /// <paramref name="answer"/> is null.
        /// </summary>
        protected abstract byte[] Exchange(byte[] request, ushort id, TelegramBase answer, int sendTimeout, int receiveTimeout);

        protected override void SendTelegramCore(TelegramBase telegram)
        {
            var answer = (telegram as DentalScannerTelegram)?.Answer;
            var timing = telegram as DentalScannerTelegramBase;
            var request = SerializeTelegram(telegram);
            byte[] received;

            lock (SendLock)
            {
                received = Exchange(
                    request,
                    GetId(telegram),
                    answer is HardwareResetNoAnswerTelegram ? null : answer,
                    timing?.SendTimeout ?? 0,
                    timing?.ReceiveTimeout ?? 0);
            }

            if (received == null)
            {
                return;
            }

            try
            {
                DeserializeTelegram(answer, received);
            }
            catch (InvalidOperationException)
            {
                // An error answer ([FF][ack], or a command answer with an error acknowledge) ends
                // before the payload: its acknowledge code is reported, else the short answer.
                answer.CheckTelegram();
                throw;
            }

            OnTelegramReceived(answer);
        }

        protected override void OnAsyncSendFailed(TelegramBase telegram, Exception exception)
        {
            Log.LogException(exception);
        }

        private ushort GetId(TelegramBase telegram)
        {
            var data = telegram.Tag as NetworkTelegramData;
            if (data == null)
            {
                data = new NetworkTelegramData { Id = (ushort)Interlocked.Increment(ref _lastId) };
                telegram.Tag = data;
            }

            return data.Id;
        }

        private void Poll(object state)
        {
            if (_pollingSuspended || !Monitor.TryEnter(_pollLock))
            {
                return;
            }

            try
            {
                if (_pollTimer == null)
                {
                    return;
                }

                SendTelegram(new AliveTelegram());
                _linkLost = false;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                if (!_linkLost)
                {
                    _linkLost = true;
                    OnTelegramReceived(new DummyAnswerTelegram());
                }
            }
            finally
            {
                Monitor.Exit(_pollLock);
            }
        }
    }
}
