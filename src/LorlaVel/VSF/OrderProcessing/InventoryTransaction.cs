/*
 * A stock movement as exchanged with the service through SubmitInventoryTransaction and
 * LoadInventoryTransaction. InventoryTransactionIdFromExternalId finds its Id from a store id
 * together with the ExternalId.
 */
using System;
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class InventoryTransaction : EntityBase
    {
        public InventoryTransaction()
        {
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public string ExternalId { get; set; }
        [DataMember] public int? SourceStoreId { get; set; }
        /// <summary>
        /// Not nullable, so a transaction whose movement is never set carries Unknown, the member
        /// with value 0.
        /// </summary>
        [DataMember] public InventoryMovementType Movement { get; set; }
        [DataMember] public DateTime? Created { get; set; }
        [DataMember] public DateTime? Updated { get; set; }
        [DataMember] public DateTime? TransactionDate { get; set; }
        [DataMember] public string LocationCode { get; set; }
        [DataMember] public string LookupCode { get; set; }
        [DataMember] public int? OrderId { get; set; }
        [DataMember] public int? TransactionId { get; set; }
        /// <summary>
        /// Not nullable, so an unset quantity is sent as 0.
        /// </summary>
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public string ReasonCode { get; set; }
        [DataMember] public string ReferenceNumber { get; set; }
        [DataMember] public string[] PropertyLists { get; set; }
    }
}
