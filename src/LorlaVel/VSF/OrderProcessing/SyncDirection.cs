/*
 * Flags, so Export | Import combine to 3; None is 0.
 */
using System;

namespace LorlaVel.VSF.OrderProcessing
{
    [Flags]
    public enum SyncDirection { None = 0, Export = 1, Import = 2 }
}
