using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Reflection;

namespace LorlaVel.StoreConnector.Core
{
    /// <summary>
    /// Keeps, for a callback contract T, a list of subscribers for each public method of T. The
    /// store is static, so all instances that share T also share the lists. Changes take a lock on
    /// the closed generic type, and the lock is re-entrant, so Subscribe can call Add while holding
    /// it. Remote callers are identified by their WCF callback channel. Two channels count as the
    /// same subscriber when they report the same non-null session id.
    /// </summary>
    public abstract class SubscriptionManager<T> where T : class
    {
        /// <summary>
        /// Being static in a generic class, there is one dictionary per closed type.
        /// SubscriptionManager&lt;INotificationEvents&gt; has its own store, apart from any other
        /// T.
        /// </summary>
        private static Dictionary<string, List<T>> _subscriptionStore;

        /// <summary>
        /// This runs once before first use of the closed type and fixes the set of keys. Any later
        /// operation name outside that set is refused.
        /// </summary>
        static SubscriptionManager()
        {
            _subscriptionStore = new Dictionary<string, List<T>>();
            List<string> operations = SubscriptionManager<T>.GetOperations();
            // Overloads of one operation share its list.
            operations.ForEach(delegate(string methodName)
            {
                // The indexer assigns rather than adds, so a repeated name does not throw. Two
                // overloads named Foo leave a single Foo key.
                _subscriptionStore[methodName] = new List<T>();
            });
        }

        private static List<string> GetOperations()
        {
            // These are the public instance methods of T, reflected afresh on each call. An
            // overloaded name appears once per overload.
            List<MethodInfo> methods = new List<MethodInfo>(
                typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));

            List<string> operations = new List<string>(methods.Count);
            methods.ForEach(delegate(MethodInfo method)
            {
                operations.Add(method.Name);
            });

            return operations;
        }

        private static void Add(T subscriber, string operation)
        {
            lock (typeof(SubscriptionManager<T>))
            {
                RequireOperation(operation);
                List<T> methodSubscriberList = _subscriptionStore[operation];

                // Subscribing twice to the same operation does nothing the second time. A second
                // channel from the same session is skipped as well.
                if (methodSubscriberList.Exists(s => SameSubscriber(s, subscriber)))
                {
                    return;
                }

                methodSubscriberList.Add(subscriber);
            }
        }

        private static void Remove(T subscriber, string operation)
        {
            lock (typeof(SubscriptionManager<T>))
            {
                RequireOperation(operation);
                List<T> methodSubscriberList = _subscriptionStore[operation];

                // RemoveAll drops every entry that matches, including other channels of the same
                // session. Removing a subscriber that is not there is not an error.
                methodSubscriberList.RemoveAll(s => SameSubscriber(s, subscriber));
            }
        }

        /// <summary>
        /// An operation the callback contract does not declare is refused with a fault.
        /// </summary>
        private static void RequireOperation(string operation)
        {
            // Only names gathered by the static constructor pass. For example, "Foo" on a contract
            // without a Foo method raises a fault naming the operation and T.
            if (!_subscriptionStore.ContainsKey(operation))
            {
                throw new FaultException(string.Format("{0} is not an operation of {1}.", operation, typeof(T).Name));
            }
        }

        /// <summary>
        /// Mono hands out a new callback channel for every call of a session, so a remote
        /// subscriber is known by its session.
        /// </summary>
        private static bool SameSubscriber(T subscriber, T other)
        {
            IContextChannel channel = subscriber as IContextChannel;
            IContextChannel otherChannel = other as IContextChannel;
            // Reference equality is tried first. Two different channels with SessionId "s1" match,
            // while two channels with null session ids match only when they are the same object.
            return subscriber == other || (channel != null && otherChannel != null && channel.SessionId != null && channel.SessionId == otherChannel.SessionId);
        }

        #region public instance members

        public void Subscribe(string operation)
        {
            // OperationContext.Current is set only while a WCF operation is running. Called
            // outside one, this line dereferences null and throws.
            T subscriber = OperationContext.Current.GetCallbackChannel<T>();

            this.Subscribe(subscriber, operation);
        }

        public void Subscribe(T subscriber, string operation)
        {
            lock (typeof(SubscriptionManager<T>))
            {
                List<string> operations = SubscriptionManager<T>.GetOperations();

                // A null or empty name subscribes to every operation. Any other name must be an
                // operation of T, or Add throws a fault.
                if (!String.IsNullOrEmpty(operation))
                {
                    SubscriptionManager<T>.Add(subscriber, operation);
                }
                else
                {
                    operations.ForEach(delegate(string methodName)
                    {
                        SubscriptionManager<T>.Add(subscriber, methodName);
                    });
                }
            }
        }

        public void Unsubscribe(string operation)
        {
            T subscriber = OperationContext.Current.GetCallbackChannel<T>();

            this.Unsubscribe(subscriber, operation);
        }

        public void Unsubscribe(T subscriber, string operation)
        {
            lock (typeof(SubscriptionManager<T>))
            {
                if (!String.IsNullOrEmpty(operation))
                {
                    SubscriptionManager<T>.Remove(subscriber, operation);
                }
                else
                {
                    // A null or empty name removes the subscriber from every operation list. With
                    // a named operation, an unknown name throws through RequireOperation.
                    List<string> operations = SubscriptionManager<T>.GetOperations();
                    operations.ForEach(delegate(string methodName)
                    {
                        SubscriptionManager<T>.Remove(subscriber, methodName);
                    });
                }
            }
        }

        #endregion

        #region internal helpers

        /// <summary>
        /// The stored list itself is returned, not a copy, so later Subscribe and Unsubscribe calls
        /// change the same list. An unknown name yields a fresh empty list instead of a fault.
        /// </summary>
        internal static List<T> GetSubscriberList(string operation)
        {
            lock (typeof(SubscriptionManager<T>))
            {
                if (_subscriptionStore.ContainsKey(operation))
                {
                    return _subscriptionStore[operation];
                }

                return new List<T>(0);
            }
        }

        /// <summary>
        /// This calls Remove, which takes the type lock itself. An unknown operation name throws
        /// the same fault as Unsubscribe.
        /// </summary>
        internal static void SubscriberFaulted(T subscriber, string operation)
        {
            SubscriptionManager<T>.Remove(subscriber, operation);
        }

        #endregion
    }
}
