/*
 * Defines an exception type with the three usual constructors, each passing its message and inner
 * exception on to Exception. It adds no members of its own.
 */
namespace LorlaVel.StoreConnector.Core.Exceptions
{
    using System;

    public class InvalidDataConnectorException : Exception
    {
        public InvalidDataConnectorException()
        {
        }
        public InvalidDataConnectorException(string message)
            : base(message)
        {
        }
        public InvalidDataConnectorException(string message, Exception innerException)
            : base (message, innerException)
        {
        }

    }
}
