/*
 * Defines an exception type with the three usual constructors, each passing its message and inner
 * exception on to Exception. It declares no further members or data.
 */
namespace LorlaVel.StoreConnector.Core.Exceptions
{
    using System;

    public class InvalidReplicationConnectorException : Exception
    {
        public InvalidReplicationConnectorException()
        {
        }
        public InvalidReplicationConnectorException(string message)
            : base(message)
        {
        }
        public InvalidReplicationConnectorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
