/*
 * Flags, so sources combine; for example, Replication | Store gives 9.
 */
using System;

namespace LorlaVel.VSF.OrderProcessing
{
    [Flags]
    public enum SyncMaster { None = 0, Replication = 1, ECommerce = 2, External = 4, Store = 8 }
}
