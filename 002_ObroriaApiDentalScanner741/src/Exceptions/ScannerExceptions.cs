using System;

namespace Obroria.Api.DentalScanner741.Exceptions
{
    /// <summary>The scanner answered a telegram with an error acknowledge code.</summary>
    public class AcknowledgeException : Exception
    {
        public AcknowledgeException(string message) : base(message) { }
    }

    /// <summary>The scanner is locked by another computer.</summary>
    public class DeviceCapturedFromAnotherComputer : Exception
    {
        public DeviceCapturedFromAnotherComputer(string message) : base(message) { }
    }

    /// <summary>The flat-field correction table does not fit the scanner or the image.</summary>
    public class FlatFieldInconsistencyException : Exception
    {
        public FlatFieldInconsistencyException(string message) : base(message) { }
    }

    /// <summary>Reading or storing the image failed.</summary>
    public class ImageReadException : Exception
    {
        public ImageReadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The API was used before Initialize.</summary>
    public class DeviceNotInitializedException : Exception
    {
        public DeviceNotInitializedException(string message) : base(message) { }
    }

    /// <summary>The scanner is not in the state the operation needs.</summary>
    public class DeviceNotStartedException : Exception
    {
        public DeviceNotStartedException(string message) : base(message) { }
    }

    /// <summary>The scanner could not be reached or did not answer in time.</summary>
    public class CommunicationTimeoutException : Exception
    {
        public CommunicationTimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The scanned image plate is not valid.</summary>
    public class InproperImagePlateException : Exception
    {
        public InproperImagePlateException(string message) : base(message) { }
    }

    /// <summary>The image is not valid.</summary>
    public class InvalidImageException : Exception
    {
        public InvalidImageException(string message) : base(message) { }
    }
}
