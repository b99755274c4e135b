using System;

namespace Obroria.DeviceCommunication
{
    /// <summary>
    /// Leaves a property out of the automatic serialization of a telegram.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TelegramDataIgnoreAttribute : Attribute
    {
    }
}
