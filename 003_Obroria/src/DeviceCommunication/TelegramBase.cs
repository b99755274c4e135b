using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Obroria.DeviceCommunication
{
    /// <summary>
    /// Base of all telegrams exchanged with a device. A telegram writes itself into and reads
    /// itself from a byte queue; the multi-byte helpers use the telegram's byte order unless one
    /// is given.
    /// </summary>
    public abstract class TelegramBase
    {
        protected TelegramBase()
        {
            AutoSerialization = true;
        }

        /// <summary>
        /// Gets or sets data the driver keeps with the telegram (for example the network telegram id).
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// When true, the base core methods write and read every public property that is not
        /// marked with <see cref="TelegramDataIgnoreAttribute"/>, in declaration order.
        /// </summary>
        protected bool AutoSerialization { get; set; }

        /// <summary>
        /// Gets the byte order of the multi-byte values of this telegram.
        /// </summary>
        protected virtual ByteOrder DefaultByteOrder => ByteOrder.BigEndian;

        #region Sending

        /// <summary>
        /// Sends the telegram through the driver of <paramref name="device"/>, checks the answer
        /// and returns it (null when the telegram has no answer).
        /// </summary>
        public TelegramBase Send(DeviceBase device)
        {
            var answer = SendCore(device.DeviceDriver);
            answer?.CheckTelegram();
            return answer;
        }

        /// <summary>
        /// Sends the telegram without waiting for the answer.
        /// </summary>
        public void SendAsync(DeviceBase device)
        {
            SendAsyncCore(device.DeviceDriver);
        }

        protected virtual TelegramBase SendCore(DeviceDriver driver)
        {
            driver.SendTelegram(this);
            return null;
        }

        protected virtual void SendAsyncCore(DeviceDriver driver)
        {
            driver.SendTelegram(this, true);
        }

        /// <summary>
        /// Checks a received telegram and throws when it reports a failure.
        /// </summary>
        public virtual void CheckTelegram()
        {
        }

        /// <summary>
        /// Returns how many bytes follow the telegram header <paramref name="header"/>:
        /// [type][subtype][id u16][length u32], the length being big-endian.
        /// </summary>
        public virtual int GetExtraDataLength(IList<byte> header)
        {
            return (int)new BitConverter2(ByteOrder.BigEndian).ToUInt32(header.Skip(4).Take(4).ToArray(), 0);
        }

        #endregion

        #region Serialization

        protected internal virtual void Serialize(Queue<byte> data)
        {
            SerializeCore(data);
        }

        protected internal virtual void Deserialize(Queue<byte> data)
        {
            DeserializeCore(data);
        }

        protected virtual void SerializeCore(Queue<byte> data)
        {
            if (AutoSerialization)
            {
                foreach (var property in DataProperties())
                {
                    Serialize(property, data, this);
                }
            }
        }

        protected virtual void DeserializeCore(Queue<byte> data)
        {
            if (AutoSerialization)
            {
                foreach (var property in DataProperties())
                {
                    Deserialize(property, data, this);
                }
            }
        }

        /// <summary>
        /// Writes the value of <paramref name="property"/> of <paramref name="instance"/> (this
        /// telegram when null).
        /// </summary>
        protected internal virtual void Serialize(PropertyInfo property, Queue<byte> data, object instance = null)
        {
            var value = property.GetValue(instance ?? this, null);
            var type = property.PropertyType.IsEnum ? Enum.GetUnderlyingType(property.PropertyType) : property.PropertyType;

            if (type == typeof(byte)) Enqueue(data, Convert.ToByte(value));
            else if (type == typeof(bool)) Enqueue(data, (bool)value);
            else if (type == typeof(short)) Enqueue(data, Convert.ToInt16(value));
            else if (type == typeof(ushort)) Enqueue(data, Convert.ToUInt16(value));
            else if (type == typeof(int)) Enqueue(data, Convert.ToInt32(value));
            else if (type == typeof(uint)) Enqueue(data, Convert.ToUInt32(value));
            else if (type == typeof(double)) Enqueue(data, (double)value);
            else if (type == typeof(IPAddress)) Enqueue(data, (IPAddress)value);
            else if (type == typeof(Version)) Enqueue(data, (Version)value);
            else if (type == typeof(byte[])) foreach (var b in (byte[])value) Enqueue(data, b);
            else throw new NotSupportedException("Property type " + property.PropertyType + " can't be serialized.");
        }

        /// <summary>
        /// Reads the value of <paramref name="property"/> of <paramref name="instance"/> (this
        /// telegram when null); a byte array takes the rest of the data.
        /// </summary>
        protected internal virtual void Deserialize(PropertyInfo property, Queue<byte> data, object instance = null)
        {
            var type = property.PropertyType.IsEnum ? Enum.GetUnderlyingType(property.PropertyType) : property.PropertyType;
            object value;

            if (type == typeof(byte)) value = DequeueByte(data);
            else if (type == typeof(bool)) value = DequeueBool(data);
            else if (type == typeof(short)) value = DequeueInt16(data);
            else if (type == typeof(ushort)) value = DequeueUInt16(data);
            else if (type == typeof(int)) value = DequeueInt32(data);
            else if (type == typeof(uint)) value = DequeueUInt32(data);
            else if (type == typeof(double)) value = DequeueDouble(data);
            else if (type == typeof(IPAddress)) value = DequeueIPAddress(data);
            else if (type == typeof(Version)) value = DequeueVersion(data);
            else if (type == typeof(byte[])) value = Dequeue(data, data.Count);
            else throw new NotSupportedException("Property type " + property.PropertyType + " can't be deserialized.");

            property.SetValue(instance ?? this, property.PropertyType.IsEnum ? Enum.ToObject(property.PropertyType, value) : value, null);
        }

        private IEnumerable<PropertyInfo> DataProperties()
        {
            return GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => !p.IsDefined(typeof(TelegramDataIgnoreAttribute), true))
                .OrderBy(p => p.MetadataToken);
        }

        #endregion

        #region Enqueue helpers

        protected void Enqueue(Queue<byte> data, byte value)
        {
            data.Enqueue(value);
        }

        /// <summary>A bool takes one byte: 1 or 0.</summary>
        protected void Enqueue(Queue<byte> data, bool value)
        {
            data.Enqueue(value ? (byte)1 : (byte)0);
        }

        /// <summary>An address takes its bytes in network order.</summary>
        protected void Enqueue(Queue<byte> data, IPAddress value)
        {
            Enqueue(data, value.GetAddressBytes());
        }

        /// <summary>A version takes four bytes: major, minor, build, revision.</summary>
        protected void Enqueue(Queue<byte> data, Version value)
        {
            Enqueue(data, new[] { (byte)value.Major, (byte)value.Minor, (byte)Math.Max(value.Build, 0), (byte)Math.Max(value.Revision, 0) });
        }

        protected void Enqueue(Queue<byte> data, short value, ByteOrder order)
        {
            Enqueue(data, new BitConverter2(order).GetBytes(value));
        }

        protected void Enqueue(Queue<byte> data, short value)
        {
            Enqueue(data, value, DefaultByteOrder);
        }

        protected void Enqueue(Queue<byte> data, ushort value, ByteOrder order)
        {
            Enqueue(data, new BitConverter2(order).GetBytes(value));
        }

        protected void Enqueue(Queue<byte> data, ushort value)
        {
            Enqueue(data, value, DefaultByteOrder);
        }

        protected void Enqueue(Queue<byte> data, int value, ByteOrder order)
        {
            Enqueue(data, new BitConverter2(order).GetBytes(value));
        }

        protected void Enqueue(Queue<byte> data, int value)
        {
            Enqueue(data, value, DefaultByteOrder);
        }

        protected void Enqueue(Queue<byte> data, uint value, ByteOrder order)
        {
            Enqueue(data, new BitConverter2(order).GetBytes(value));
        }

        protected void Enqueue(Queue<byte> data, uint value)
        {
            Enqueue(data, value, DefaultByteOrder);
        }

        protected void Enqueue(Queue<byte> data, double value, ByteOrder order)
        {
            Enqueue(data, new BitConverter2(order).GetBytes(value));
        }

        protected void Enqueue(Queue<byte> data, double value)
        {
            Enqueue(data, value, DefaultByteOrder);
        }

        private static void Enqueue(Queue<byte> data, IEnumerable<byte> bytes)
        {
            foreach (var b in bytes)
            {
                data.Enqueue(b);
            }
        }

        #endregion

        #region Dequeue helpers

        protected byte DequeueByte(Queue<byte> data)
        {
            return data.Dequeue();
        }

        protected bool DequeueBool(Queue<byte> data)
        {
            return data.Dequeue() != 0;
        }

        protected IPAddress DequeueIPAddress(Queue<byte> data)
        {
            return new IPAddress(Dequeue(data, 4));
        }

        protected Version DequeueVersion(Queue<byte> data)
        {
            var bytes = Dequeue(data, 4);
            return new Version(bytes[0], bytes[1], bytes[2], bytes[3]);
        }

        protected short DequeueInt16(Queue<byte> data, ByteOrder order)
        {
            return new BitConverter2(order).ToInt16(Dequeue(data, 2), 0);
        }

        protected short DequeueInt16(Queue<byte> data)
        {
            return DequeueInt16(data, DefaultByteOrder);
        }

        protected ushort DequeueUInt16(Queue<byte> data, ByteOrder order)
        {
            return new BitConverter2(order).ToUInt16(Dequeue(data, 2), 0);
        }

        protected ushort DequeueUInt16(Queue<byte> data)
        {
            return DequeueUInt16(data, DefaultByteOrder);
        }

        protected int DequeueInt32(Queue<byte> data, ByteOrder order)
        {
            return new BitConverter2(order).ToInt32(Dequeue(data, 4), 0);
        }

        protected int DequeueInt32(Queue<byte> data)
        {
            return DequeueInt32(data, DefaultByteOrder);
        }

        protected uint DequeueUInt32(Queue<byte> data, ByteOrder order)
        {
            return new BitConverter2(order).ToUInt32(Dequeue(data, 4), 0);
        }

        protected uint DequeueUInt32(Queue<byte> data)
        {
            return DequeueUInt32(data, DefaultByteOrder);
        }

        protected double DequeueDouble(Queue<byte> data, ByteOrder order)
        {
            return new BitConverter2(order).ToDouble(Dequeue(data, 8), 0);
        }

        protected double DequeueDouble(Queue<byte> data)
        {
            return DequeueDouble(data, DefaultByteOrder);
        }

        /// <summary>Takes <paramref name="count"/> bytes; throws InvalidOperationException when fewer are left.</summary>
        private static byte[] Dequeue(Queue<byte> data, int count)
        {
            var bytes = new byte[count];
            for (var i = 0; i < count; i++)
            {
                bytes[i] = data.Dequeue();
            }
            return bytes;
        }

        #endregion
    }
}
