using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using System.Reflection;
using LorlaVel.VSF.Logging;

namespace LorlaVel.StoreConnector.Core
{
    /// <summary>
    /// This is the base publisher service which is generic and
    /// used by any service which needs to provide operation event 
    /// notifications.
    /// </summary>
    public abstract class PublisherService<T> where T : class
    {
        /// <summary>
        /// Queries the subscriber list for subscribers to the event
        /// observed and fires the event to all valid subscribers. If
        /// a subscriber has faulted, it gets removed from the list.
        /// </summary>
        protected static void FireEvent(params object[] args)
        {
            // Takes the operation name from the last '/' segment of the incoming SOAP action, so
            // this overload only works inside a WCF call. Outside one, OperationContext.Current is
            // null and this line throws.
            string action = OperationContext.Current.IncomingMessageHeaders.Action;
            string[] tokens = action.Split(new char[] { '/' });
            string operation = tokens[tokens.Length - 1];

            FireEvent(operation, args);
        }

        /// <summary>
        /// Queries the subscriber list for subscribers to the event
        /// indicated as an argument and fires the event to all valid 
        /// subscribers. If a subscriber has faulted, it gets removed 
        /// from the list.
        /// </summary>
        protected static void FireEvent(string operation, params object[] args)
        {
            // Subscribers are keyed by operation name, which must match a method name on T exactly
            // for Invoke to find it.
            List<T> subscriberList = SubscriptionManager<T>.GetSubscriberList(operation);
            WaitCallback fire = delegate(object subscriber)
            {
                Invoke(subscriber as T, operation, args);
            };

            // Each subscriber gets its own thread-pool work item, so the caller returns before any
            // delivery ends. One slow subscriber does not hold up the others, and delivery order
            // is not fixed.
            subscriberList.ForEach(delegate(T subscriber)
            {
                ThreadPool.QueueUserWorkItem(fire, subscriber);
            });
        }

        /// <summary>
        /// Invokes the subscriber operation and performs error handling.
        /// </summary>
        private static void Invoke(T subscriber, string operation, object[] args)
        {
            Type type = typeof(T);

            try
            {
                // Invoke the subscriber opertion, the overload that fits the arguments where T
                // overloads it.
                type.InvokeMember(operation, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, subscriber, args);
            }
            catch (Exception ex)
            {
                // Any exception from the call, including a bad argument list, counts as a
                // subscriber fault and drops that subscriber for this operation.
                Logger.LogException(LogCategory.Error, ex, "PublishService.Invoke");

                // If some error happened when performing the operation
                // that indicates the subscriber has faulted, then remove 
                // the subscriber from the notification list.
                SubscriptionManager<T>.SubscriberFaulted(subscriber, operation);
            }
        }
    }
}
