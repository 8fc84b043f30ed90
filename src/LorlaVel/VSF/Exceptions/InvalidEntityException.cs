using System;

namespace LorlaVel.VSF.Exceptions
{
    /// <summary>
    /// Raised when an entity model cannot be turned into a query.
    /// </summary>
    [Serializable]
    public class InvalidEntityException : Exception
    {
        public InvalidEntityException(string entityName, string message)
            : base(string.Format("Entity {0}: {1}", entityName, message))
        {
        }
    }
}
