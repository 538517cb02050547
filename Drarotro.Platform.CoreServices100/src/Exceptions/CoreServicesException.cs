using System;
using System.Runtime.Serialization;

namespace Drarotro.Platform.CoreServices100.Exceptions
{
    /// <summary>
    /// This class represents core service exceptions.
    /// </summary>
    [Serializable]
    public class CoreServicesException : Exception
    {
        /// <summary>
        /// This constuctor initializes the CoreServicesException instance.
        /// </summary>
        public CoreServicesException()
        { }

        /// <summary>
        /// Initializes an instance of the CoreServicesException.
        /// </summary>
        /// <param name="info"> The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected CoreServicesException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes an instance of the CoreServicesException.
        /// </summary>
        /// <param name="message">Message that describesthe error.</param>
        public CoreServicesException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes an instance of the CoreServicesException.
        /// </summary>
        /// <param name="message">Message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public CoreServicesException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
