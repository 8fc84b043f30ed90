/*
 * Two serializable event-argument types. The first carries an engine event's type and message,
 * plus the time the object was built. The second carries only the engine state that a state change
 * reports.
 */
using System;
using LorlaVel.StoreConnector.Core.Interfaces;

namespace LorlaVel.StoreConnector.Core
{
    [Serializable]
    public class EngineEventArgs : EventArgs
    {
        private String message;
        private EngineEventType eventType;
        /// <summary>
        /// The field initializer runs when the object is constructed, so EventTime is the moment of
        /// construction in local time, not UTC, and no caller can supply it.
        /// </summary>
        private DateTime eventTime = DateTime.Now;

        public EngineEventArgs(EngineEventType eventType, String message)
        {
            this.message = message;
            this.eventType = eventType;
        }

        public EngineEventType EventType
        {
            get { return this.eventType; }
        }

        public DateTime EventTime
        {
            get { return this.eventTime; }
        }

        public String Message
        {
            get { return this.message; }
        }
    }

    [Serializable]
    public class ConnectorStateChangeEventArgs : EventArgs
    {
        private EngineState _state;

        public ConnectorStateChangeEventArgs(EngineState state)
        {
            _state = state;
        }

        public EngineState State
        {
            get { return _state; }
        }
    }
}
