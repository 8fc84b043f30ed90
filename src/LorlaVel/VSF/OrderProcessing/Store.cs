/*
 * A store as carried inside a Transaction, with only its Name.
 */
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class Store : EntityBase
    {
        [DataMember] public string Name { get; set; }
    }
}
