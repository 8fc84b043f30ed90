/*
 * A line as listed in TransactionFulfillment.Lines; it carries only its Id.
 */
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class TransactionLine : EntityBase
    {
        [DataMember] public int Id { get; set; }
    }
}
