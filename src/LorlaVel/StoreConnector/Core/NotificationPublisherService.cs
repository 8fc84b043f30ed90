/*
 * Two implementations of the notification contract: one hands each connector message to registered
 * subscribers, the other writes it to the console. NotificationPublisherService passes an
 * operation name and the message to the base class's static FireEvent. FireEvent looks up
 * subscribers for that name and queues one thread-pool call per subscriber, so each method here
 * returns before any subscriber runs. ConsoleNotificationSubscriber prints each message with a
 * level label and the local time.
 */
using System;
using System.ServiceModel;
using LorlaVel.StoreConnector.Core.Interfaces;

namespace LorlaVel.StoreConnector.Core
{
    /// <summary>
    /// Notification service, also inherits from the PublisherService class
    /// to provide notifications of connector events.
    /// </summary>
    public class NotificationPublisherService : PublisherService<INotificationEvents>, INotificationEvents
    {
        #region INotificationEvents Members

        public void ConnectorErrorNotification(string message)
        {
            // The string must match the interface method name exactly. The base class uses it to
            // find subscribers and to invoke the member by reflection, so renaming the method
            // without this string breaks delivery.
            PublisherService<INotificationEvents>.FireEvent("ConnectorErrorNotification", message);
        }

        public void ConnectorWarningNotification(string message)
        {
            PublisherService<INotificationEvents>.FireEvent("ConnectorWarningNotification", message);
        }

        public void ConnectorInformationNotification(string message)
        {
            PublisherService<INotificationEvents>.FireEvent("ConnectorInformationNotification", message);
        }

        public void ConnectorTraceNotification(string message)
        {
            PublisherService<INotificationEvents>.FireEvent("ConnectorTraceNotification", message);
        }

        public void ConnectorVerboseNotification(string message)
        {
            PublisherService<INotificationEvents>.FireEvent("ConnectorVerboseNotification", message);
        }

        #endregion
    }

    /// <summary>
    /// Implementation of the INotificationEvents interface, but
    /// just outputs the event to a console.
    /// </summary>
    public class ConsoleNotificationSubscriber : INotificationEvents
    {
        #region INotificationEvents Members

        public void ConnectorErrorNotification(string message)
        {
            // DateTime.Now is local time, and {0} formats it with the current culture's default
            // date and time pattern.
            Console.WriteLine("Error ({0}): {1}", DateTime.Now, message);
        }

        public void ConnectorWarningNotification(string message)
        {
            Console.WriteLine("Warning ({0}): {1}", DateTime.Now, message);
        }

        public void ConnectorInformationNotification(string message)
        {
            Console.WriteLine("Information ({0}): {1}", DateTime.Now, message);
        }

        public void ConnectorTraceNotification(string message)
        {
            Console.WriteLine("Trace ({0}): {1}", DateTime.Now, message);
        }

        public void ConnectorVerboseNotification(string message)
        {
            Console.WriteLine("Verbose ({0}): {1}", DateTime.Now, message);
        }

        #endregion
    }
}
