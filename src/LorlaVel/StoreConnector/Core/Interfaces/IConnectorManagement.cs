/*
 * Declares the engine's state values and two matching surfaces. IConnectorEngine lists the
 * properties, methods and event the engine offers. IConnectorManagement is a WCF service contract
 * that offers the same abilities as remote operations, with properties split into Get and Set
 * calls. Adding an engine member that clients need means adding an operation here and a
 * pass-through in the management service.
 */
using System;
using System.ServiceModel;

namespace LorlaVel.StoreConnector.Core.Interfaces
{
    /// <summary>
    /// The values are numbered 0 to 7 in declaration order. Unknown is 0 and so is
    /// default(EngineState), which a fresh field or unset value reads as.
    /// </summary>
    public enum EngineState 
    { 
        Unknown, 
        Error, 
        Sleeping,
        Deactivated,
        Normal, 
        Busy, 
        Working,
        Stopped
    }

    #region IConnectorEngine

    public interface IConnectorEngine
    {        
        string StoreKey { get; set; }
        string StorePassword { get; set; }

        /// <summary>
        /// State has a setter, so any caller holding the interface can force the engine into any
        /// value, including Stopped or Error.
        /// </summary>
        LorlaVel.StoreConnector.Core.Interfaces.EngineState State { get; set; }

        RegistrationState Registration { get; }
        DateTime NextRegistration { get; }
        DateTime NextExecute { get; }

        bool WakeNow { get; set; }
        DateTime LastExecute { get; }
        void Sleep();

        int NormalThrottle { get; }
        int ControlThrottle { get; }

        /// <summary>
        /// Subscribers receive ConnectorStateChangeEventArgs carrying the new state. The engine
        /// monitor's ProcessStateChangeEvent has the matching signature.
        /// </summary>
        event ConnectorStateChangeHandler ConnectorStateChange;

        bool SetSyncDate(string entityName, DateTime syncDate);
        bool SetStartDate(string entityName, DateTime syncDate);
        DateTime GetStartDate(string entityName);
        DateTime GetSyncDate(string entityName);
    }

    #endregion    

    #region IConnectorManagement

    /// <summary>
    /// None of these operations is one-way, so a client waits for each call to complete, even void
    /// ones such as StartProcessing and Sleep.
    /// </summary>
    [ServiceContract(Namespace = "http://lorlaVel.com")]
    public interface IConnectorManagement
    {
        [OperationContract]
        string GetStoreKey();

        [OperationContract]
        void SetStoreKey(string key);

        [OperationContract]
        string GetStorePassword();

        [OperationContract]
        void SetStorePassword(string password);

        [OperationContract]
        string GetAccessKey();

        [OperationContract]
        void SetAccessKey(string key);

        [OperationContract]
        string GetCustomUrl();

        [OperationContract]
        void SetCustomUrl(string url);

        [OperationContract]
        bool GetUseDefaultUrl();

        [OperationContract]
        void SetUseDefaultUrl(bool useDefault);


        [OperationContract]
        EngineState GetEngineState();

        [OperationContract]
        void SetEngineState(EngineState state);

        [OperationContract]
        void StartProcessing();

        [OperationContract]
        void StopProcessing();


        [OperationContract]
        RegistrationState GetRegistration();

        [OperationContract]
        DateTime GetNextRegistration();

        [OperationContract]
        DateTime GetNextExecute();


        /// <summary>
        /// This operation takes no argument. It maps to setting the engine's WakeNow property to
        /// true.
        /// </summary>
        [OperationContract]
        void WakeNow();

        [OperationContract]
        DateTime GetLastExecute();

        [OperationContract]
        void Sleep();

        [OperationContract]
        int GetNormalThrottle();

        [OperationContract]
        int GetControlThrottle();


        /// <summary>
        /// The bool results of SetSyncDate and SetStartDate come straight from the engine.
        /// </summary>
        [OperationContract]
        bool SetSyncDate(string entityName, DateTime syncDate);

        [OperationContract]
        bool SetStartDate(string entityName, DateTime syncDate);
        
        [OperationContract]
        DateTime GetStartDate(string entityName);

        [OperationContract]
        DateTime GetSyncDate(string entityName);
    }

    #endregion
}
