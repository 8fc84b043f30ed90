/*
 * A fulfillment as LoadTransactionFulfillment returns it. It points at its transaction by
 * TransactionId and carries its status, packages and lines. FulfillmentNumber is a separate number
 * from Id.
 */
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class TransactionFulfillment : EntityBase
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public int TransactionId { get; set; }
        [DataMember] public int FulfillmentNumber { get; set; }
        [DataMember] public FulfillmentStatus Status { get; set; }
        [DataMember] public FulfillmentPackage[] Packages { get; set; }
        [DataMember] public TransactionLine[] Lines { get; set; }
    }
}
