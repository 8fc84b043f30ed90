/*
 * Builds an export-type inventory transaction from an existing one by copying each listed property
 * across, so a plain InventoryTransaction can be used as an InventoryTransactionExport. The
 * parameterless constructor leaves the properties at the base class's defaults.
 */
using LorlaVel.VSF.OrderProcessing;

namespace LorlaVel.VSF.DataStore
{
    public class InventoryTransactionExport : InventoryTransaction
    {
        public InventoryTransactionExport() : base() { }

        /// <summary>
        /// The base parameterless constructor runs first, and a null oldValue throws
        /// NullReferenceException at the first property read.
        /// </summary>
        public InventoryTransactionExport(InventoryTransaction oldValue)
        {
            this.Created = oldValue.Created;
            this.ExternalId = oldValue.ExternalId;
            this.Id = oldValue.Id;
            this.LocationCode = oldValue.LocationCode;
            this.LookupCode = oldValue.LookupCode;
            this.Movement = oldValue.Movement;
            this.OrderId = oldValue.OrderId;
            this.PropertyLists = oldValue.PropertyLists;
            this.Quantity = oldValue.Quantity;
            this.ReasonCode = oldValue.ReasonCode;
            this.ReferenceNumber = oldValue.ReferenceNumber;
            this.TransactionDate = oldValue.TransactionDate;
            this.TransactionId = oldValue.TransactionId;
            this.Updated = oldValue.Updated;
        }
    }
}
