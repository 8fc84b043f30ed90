/*
 * A transaction as LoadTransaction returns it; the TransactionEntities argument chooses which
 * related data, such as Payments, are asked for.
 */
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class Transaction : EntityBase
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public Store Store { get; set; }
        [DataMember] public TransactionPayment[] Payments { get; set; }
    }
}
