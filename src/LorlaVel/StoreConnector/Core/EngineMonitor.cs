/*
 * Passes state-change events from the engine to handlers registered on this object.
 * ProcessStateChangeEvent has the handler signature, so it can be attached to a source event. It
 * re-raises each event to its own subscribers one by one, with itself as sender. A subscriber that
 * throws is dropped, and the rest still receive the event. As a MarshalByRefObject with a null
 * lease, it can be used across application domains.
 */
using System;
using System.Linq;

namespace LorlaVel.StoreConnector.Core
{
    // Acts as a relay from the engine server to the Engine host process
    public class EngineMonitor : MarshalByRefObject
    {
        // event leapfrogging
        private ConnectorStateChangeHandler _cscHandler;

        public event ConnectorStateChangeHandler ConnectorStateChange
        {
            add
            {
                // Add and remove lock the monitor itself, so concurrent subscription changes
                // cannot lose a handler when the delegate is combined.
                lock (this)
                {
                    _cscHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _cscHandler -= value;
                }
            }
        }

        public void ProcessStateChangeEvent(object sender, ConnectorStateChangeEventArgs args)
        {
            // Copying the field first means a subscriber removed mid-loop still gets this event.
            // The list being walked cannot change underneath the loop.
            ConnectorStateChangeHandler handlers = _cscHandler;
            if (handlers != null)
            {
                foreach (Delegate d in handlers.GetInvocationList())
                {
                    ConnectorStateChangeHandler sh = (ConnectorStateChangeHandler)d;
                    try
                    {
                        sh(this, args);
                    }
                    catch (Exception)
                    {
                        // A throwing handler is unsubscribed through the locked remove accessor,
                        // so later events skip it. The loop goes on to the remaining handlers for
                        // this event.
                        ConnectorStateChange -= sh;
                    }
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            // this object lives for life of the appdomain
            return null;
        }
    }
}
