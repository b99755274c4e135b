using System;
using System.Collections.Generic;
using System.Threading;

namespace Obroria.DeviceCommunication
{
    /// <summary>
    /// Carries telegrams to a device. A derived driver sends the telegram, fills its answer and
    /// reports every answer it receives (including those of its own polling) through
    /// <see cref="TelegramReceived"/>.
    /// </summary>
    public abstract class DeviceDriver
    {
        /// <summary>
        /// Occurs for every answer the driver received; the sender is the driver.
        /// </summary>
        public event EventHandler<TelegramEventArgs> TelegramReceived;

        /// <summary>
        /// Gets the time in milliseconds between two state polls.
        /// </summary>
        public ushort AlivePollingTime { get; private set; }

        /// <summary>
        /// Sends the telegram; with <paramref name="async"/> the call returns at once and the
        /// answer is only reported through <see cref="TelegramReceived"/>.
        /// </summary>
        public void SendTelegram(TelegramBase telegram, bool async = false)
        {
            if (!async)
            {
                SendTelegramCore(telegram);
                return;
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    SendTelegramCore(telegram);
                }
                catch (Exception ex)
                {
                    OnAsyncSendFailed(telegram, ex);
                }
            });
        }

        /// <summary>
        /// Sets the time in milliseconds between two state polls.
        /// </summary>
        public virtual void SetAlivePollingTime(ushort time)
        {
            AlivePollingTime = time;
        }

        protected abstract void SendTelegramCore(TelegramBase telegram);

        /// <summary>
        /// Called when an asynchronous send failed; there is no caller to throw to.
        /// </summary>
        protected virtual void OnAsyncSendFailed(TelegramBase telegram, Exception exception)
        {
        }

        protected virtual void OnTelegramReceived(TelegramBase telegram)
        {
            TelegramReceived.Raise(this, new TelegramEventArgs(telegram));
        }

        /// <summary>Returns the bytes of <paramref name="telegram"/>.</summary>
        protected static byte[] SerializeTelegram(TelegramBase telegram)
        {
            var data = new Queue<byte>();
            telegram.Serialize(data);
            return data.ToArray();
        }

        /// <summary>Fills <paramref name="telegram"/> from <paramref name="data"/>.</summary>
        protected static void DeserializeTelegram(TelegramBase telegram, IEnumerable<byte> data)
        {
            telegram.Deserialize(new Queue<byte>(data));
        }
    }
}
