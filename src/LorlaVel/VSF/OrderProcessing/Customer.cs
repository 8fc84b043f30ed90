/*
 * A customer as exchanged with the service; CustomerIdFromBusinessKey finds its Id from its
 * AccountNumber.
 */
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class Customer : EntityBase
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string AccountNumber { get; set; }
        [DataMember] public SignupPoints? SignupSource { get; set; }
    }
}
