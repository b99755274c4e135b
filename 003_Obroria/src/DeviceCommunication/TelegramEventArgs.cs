/*
 * Carries the telegram a device driver reports when it receives an answer.
 */
using System;

namespace Obroria.DeviceCommunication
{
    public class TelegramEventArgs : EventArgs
    {
        public TelegramEventArgs(TelegramBase telegram)
        {
            Telegram = telegram;
        }

        public TelegramBase Telegram { get; private set; }
    }
}
