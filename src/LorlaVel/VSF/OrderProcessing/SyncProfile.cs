/*
 * One sync rule returned by CheckIn: an entity kind, its SyncDirection flags and its SyncMaster
 * flags.
 */
using System.Runtime.Serialization;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class SyncProfile
    {
        [DataMember] public SyncEntityName EntityName { get; set; }
        [DataMember] public SyncDirection Direction { get; set; }
        [DataMember] public SyncMaster Master { get; set; }
    }
}
