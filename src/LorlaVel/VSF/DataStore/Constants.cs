namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Values of the QueueEntryStatus column of the queue tables.
    /// </summary>
    public static class Constants
    {
        public enum InQueueStatusCode { New = 1, InQueueSuccess = 2, InQueueFailure = 3 }

        public enum OutQueueStatusCode { New = 1 }
    }
}
