/*
 * Base for request telegrams that own the answer telegram given at construction. SendCore sends
 * synchronously and returns that answer object. SendAsyncCore subscribes to the driver's
 * TelegramReceived before sending. Once the matching answer arrives, the handler unsubscribes and
 * raises AnswerReceived.
 */
using System;
using System.Threading;
using Obroria.DeviceCommunication;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal abstract class DentalScannerTelegram : DentalScannerTelegramBase
    {
        /// <summary>
        /// Every get and set of Answer takes this lock.
        /// </summary>
        private readonly object _telegramLock = new object();

        private DentalScannerAnswerTelegram _answerTelegram;

        protected DentalScannerTelegram(TelegramType type, byte subtype, DentalScannerAnswerTelegram answerTelegram)
            : base(type, subtype)
        {
            Answer = answerTelegram;
        }

        public event EventHandler<TelegramEventArgs> AnswerReceived;

        public DentalScannerAnswerTelegram Answer
        {
            get
            {
                bool lockTaken = false;
                DentalScannerAnswerTelegram retVal;

                try
                {
                    // lockTaken becomes true only if Enter succeeded, so finally exits only a lock
                    // that is actually held.
                    Monitor.Enter(_telegramLock, ref lockTaken);
                    retVal = _answerTelegram;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_telegramLock);
                    }

                }

                return retVal;
            }
            private set
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(_telegramLock, ref lockTaken);
                    _answerTelegram = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_telegramLock);
                    }
                }
            }
        }


        protected override TelegramBase SendCore(DeviceDriver driver)
        {
            // call base send function
            driver.SendTelegram(this);

            return Answer;
        }

        /// <summary>
        /// Subscribing before sending means an answer that arrives at once is still seen.
        /// </summary>
        protected override void SendAsyncCore(DeviceDriver driver)
        {
            // add receive event
            driver.TelegramReceived += Driver_TelegramReceived;

            // call base send async function
            driver.SendTelegram(this, true);
        }

        protected virtual void OnAnswerReceived(TelegramEventArgs args)
        {
            AnswerReceived.RaiseAsync(this, args);
        }

        private void Driver_TelegramReceived(object sender, TelegramEventArgs e)
        {
            // Telegrams other than Answer leave the handler subscribed; only the matching answer
            // removes it, so AnswerReceived fires once per asynchronous send.
            var driver = (DeviceDriver)sender;

            // ignore unknown answers
            if (e.Telegram != Answer)
            {
                return;
            }

            // remove event
            driver.TelegramReceived -= Driver_TelegramReceived;

            // fire AnsweredEvent
            OnAnswerReceived(e);
        }
    }
}
