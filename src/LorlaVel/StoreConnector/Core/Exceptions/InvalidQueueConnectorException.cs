/*
 * Defines an exception type with the three usual constructors, each passing its message and inner
 * exception on to Exception. It adds no members.
 */
namespace LorlaVel.StoreConnector.Core.Exceptions
{
    using System;

    public class InvalidQueueConnectorException : Exception
    {
        public InvalidQueueConnectorException()
        {
        }
        public InvalidQueueConnectorException(string message)
            : base(message)
        {
        }
        public InvalidQueueConnectorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
