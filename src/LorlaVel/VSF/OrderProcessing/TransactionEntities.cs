/*
 * Flags, so values combine: Lines | Payments is 3, and all three together are 7.
 */
using System;

namespace LorlaVel.VSF.OrderProcessing
{
    [Flags]
    public enum TransactionEntities { Lines = 1, Payments = 2, CustomFields = 4 }
}
