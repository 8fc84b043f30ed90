using System;

namespace LorlaVel.VSF.Exceptions
{
    /// <summary>
    /// Raised when a data source cannot open its connection.
    /// </summary>
    [Serializable]
    public class DataConnectionException : Exception
    {
        public DataConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
