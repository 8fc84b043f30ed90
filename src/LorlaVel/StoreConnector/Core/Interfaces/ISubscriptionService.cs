/*
 * WCF service contract letting a caller subscribe to or unsubscribe from an operation named by a
 * string.
 */
using System.ServiceModel;


namespace LorlaVel.StoreConnector.Core.Interfaces
{
    [ServiceContract(Namespace = "http://lorlaVel.example")]
    public interface ISubscriptionService
    {
        [OperationContract]
        void Subscribe(string operation);

        [OperationContract]
        void Unsubscribe(string operation);
    }
}
