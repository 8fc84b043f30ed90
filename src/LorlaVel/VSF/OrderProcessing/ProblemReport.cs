/*
 * One problem a service call reports back: a number and a message.
 */
using System.Runtime.Serialization;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class ProblemReport
    {
        [DataMember] public int Number { get; set; }
        [DataMember] public string Message { get; set; }
    }
}
