/*
 * Exposes the connector engine as a WCF service that mirrors the engine's operations. Most calls
 * pass straight through to the wrapped engine. Store key and password go to the engine's own
 * properties. Access key, custom URL and the default-URL flag are written to the engine's settings
 * object and saved at once. One service instance serves every caller, so all remote clients act on
 * the same engine.
 */
using LorlaVel.StoreConnector.Core.Interfaces;
using System;
using System.Linq;
using System.ServiceModel;

namespace LorlaVel.StoreConnector.Core
{
    /// <summary>
    /// With InstanceContextMode.Single, WCF routes every call to one object. The constructor needs
    /// an engine, so the host has to be given an already built instance rather than letting WCF
    /// create one.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ConnectorManagement : IConnectorManagement
    {
        private ConnectorEngine _engine;

        /// <summary>
        /// The engine is held for the life of the service, and every operation reads or changes it
        /// directly. No copy of any value is kept here.
        /// </summary>
        public ConnectorManagement(ConnectorEngine engine)
        {
            _engine = engine;
        }
        public string GetStoreKey()
        {
            return _engine.StoreKey;
        }

        /// <summary>
        /// Unlike the settings setters below, this and SetStorePassword call no Save here. Whether
        /// the value persists depends on the engine's property.
        /// </summary>
        public void SetStoreKey(string key)
        {
            _engine.StoreKey = key;
        }

        public string GetStorePassword()
        {
            return _engine.StorePassword;
        }

        public void SetStorePassword(string password)
        {
            _engine.StorePassword = password;
        }

        public string GetAccessKey()
        {
            return _engine.EngineSettings.AccessKey;
        }

        public void SetAccessKey(string key)
        {
            // Save follows each single change, so every setter call writes the whole settings
            // store. Setting three values means three saves.
            _engine.EngineSettings.AccessKey = key;
            _engine.EngineSettings.Save();
        }

        public string GetCustomUrl()
        {
            return _engine.EngineSettings.CustomUrl;
        }

        public void SetCustomUrl(string url)
        {
            _engine.EngineSettings.CustomUrl = url;
            _engine.EngineSettings.Save();
        }

        public bool GetUseDefaultUrl()
        {
            return _engine.EngineSettings.UseDefaultUrl;
        }

        public void SetUseDefaultUrl(bool useDefault)
        {
            _engine.EngineSettings.UseDefaultUrl = useDefault;
            _engine.EngineSettings.Save();
        }

        public EngineState GetEngineState()
        {
            return _engine.State;
        }

        public void StopProcessing()
        {
            _engine.StopProcessing();
        }
        public void StartProcessing()
        {
            _engine.StartProcessing();
        }

        /// <summary>
        /// This writes the state straight through, with no check that the transition makes sense.
        /// Any EngineState value a caller sends is assigned.
        /// </summary>
        public void SetEngineState(EngineState state)
        {
            _engine.State = state;
        }

        public RegistrationState GetRegistration()
        {
            return _engine.Registration;
        }

        public DateTime GetNextRegistration()
        {
            return _engine.NextRegistration;
        }

        public DateTime GetNextExecute()
        {
            return _engine.NextExecute;
        }

        /// <summary>
        /// This only sets the engine flag and returns. The caller does not wait for any processing
        /// run.
        /// </summary>
        public void WakeNow()
        {
            _engine.WakeNow = true;
        }

        public DateTime GetLastExecute()
        {
            return _engine.LastExecute;
        }

        public void Sleep()
        {
            _engine.Sleep();
        }

        public int GetNormalThrottle()
        {
            return _engine.NormalThrottle;
        }

        public int GetControlThrottle()
        {
            return _engine.ControlThrottle;
        }


        /// <summary>
        /// The engine's bool result is returned unchanged to the remote caller. For the getters
        /// below, the engine's DateTime is likewise returned as is.
        /// </summary>
        public bool SetSyncDate(string entityName, DateTime syncDate)
        {
            return _engine.SetSyncDate(entityName, syncDate);
        }

        public bool SetStartDate(string entityName, DateTime syncDate)
        {
            return _engine.SetStartDate(entityName, syncDate);
        }

        public DateTime GetStartDate(string entityName)
        {
            return _engine.GetStartDate(entityName);
        }

        public DateTime GetSyncDate(string entityName)
        {
            return _engine.GetSyncDate(entityName);
        }
    }
}
