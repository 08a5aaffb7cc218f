/*
 * Exception for communication failures, with the usual constructors for a message, an inner
 * exception and serialization.
 */
using System;

namespace Dortatro.Scope.Common.Library.Exceptions
{
    [Serializable]
    public class CommunicationException : Exception
    {
        public CommunicationException()
        {
        }

        public CommunicationException(string message)
            : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by the serialization runtime to rebuild the exception from stored data.
        /// </summary>
        public CommunicationException(System.Runtime.Serialization.SerializationInfo info,
                    System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
