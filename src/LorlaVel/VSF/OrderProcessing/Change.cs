/*
 * One entry of a change list: an entity's id and the date it changed.
 */
using System;
using System.Runtime.Serialization;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class Change
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public DateTime ChangeDate { get; set; }
    }
}
