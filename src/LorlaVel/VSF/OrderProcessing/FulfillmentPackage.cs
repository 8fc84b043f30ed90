/*
 * One package of a TransactionFulfillment, carrying only its tracking number.
 */
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class FulfillmentPackage : EntityBase
    {
        [DataMember] public string TrackingNumber { get; set; }
    }
}
