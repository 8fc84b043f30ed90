using System.ServiceModel;
using LorlaVel.StoreConnector.Core.Interfaces;

namespace LorlaVel.StoreConnector.Core
{
    #region NotificationSubscriptionManager class

    /// <summary>
    /// a singleton class exposing the subscription service and the notification service to 
    /// allow subscribers to subscribe and unsubscribe and the connectors to publish notificaitons
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class NotificationSubscriptionManager : SubscriptionManager<INotificationEvents>, INotificationPublisher, ISubscriptionService
    {
    }
    #endregion
}
