using System.ServiceModel;

namespace LorlaVel.StoreConnector.Core.Interfaces
{
    /// <summary>
    /// The notification service: subscribers subscribe to one notification operation (or to all
    /// with a blank name) and receive the engine's notifications on their INotificationEvents
    /// callback.
    /// </summary>
    [ServiceContract(Namespace = "http://lorlaVel.example", CallbackContract = typeof(INotificationEvents))]
    public interface INotificationPublisher : ISubscriptionService
    {
    }
}
