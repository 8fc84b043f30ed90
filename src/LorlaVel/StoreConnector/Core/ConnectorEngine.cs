/*
 * Drives a store connector: it hosts the management and notification services, keeps the connector
 * registered with a remote order-processing service, and runs sync passes on a worker thread. Each
 * call to Process starts ReplicationThread. That thread checks registration and decides from
 * WakeNow, the Sleeping state, NextExecute and NextControl whether a pass is due. A full pass
 * calls CheckIn, then SyncEntity for every definition in SyncEntityDefinition.DefinitionList, then
 * CheckOut. CheckIn pulls throttles and sync profiles from the server, and UpdateProfile writes
 * those profiles into the shared definitions that SyncEntity reads. InitializeNotification must
 * run before most members, because they report through the publisher it creates, and the connector
 * assembly and type properties must be set before any data or sync call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using System.Reflection;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.OrderProcessing;
using LorlaVel.VSF.Logging;
using LorlaVel.VSF.Entities;
using LorlaVel.StoreConnector.Core.Interfaces;
using LorlaVel.StoreConnector.Core.Exceptions;

namespace LorlaVel.StoreConnector.Core
{
    /// <summary>
    /// All engine state lives in instance fields except the reentrancy flag, which is static and so
    /// is shared by every instance in the process.
    /// </summary>
    public sealed class ConnectorEngine :
        LorlaVel.StoreConnector.Core.Interfaces.IConnectorEngine
    {
        public enum ProcessOpStatus
        {
            Waiting,
            Success,
            Failure,
            TransmitFailure,
            TransmitResultsFailure
        }
        private bool _dbVersionVerified = false;
        private const int MaxRegisterAttempts = 5;
        private const int RetryRegisterMinutes = 30;

        /// <summary>
        /// Supplies the store key, password, access key and URL choice; members that read it assume
        /// it is already set. Registration replaces and saves the access key when the server
        /// returns a new one.
        /// </summary>
        private EngineSettings _engineSettings = null;
        /// <summary>
        /// With the type name below, this is what GetReplicationConnector uses to build a new
        /// replication context for every synced entity.
        /// </summary>
        private System.Reflection.Assembly _replicationConnectorAssembly = null;
        private string _replicationContextType = null;
        /// <summary>
        /// With the type name below, this is what GetDataConnector uses to create a fresh data
        /// connector for every data call.
        /// </summary>
        private System.Reflection.Assembly _dataConnectorAssembly = null;
        private string _dataConnectorType = null;

        #region Event Management
        /// <summary>
        /// Raised through RaiseStateChangeNotification, which calls each subscriber separately.
        /// </summary>
        public event ConnectorStateChangeHandler ConnectorStateChange;
        #endregion

        /// <summary>
        /// Stopped blocks Process and Sleeping makes the next pass run at once; the registration
        /// and processing paths set the other states.
        /// </summary>
        EngineState _state = EngineState.Normal;
        /// <summary>
        /// Becomes Registered only after a successful Register; ForceRegistration and an expired
        /// daily registration set it back.
        /// </summary>
        RegistrationState _registration = RegistrationState.Unregistered;
        /// <summary>
        /// MinValue makes the first control check due at once.
        /// </summary>
        DateTime _nextControl = DateTime.MinValue;
        /// <summary>
        /// Now makes the first pass a full run.
        /// </summary>
        DateTime _nextExecute = DateTime.Now;
        /// <summary>
        /// Time before which VerifyRegistrationState will not try Register again unless WakeNow is
        /// set; each failure pushes it back by the back-off schedule.
        /// </summary>
        DateTime _nextRegistrationTime = DateTime.MinValue;
        DateTime _lastExecute = DateTime.MinValue;
        /// <summary>
        /// Seconds between control checks; CheckIn replaces both throttles with values from the
        /// server.
        /// </summary>
        int _controlThrottle = 60;
        /// <summary>
        /// Seconds between full runs: 2700 s is 45 minutes.
        /// </summary>
        int _normalThrottle = 2700;

        /// <summary>
        /// Consecutive failed registrations, which pick the back-off step; ForceRegistration and a
        /// successful Register reset it to zero.
        /// </summary>
        int _registerFailures = 0;
        bool _shuttingDown = false;
        System.ServiceModel.ServiceHost _connectorManagementHost = null;
        System.ServiceModel.ServiceHost _connectorNotificationHost = null;
        INotificationEvents _notificationPublisher = null;
        Thread _workerThread = null;
        /// <summary>
        /// Static, so only one pass runs at a time across all engines in the process; Process sets
        /// it, and ReplicationThread or StopProcessing clears it.
        /// </summary>
        static private bool _replicating = false;

        /// <summary>
        /// When true, the next pass runs regardless of its schedule and registration may be tried
        /// before its due time.
        /// </summary>
        bool _wakeNow = false;
        DateTime _startSleeping = DateTime.MinValue;
        int _sleepInterval = 60;

        /// <summary>
        /// Server clock minus local UTC clock, as measured by the last registration or check-in;
        /// CheckIn adds it to its send time.
        /// </summary>
        TimeSpan _timeSync = new TimeSpan(0);

        #region Initialization
        /// <summary>
        /// Starts with the same defaults that StartProcessing restores.
        /// </summary>
        public ConnectorEngine()
        {
            InitializeSettings();
        }

        /// <summary>
        /// Returns scheduling and registration to their start values, so the next pass registers
        /// and then runs a full sync, and leaves the Stopped state. Hosts, publisher, connector
        /// settings and the static reentrancy flag are not touched.
        /// </summary>
        private void InitializeSettings()
        {
            _state = EngineState.Normal;
            _registration = RegistrationState.Unregistered;
            _nextControl = DateTime.MinValue;
            _nextExecute = DateTime.Now;
            _nextRegistrationTime = DateTime.MinValue;
            _lastExecute = DateTime.MinValue;
            _controlThrottle = 60;
            _normalThrottle = 2700;
            _registerFailures = 0;
            _startSleeping = DateTime.MinValue;
            _sleepInterval = 60;
            _dbVersionVerified = false;

            // Overrides the MinValue set above with the current time, so registration is due at
            // once.
            _nextRegistrationTime = DateTime.Now;
            _wakeNow = false;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Seconds, as last received from CheckIn; ReplicationThread adds it to the current time to
        /// schedule the next full run.
        /// </summary>
        public int NormalThrottle
        {
            get { return _normalThrottle; }
        }

        public int ControlThrottle
        {
            get { return _controlThrottle; }
        }

        /// <summary>
        /// Setting this true makes the next Process pass run immediately; ReplicationThread clears
        /// it once the pass commits to running.
        /// </summary>
        public bool WakeNow
        {
            get { return _wakeNow; }
            set { _wakeNow = value; }
        }

        public DateTime LastExecute
        {
            get
            {
                return _lastExecute;
            }
            set
            {
                _lastExecute = value;
            }
        }

        public DateTime NextRegistration
        {
            get
            {
                return _nextRegistrationTime;
            }
            set
            {
                _nextRegistrationTime = value;
            }
        }

        public DateTime NextExecute
        {
            get
            {
                return _nextExecute;
            }
            set
            {
                _nextExecute = value;
            }
        }

        public DateTime NextControl
        {
            get
            {
                return _nextControl;
            }
            set
            {
                _nextControl = value;
            }
        }

        public RegistrationState Registration
        {
            get { return _registration; }
            set { _registration = value; }
        }

        public EngineSettings EngineSettings
        {
            get { return _engineSettings; }
            set { _engineSettings = value; }
        }

        /// <summary>
        /// This and the next three properties can only be set from outside; only the connector
        /// creation methods below read them.
        /// </summary>
        public Assembly ReplicationConnectorAssembly
        {
            private get { return _replicationConnectorAssembly; }
            set { _replicationConnectorAssembly = value; }
        }

        public string ReplicationContextType
        {
            private get { return _replicationContextType; }
            set { _replicationContextType = value; }
        }

        public Assembly DataConnectorAssembly
        {
            private get { return _dataConnectorAssembly; }
            set { _dataConnectorAssembly = value; }
        }

        public string DataConnectorType
        {
            private get { return _dataConnectorType; }
            set { _dataConnectorType = value; }
        }

        /// <summary>
        /// Null until InitializeNotification runs.
        /// </summary>
        public INotificationEvents NotificationPublisher
        {
            get { return _notificationPublisher; }
        }

        #endregion

        #region Management Service
        /// <summary>
        /// Reopens the management host on every call by closing any existing one first, so repeated
        /// calls do not leave two hosts open.
        /// </summary>
        public void InitializeManagement(string connectorName)
        {
            if (_connectorManagementHost != null)
            {
                _connectorManagementHost.Close();
            }

            NetTcpBinding binding = new NetTcpBinding();

            // The host is given this one object rather than a type, so a single service instance
            // bound to this engine serves every call.
            ConnectorManagement connectorManagement = new ConnectorManagement(this);

            _connectorManagementHost = new ServiceHost(
                    connectorManagement,
                    new Uri("net.tcp://connector-host.example/ConnectorManagement"));

            // The endpoint address is connectorName resolved against the base address, so each
            // connector name gets its own endpoint.
            _connectorManagementHost.AddServiceEndpoint(typeof(IConnectorManagement), binding, connectorName);

            // Enable metadata explchange
            System.ServiceModel.Description.ServiceMetadataBehavior smbBehavior =
                _connectorManagementHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>(); 
            // HTTP GET metadata is added only when no metadata behavior is present, so an existing
            // one is kept as configured.
            if (smbBehavior == null)
            {
                smbBehavior =
                    new System.ServiceModel.Description.ServiceMetadataBehavior();
                smbBehavior.HttpGetEnabled = true;
                smbBehavior.HttpGetUrl = new Uri("http://connector-host.example/ConnectorManagement");
                _connectorManagementHost.Description.Behaviors.Add(smbBehavior);
            }                    

            // Opened last, once the endpoint and behaviors are in place.
            _connectorManagementHost.Open();
        }

        /// <summary>
        /// Reopens the notification host in the same close-then-create way, then creates the
        /// publisher that the rest of the class reports through.
        /// </summary>
        public void InitializeNotification(string connectorName)
        {
            if (_connectorNotificationHost != null)
            {
                _connectorNotificationHost.Close();
            }

            NetTcpBinding binding = new NetTcpBinding();

            // A port of its own (809; management has net.tcp's default, 808): Mono's net.tcp
            // transport does not share one port between two hosts.
            _connectorNotificationHost = new ServiceHost(
                    typeof(NotificationSubscriptionManager),
                    new Uri("net.tcp://connector-host.example:809/ConnectorNotification"));

            // Uses the same relative addressing as the management endpoint.
            _connectorNotificationHost.AddServiceEndpoint(typeof(INotificationPublisher), binding, connectorName);

            // Enable metadata explchange
            System.ServiceModel.Description.ServiceMetadataBehavior smbBehavior =
                _connectorNotificationHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();
            if (smbBehavior == null)
            {
                smbBehavior =
                    new System.ServiceModel.Description.ServiceMetadataBehavior();
                smbBehavior.HttpGetEnabled = true;
                smbBehavior.HttpGetUrl = new Uri("http://connector-host.example/ConnectorNotification");
                _connectorNotificationHost.Description.Behaviors.Add(smbBehavior);
            }

            _connectorNotificationHost.Open();

            // Every notification call in this class goes through this object, so those members
            // throw a null reference until this line has run.
            _notificationPublisher = new NotificationPublisherService();
        }
        #endregion

        /// <summary>
        /// Only resets the schedule and state; the work itself starts the next time Process is
        /// called.
        /// </summary>
        public void StartProcessing()
        {
            InitializeSettings();
        }

        /// <summary>
        /// Aborting then joining waits for the thread to end. An abort that lands before the
        /// thread's try block skips its finally block, so the reentrancy flag is cleared here. The
        /// Stopped state then makes later Process calls return at once.
        /// </summary>
        public void StopProcessing()
        {
            if (_workerThread != null)
            {
                try
                {
                    _workerThread.Abort();
                    _workerThread.Join();
                    _replicating = false;
                }
                catch (Exception loggerException)
                {
                    Logger.LogException(LogCategory.ConnectorEngine, loggerException, "ConnectorEngine.StopProcessing");
                }
                _workerThread = null;
            }
            // Set even when no thread was running; only InitializeSettings, through
            // StartProcessing, clears it again.
            _state = EngineState.Stopped;
        }

        #region Sync Status Management
        /// <summary>
        /// Looks up the EntitySyncStatus whose Name equals value through a newly created data
        /// connector; a null result means no record exists yet.
        /// </summary>
        private EntitySyncStatus LoadSyncStatusByEntityName(string value)
        {
            System.Collections.Generic.List<string> nameProps = new System.Collections.Generic.List<string>(1);
            nameProps.Add("Name");

            System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>(1);
            values.Add(value);

            return GetDataConnector().GetDirectMapper<EntitySyncStatus>().Load(null, nameProps, values);
        }

        /// <summary>
        /// Returns the earliest of LastExport, LastImport and LastDeleteExport, or the minimum date
        /// when no record exists. Example: export on day 10, import on day 8 and delete-export on
        /// day 12 give day 8.
        /// </summary>
        public DateTime GetSyncDate(string entityName)
        {
            EntitySyncStatus status = LoadSyncStatusByEntityName(entityName);
            if (status == null)
            {
                return EntitySyncStatus.MinimumEntitySyncDate;
            }
            System.DateTime _return = status.LastExport ?? EntitySyncStatus.MinimumEntitySyncDate;
            // DateTime.CompareTo(object) ranks a boxed null below any date, so a missing date here
            // also makes the result the minimum date.
            if (_return.CompareTo(status.LastImport) > 0)
            {
                _return = status.LastImport ?? EntitySyncStatus.MinimumEntitySyncDate;
            }
            if (_return.CompareTo(status.LastDeleteExport) > 0)
            {
                _return = status.LastDeleteExport ?? EntitySyncStatus.MinimumEntitySyncDate;
            }
            return _return;
        }

        /// <summary>
        /// Returns InitializeDate, or the minimum date when there is no record or no start date.
        /// </summary>
        public DateTime GetStartDate(string entityName)
        {
            EntitySyncStatus status = LoadSyncStatusByEntityName(entityName);

            if (status == null)
            {
                return EntitySyncStatus.MinimumEntitySyncDate;
            }
            return status.InitializeDate ?? EntitySyncStatus.MinimumEntitySyncDate;
        }

        /// <summary>
        /// Sets all three sync dates to one value, never earlier than the entity's start date, and
        /// saves. Returns false after an error notification when the save fails.
        /// </summary>
        public bool SetSyncDate(string entityName, DateTime syncDate)
        {
            EntitySyncStatus status = LoadSyncStatusByEntityName(entityName);
            if (status == null)
            {
                // A new record starts at the minimum date, so any sync date at or after the
                // minimum is accepted as given.
                status = new EntitySyncStatus();
                status.Name = entityName;
                status.InitializeDate = EntitySyncStatus.MinimumEntitySyncDate;
            }
            // Clamps the sync date to the start date: with InitializeDate on day 10, a request for
            // day 4 stores day 10.
            if (syncDate.CompareTo(status.InitializeDate ?? EntitySyncStatus.MinimumEntitySyncDate) < 0)
            {
                syncDate = status.InitializeDate ?? EntitySyncStatus.MinimumEntitySyncDate;
            }
            // The three dates move together, backward as well as forward, and the import timestamp
            // and id restart from zero.
            status.LastDeleteExport = syncDate;
            status.LastExport = syncDate;
            status.LastImport = syncDate;
            status.LastImportTimeStamp = 0;
            status.LastImportId = 0;
            // Only the save is guarded; an exception while loading the record propagates to the
            // caller.
            try
            {
                GetDataConnector().GetDirectMapper<EntitySyncStatus>().Save(status);
            }
            catch (Exception)
            {
                this._notificationPublisher.ConnectorErrorNotification(string.Format("Unable to save sync date for entity {0}", entityName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the start date, clamped to the minimum date, and raises any sync date that falls
        /// before it. Returns false after an error notification when the save fails.
        /// </summary>
        public bool SetStartDate(string entityName, DateTime startDate)
        {
            EntitySyncStatus status = LoadSyncStatusByEntityName(entityName);
            if (status == null)
            {
                status = new EntitySyncStatus();
                status.Name = entityName;
                status.LastImportTimeStamp = 0;
                // LocalId is set through EntityHelper.SetProperty rather than a typed property.
                EntityHelper.SetProperty(status, "LocalId", 0);
            }

            // A start before the minimum date is raised to the minimum date.
            if (startDate.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
            {
                startDate = EntitySyncStatus.MinimumEntitySyncDate;
            }

            status.InitializeDate = startDate;

            // Each date is raised to the start date when it is missing or earlier, and later dates
            // are kept. Example: start on day 10 with LastExport on day 5 and LastImport on day 20
            // gives export day 10 and import day 20.
            if (status.LastDeleteExport == null || status.LastDeleteExport.Value < startDate)
                status.LastDeleteExport = startDate;

            if (status.LastExport == null || status.LastExport.Value < startDate)
                status.LastExport = startDate;

            if (status.LastImport == null || status.LastImport.Value < startDate)
                status.LastImport = startDate;

            try
            {
                this.GetDataConnector().GetDirectMapper<EntitySyncStatus>().Save(status);
            }
            catch (Exception)
            {
                this._notificationPublisher.ConnectorErrorNotification(string.Format("Unable to save start date for entity {0}", entityName));
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Runs the imports and exports that the entity's current profile allows, then returns the
        /// sum of the two count variables. Exceptions are reported and rethrown.
        /// </summary>
        public int SyncEntity(SyncEntityDefinition entity)
        {
            int imported = 0;
            int exported = 0;

            this._notificationPublisher.ConnectorTraceNotification(string.Format(
                    "Syncing {0} - Master: {1}, Direction: {2}, Type: {3}",
                    entity.Entity,
                    entity.Master,
                    entity.Direction,
                    entity.Type));

            IReplicationContext replConnector = null;
            OrderProcessingSoapClient client = null;
            try
            {
                // A new service client and a new replication context are made for each entity and
                // released in the finally block.
                client = LorlaVel.VSF.DataStore.Services.GetOrderProcessingService(this._engineSettings.StoreKey, this._engineSettings.StorePassword,
                    this._engineSettings.UseDefaultUrl ? null : this._engineSettings.CustomUrl);
                replConnector = this.GetReplicationConnector();
                // The context receives the publisher, the client and a fresh data connector before
                // any import or export runs.
                replConnector.NotificationPublisher = this._notificationPublisher;
                replConnector.Client = client;
                replConnector.DataConnector = this.GetDataConnector();

                // An entity name with no case here does nothing and returns 0.
                switch (entity.Entity)
                {
                    case SyncEntityName.Customer:
                        {
                            // Only SyncType.Update is acted on, and when both directions are set
                            // the import runs before the export.
                            if (entity.Type.HasFlag(SyncType.Update))
                            {

                                if (entity.Direction.HasFlag(SyncDirection.Import))
                                {
                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Importing Customers..."));

                                    imported = replConnector.CustomerImports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Imported {0} customers.",
                                            imported));

                                }

                                if (entity.Direction.HasFlag(SyncDirection.Export))
                                {
                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Exporting Customers..."));

                                    exported = replConnector.CustomerExports(entity.Master);
                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Exported {0} customers.",
                                            exported));

                                }

                            }

                            break;
                        }
                    case SyncEntityName.ProductContent:
                        {

                            if (entity.Type.HasFlag(SyncType.Update))
                            {

                                if (entity.Direction.HasFlag(SyncDirection.Import))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Importing Product Content..."));

                                    imported = replConnector.ProductContentImports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Imported {0} product content.",
                                            imported));

                                }

                                if (entity.Direction.HasFlag(SyncDirection.Export))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Exporting Product Content..."));

                                    exported = replConnector.ProductContentExports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Exported {0} product content.",
                                            exported));

                                }

                            }
                            break;
                        }
                    case SyncEntityName.ProductData:
                        {

                            if (entity.Type.HasFlag(SyncType.Update))
                            {

                                if (entity.Direction.HasFlag(SyncDirection.Import))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Importing Product Data..."));

                                    imported = replConnector.ProductDataImports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Imported {0} product data.",
                                            imported));

                                }

                                if (entity.Direction.HasFlag(SyncDirection.Export))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Exporting Product Data..."));

                                    exported = replConnector.ProductDataExports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Exported {0} product data.",
                                            exported));
                                }

                            }
                            break;
                        }
                    case SyncEntityName.SaleTransaction:
                        {

                            if (entity.Type.HasFlag(SyncType.Update))
                            {

                                if (entity.Direction.HasFlag(SyncDirection.Import))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Importing Sales Transactions..."));

                                    imported = replConnector.TransactionImports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Imported {0} sales transactions.",
                                            imported));

                                    // Sales transactions and fulfillments are imported in the same
                                    // pass, transactions first.
                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Importing Fulfillments..."));

                                    imported = replConnector.FulfillmentImports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Imported {0} fulfillments.",
                                            imported));

                                }

                                if (entity.Direction.HasFlag(SyncDirection.Export))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Exporting Sales Transactions..."));

                                    exported = replConnector.TransactionExports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Exported {0} sales transactions.",
                                            exported));

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Exporting Fulfillments..."));

                                    imported = replConnector.FulfillmentExports(entity.Master);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Exported {0} fulfillments.",
                                            imported));

                                }

                            }
                            break;
                        }
                    case SyncEntityName.InventoryTransaction:
                        {

                            if (entity.Type.HasFlag(SyncType.Update))
                            {

                                if (entity.Direction.HasFlag(SyncDirection.Import))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Importing Inventory Transactions..."));

                                    // Inventory passes SyncMaster.Store in place of the profile's
                                    // Master, and does so in both directions.
                                    imported = replConnector.InventoryImports(SyncMaster.Store);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Imported {0} inventory transactions.",
                                            imported));

                                }

                                if (entity.Direction.HasFlag(SyncDirection.Export))
                                {

                                    this._notificationPublisher.ConnectorTraceNotification(string.Format("Exporting Inventory Transactions..."));

                                    exported = replConnector.InventoryExports(SyncMaster.Store);

                                    this._notificationPublisher.ConnectorInformationNotification(string.Format("Exported {0} inventory transactions.",
                                            exported));

                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception _e)
            {
                // Reports the message, stack trace and entity before rethrowing. ReplicationThread
                // then ends the pass, skips the remaining entities and CheckOut, and sets Error.
                this._notificationPublisher.ConnectorErrorNotification(string.Format("Sync Entity - Exception {0} @ {1} processing entity: {2}",
                        _e.Message,
                        _e.StackTrace,
                        (entity != null) ? entity.Entity.ToString() : "<Unknownn>"));

                throw;
            }
            finally
            {
                // Runs on success and on failure; either object stays null if creating it threw.
                if (replConnector != null)
                {
                    replConnector.Dispose();
                }
                if (client != null)
                {
                    client.Close();
                }
            }


            return exported + imported;
        }

        #region Registration Methods

        /// <summary>
        /// Returns true when the engine is registered or a registration attempt now succeeds.
        /// Otherwise it schedules the next attempt with back-off and returns false.
        /// </summary>
        private bool VerifyRegistrationState()
        {

            // A registration lasts one day, and until then this returns true without contacting
            // the server.
            if (this._registration == RegistrationState.Registered)
            {
                DateTime now = DateTime.Now;
                if (now < this._nextRegistrationTime)
                {
                    return true;
                }
                _notificationPublisher.ConnectorTraceNotification(
                    string.Format("Daily registration has expired, re-register - now = {0}, next registration = {1}", now, this._nextRegistrationTime));
                // Resets the due time to now, so the check below passes and Register is tried at
                // once.
                this.ForceRegistration();
            }

            // An unregistered engine waits until its due time unless WakeNow is set.
            if (DateTime.Compare(DateTime.Now, _nextRegistrationTime) < 0 && !this._wakeNow)
            {
                return false;
            }

            this._notificationPublisher.ConnectorVerboseNotification(string.Format("Attempting registration for store {0}.", _engineSettings.StoreKey));

            if (Register())
            {
                return true;
            }
            else
            {
                // Clearing WakeNow means a wake request gets only one early attempt.
                this._wakeNow = false;

                this._registerFailures++;
                // Back-off by consecutive failures: 1–3 retry after 1 minute, 4–6 after 5 minutes,
                // 7–12 after 1 hour, then daily. A deactivated engine waits 1 hour for up to 12
                // failures, then a day. Example: the 5th failure schedules the next try 5 minutes
                // out.
                if (this._state == EngineState.Deactivated)
                {
                    if (this._registerFailures <= 12)
                    {
                        this._nextRegistrationTime = DateTime.Now.AddHours(1.0f);
                    }
                    else
                    {
                        this._nextRegistrationTime = DateTime.Now.AddDays(1.0f);
                    }
                }
                else if (this._registerFailures <= 3)
                {
                    this._nextRegistrationTime = DateTime.Now.AddMinutes(1.0f);
                }
                else if (this._registerFailures <= 6)
                {
                    this._nextRegistrationTime = DateTime.Now.AddMinutes(5.0f);
                }
                else if (this._registerFailures <= 12)
                {
                    this._nextRegistrationTime = DateTime.Now.AddHours(1.0f);
                }
                else
                {
                    this._nextRegistrationTime = DateTime.Now.AddDays(1.0f);
                }
                _notificationPublisher.ConnectorWarningNotification(
                    string.Format("Registration failed for store {0} - {1} consecutive failures, next registration attempt at {2}.",
                    _engineSettings.StoreKey, this._registerFailures, this._nextRegistrationTime));

            }
            return false;
        }

        /// <summary>
        /// Makes registration due immediately and restarts the failure count, so the next pass
        /// registers from the first back-off step.
        /// </summary>
        protected void ForceRegistration()
        {
            this._registration = RegistrationState.Unregistered;
            this._registerFailures = 0;
            this._nextRegistrationTime = DateTime.Now;
        }

        /// <summary>
        /// Registers this machine with the order-processing service and records the clock offset.
        /// On success it stores any new access key, sets Normal and marks the registration valid
        /// for a day. Any failure or exception returns false.
        /// </summary>
        public bool Register()
        {
            try
            {
                _notificationPublisher.ConnectorTraceNotification(string.Format("Registering Store {0} with lorlaVel. Attempt #{1}",
                        _engineSettings.StoreKey, _registerFailures));

                DateTime timeSent = DateTime.UtcNow;
                OrderProcessingSoapClient _svc = GetOrderProcessingService();

                string version = this.GetType().Assembly.GetName().Version.ToString();
                // Reports the first address the host name resolves to; an empty list throws, and
                // the catch below turns that into a false result.
                string address = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList[0].ToString();

                ProblemReport[] problems;
                // Sends the saved access key and the local UTC send time; the service returns its
                // receive time, possibly a new access key, and a list of problems.
                RegisterStatus registerStatus = _svc.RegisterConnector(
                        out DateTime timeReceived,
                        out string accessKey,
                        out problems,
                        _engineSettings.AccessKey,
                        Environment.MachineName,
                        version,
                        address,
                        timeSent);

                // When the key is rejected, the problems are listed and the call is repeated once
                // with an empty key.
                if (registerStatus == RegisterStatus.InvalidKey)
                {
                    _notificationPublisher.ConnectorWarningNotification(
                            "Access key was rejected - will retry blank key.");

                    foreach (ProblemReport _p in problems)
                    {
                        _notificationPublisher.ConnectorInformationNotification(string.Format("Problem {0}: {1}", _p.Number, _p.Message));
                    }

                    // The retry's own send time measures the clock offset.
                    timeSent = DateTime.UtcNow;
                    registerStatus = _svc.RegisterConnector(
                            out timeReceived,
                            out accessKey,
                            out problems,
                            "",
                            Environment.MachineName,
                            version,
                            address,
                            timeSent);
                }
                _svc.Close();

                if (registerStatus == RegisterStatus.Success)
                {
                    // Offset example: a call sent at local UTC time t that the server stamps at t
                    // + 5 s gives +5 s, which CheckIn later adds to its send time.
                    this._timeSync = timeReceived.Subtract(timeSent);

                    SetEngineState(EngineState.Normal);
                    // Only a non-empty returned key replaces the stored one and is saved.
                    if (!string.IsNullOrEmpty(accessKey))
                    {
                        _engineSettings.AccessKey = accessKey;
                        _engineSettings.Save();
                    }

                    _notificationPublisher.ConnectorInformationNotification(
                            string.Format("Store connector successfully registered with store key {0} - time differential: {1}.",
                                    _engineSettings.StoreKey, this._timeSync));

                    this._registration = RegistrationState.Registered;
                    this._registerFailures = 0;
                    // VerifyRegistrationState trusts this registration until one day from now.
                    this._nextRegistrationTime = DateTime.Now.AddDays(1);
                    return true;
                }
                else if (registerStatus == RegisterStatus.Deactivated)
                {
                    // Deactivated switches VerifyRegistrationState to its slower retry schedule.
                    _state = EngineState.Deactivated;
                }
                else if (registerStatus == RegisterStatus.Busy)
                {
                    _state = EngineState.Busy;
                }
                else
                {
                    _state = EngineState.Error;
                }
                // The failed state is set above without its event, which is raised once here.
                RaiseStateChangeNotification();

                _notificationPublisher.ConnectorErrorNotification(
                        string.Format("Registation failed for store {0} with status {1}.", _engineSettings.StoreKey, registerStatus));

                foreach (ProblemReport _p in problems)
                {
                    _notificationPublisher.ConnectorInformationNotification(string.Format("Problem {0}: {1}", _p.Number, _p.Message));
                }
            }
            catch (Exception _ex)
            {
                _notificationPublisher.ConnectorErrorNotification(
                    string.Format("Exception ({0}) registering with lorlaVel.  {1}", _ex.GetType().Name, _ex.Message));
            }
            // Reached on every non-success status and after any exception.
            return false;
        }

        /// <summary>
        /// Asks the server whether a full pass should run now. A failed call or an exception forces
        /// re-registration, sets Error and returns false.
        /// </summary>
        public bool ControlRequestsCheckin()
        {
            _notificationPublisher.ConnectorTraceNotification(
                    string.Format("ControlCheckIn in with lorlaVel for store {0}.", _engineSettings.StoreKey));
            try
            {
                OrderProcessingSoapClient _svc = GetOrderProcessingService();

                // A false call result means the check itself failed, which is separate from the
                // server's checkInNow answer.
                if (!_svc.CheckInControl(
                        out bool checkInNow,
                        out ProblemReport[] problems,
                        _engineSettings.AccessKey))

                {
                    _svc.Close();
                    foreach (ProblemReport _p in problems)
                    {
                        _notificationPublisher.ConnectorErrorNotification(
                                string.Format("Error in Control Check In: {0} - {1}", _p.Number, _p.Message));
                    }
                    // Try to re-register
                    this.ForceRegistration();
                    this.SetEngineState(EngineState.Error);
                    return false;
                }

                _svc.Close();
                // The server's answer decides whether ReplicationThread runs a full pass before
                // NextExecute.
                return checkInNow;
            }
            catch (Exception _ex)
            {
                _notificationPublisher.ConnectorErrorNotification(
                        string.Format("Error in Control Check In: {0}", _ex.Message));
                // Try to re-register
                this.ForceRegistration();
                this.SetEngineState(EngineState.Error);
                return false;
            }
        }

        /// <summary>
        /// Opens a pass with the server after checking the database version. It takes new
        /// throttles, sync profiles and clock offset from the reply, and returns false when the
        /// pass must not go on.
        /// </summary>
        public bool CheckIn()
        {
            // A database version mismatch returns false before the server is contacted, without
            // changing state or registration.
            if (!this.GetDataConnector().CheckVersion(
                    out int _dbMajorV, out int _dbMinorV, out int _dbBuildV,
                    out int _softMajorV, out int _softMinorV, out int _softBuildV))
            {
                this._notificationPublisher.ConnectorErrorNotification(
                        string.Format("Connector requires database version {0}.{1}.{2}.  Current database version is {3}.{4}.{5}.",
                                _softMajorV, _softMinorV, _softBuildV, _dbMajorV, _dbMinorV, _dbBuildV));
                return false;
            }

            this._notificationPublisher.ConnectorTraceNotification(
                    string.Format("Check In in with lorlaVel at Store {0}.", _engineSettings.StoreKey));
            try
            {
                OrderProcessingSoapClient _svc = GetOrderProcessingService();
                ProblemReport[] _problems;
                // The send time is shifted by the stored offset, so the server receives it on its
                // own clock.
                var timeSent = DateTime.UtcNow;
                CheckInStatus checkInStatus = _svc.CheckIn(
                        out DateTime timeReceived,
                        out SyncProfile[] _syncProfiles,
                        out int normalThrottle,
                        out int controlThrottle,
                        out _problems,
                        _engineSettings.AccessKey,
                        timeSent.Add(this._timeSync));
                _svc.Close();

                // Busy fails the check-in but keeps the registration.
                if (checkInStatus == CheckInStatus.Busy)
                {
                    _notificationPublisher.ConnectorErrorNotification(
                            string.Format("Check In failure for store {0} - System is busy...", _engineSettings.StoreKey));
                    return false;
                }
                else if (checkInStatus == CheckInStatus.InvalidKey ||
                          checkInStatus == CheckInStatus.NotActive)
                {
                    _notificationPublisher.ConnectorErrorNotification(
                            string.Format("Check In failure for store {0}", _engineSettings.StoreKey));
                    foreach (ProblemReport _p in _problems)
                    {
                        _notificationPublisher.ConnectorInformationNotification(string.Format("Problem {0}: {1}", _p.Number, _p.Message));
                    }
                    // Invalidate the registration state so that you can try again
                    this.ForceRegistration();
                    return false;
                }

                // Update from server
                this._normalThrottle = normalThrottle;
                // Any other status counts as success, and the throttles, profiles and offset from
                // the reply are applied.
                this._controlThrottle = controlThrottle;

                this.UpdateProfile(_syncProfiles);

                // Measured against the unshifted send time, so this is a fresh offset rather than
                // a correction of the old one.
                this._timeSync = timeReceived.Subtract(timeSent);
                _notificationPublisher.ConnectorInformationNotification(
                        string.Format("Successful Check In with lorlaVel at Store {0} - time difference = {1}.", _engineSettings.StoreKey, this._timeSync));
                return true;
            }
            catch (Exception _ex)
            {
                _notificationPublisher.ConnectorErrorNotification(
                        string.Format("Error in Check In: {0}", _ex.Message));
                // Unlike a Busy or rejected-key reply, an exception also sets Error before
                // re-registration is forced.
                this.SetEngineState(EngineState.Error);
                this.ForceRegistration();
                return false;
            }
        }

        /// <summary>
        /// Closes the pass with the server, setting Normal on success and Error on failure. It has
        /// no catch of its own, so an exception reaches ReplicationThread, which logs it and sets
        /// Error.
        /// </summary>
        public bool CheckOut()
        {
            _notificationPublisher.ConnectorTraceNotification(
                string.Format("Check out in with lorlaVel at Store {0}.", _engineSettings.StoreKey));
            OrderProcessingSoapClient _svc = GetOrderProcessingService();

            if (!_svc.CheckOut(
                    out ProblemReport[] _problems,
                    _engineSettings.AccessKey))
            {
                _svc.Close();
                _notificationPublisher.ConnectorErrorNotification(
                        string.Format("Check out failure for store {0}", _engineSettings.StoreKey));

                foreach (ProblemReport _p in _problems)
                {
                    _notificationPublisher.ConnectorInformationNotification(string.Format("Problem {0}: {1}", _p.Number, _p.Message));
                }
                SetEngineState(EngineState.Error);

                return false;
            }
            _svc.Close();
            SetEngineState(EngineState.Normal);
            _notificationPublisher.ConnectorInformationNotification(string.Format("Successful check out with lorlaVel at Store {0}.", _engineSettings.StoreKey));
            return true;
        }


        #endregion

        #region State related methods
        /// <summary>
        /// Raises the event on every call, even when the state is unchanged.
        /// </summary>
        private void SetEngineState(EngineState state)
        {
            _state = state;
            RaiseStateChangeNotification();
        }

        public void RaiseStateChangeNotification()
        {
            ConnectorStateChangeEventArgs notificationArgs = new ConnectorStateChangeEventArgs(_state);
            if (ConnectorStateChange != null)
            {
                // Each delegate is invoked alone, so an exception from one handler is logged and
                // the remaining handlers still run.
                foreach (Delegate d in ConnectorStateChange.GetInvocationList())
                {
                    ConnectorStateChangeHandler handler = (ConnectorStateChangeHandler)d;
                    try
                    {
                        Logger.LogTrace(LogCategory.ConnectorEngine, LogTraceLevel.Information, "ConnectorEngine.RaiseStateChangeNotification",
                                "Event notification for {0} - state changed {1}", handler.Method.Name, this._state);
                        handler(this, notificationArgs);
                    }
                    catch (Exception E)
                    {
                        Logger.LogException(LogCategory.ConnectorEngine, E, "Exception in notification event handler {0}.{1} - ({2})",
                                handler.Target.GetType().Name, handler.Method.Name, this._state);
                    }
                }
            }
        }
        #endregion

        #region Processing

        /// <summary>
        /// Setting this raises the state-change event through SetEngineState.
        /// </summary>
        public EngineState State
        {
            get
            {
                return this._state;
            }
            set
            {
                SetEngineState(value);
            }
        }

        /// <summary>
        /// Starts one replication pass on a new thread unless a pass is already running or the
        /// engine is stopped; it returns without waiting.
        /// </summary>
        public void Process()
        {
            // Returns at once while any engine's pass is still running.
            if (_replicating)
            {
                // No reentrancy please!
                return;
            }
            _replicating = true;
            // The flag must be cleared here, because no thread will start to clear it.
            if (_state == EngineState.Stopped)
            {
                _replicating = false;
                return;
            }
            _workerThread = new Thread(new ParameterizedThreadStart(ReplicationThread));
            _workerThread.Name = "ConnectorEngine Processing";
            _workerThread.Start(this);
        }

        /// <summary>
        /// Runs one pass for the engine passed in. It registers if needed, decides whether work is
        /// due, and runs CheckIn, every entity sync and CheckOut. In the finally block it
        /// reschedules the next control check and full run.
        /// </summary>
        static private void ReplicationThread(object threadData)
        {
            ConnectorEngine engine = threadData as ConnectorEngine;
            // The early exits before the try block clear the flag themselves, because the finally
            // block below covers only the try.
            if (engine == null)
            {
                _replicating = false;
                return;
            }

            // With no store key, no pass is attempted.
            if (string.IsNullOrEmpty(engine.EngineSettings.StoreKey))
            {
                _replicating = false;
                return;
            }

            // When registration is missing or fails, the pass ends here and the schedule is not
            // advanced.
            if (!engine.VerifyRegistrationState())
            {
                _replicating = false;
                return;
            }

            int nTotalProcessed = 0;

            // A sleeping engine keeps its state for the check below, which wakes it.
            if (engine.State != EngineState.Sleeping)
            {
                engine.SetEngineState(EngineState.Normal);
            }

            try
            {
                DateTime _now = DateTime.Now;
                bool doRun = false;
                // Priority: WakeNow first, then a sleeping engine, then a due full run, then a due
                // control check whose outcome the server decides. With the default throttles, that
                // means control checks every 60 s and full runs every 2700 s.
                if (engine.WakeNow)
                {
                    doRun = true;
                }
                else if (engine.State == EngineState.Sleeping)
                {
                    // Waking goes through the property, so it raises the event, and the run is
                    // marked due now.
                    engine.State = EngineState.Normal;
                    engine.NextExecute = DateTime.Now;
                    doRun = true;
                }
                else if (_now >= engine.NextExecute)
                {
                    doRun = true;
                }
                else if (_now >= engine.NextControl)
                {
                    doRun = engine.ControlRequestsCheckin();
                }

                // Returning here still runs the finally block, which reschedules the control
                // check.
                if (!doRun) return;

                engine.WakeNow = false;

                engine.SetEngineState(EngineState.Working);

                // A failed check-in ends the pass without syncing or checking out, and the finally
                // block still reschedules.
                if (!engine.CheckIn())
                    return;

                engine.LastExecute = DateTime.Now;

                // CheckIn has already written the server's profiles into these definitions.
                foreach (SyncEntityDefinition entity in SyncEntityDefinition.DefinitionList)
                {
                    nTotalProcessed += engine.SyncEntity(entity);
                }

                engine.CheckOut();
            }
            catch (ThreadAbortException)
            {
                // Just log it as a trace, otherwise we will see it as an exception every time the program stops
                Logger.LogTrace(LogCategory.ConnectorEngine, "ReplicationThread", "Aborting...");
            }
            catch (Exception _e)
            {
                // Any other failure, including an exception rethrown by SyncEntity, is logged and
                // leaves the engine in Error.
                Logger.LogException(LogCategory.ConnectorEngine, _e, "ConnectorService.Process");
                engine.SetEngineState(EngineState.Error);
            }
            finally
            {
                // Update control status check
                if (engine.NextControl < DateTime.Now)
                {
                    // A time is moved forward only when it has already passed, so a later time set
                    // elsewhere survives; with a 60 s throttle the next check falls one minute
                    // out.
                    engine.NextControl = DateTime.Now.AddSeconds(engine.ControlThrottle);
                }

                // Update processing time
                if (engine.NextExecute < DateTime.Now)
                {
                    // With the 2700 s default, the next full run falls 45 minutes after this pass.
                    // A run forced by WakeNow or a control check does not move a NextExecute that
                    // is still in the future.
                    engine.NextExecute = DateTime.Now.AddSeconds(engine.NormalThrottle);
                }
                // Cleared last, so Process cannot start a new thread before the schedule has been
                // updated.
                _replicating = false;
            }
        }
        #endregion

        #region Profile Management

        /// <summary>
        /// Applies server profiles to the shared entity definitions, limiting each to the
        /// directions and masters the definition allows. Definitions with no profile are turned
        /// off.
        /// </summary>
        public void UpdateProfile(SyncProfile[] profiles)
        {
            foreach (SyncEntityDefinition entity in SyncEntityDefinition.DefinitionList)
            {
                SyncProfile profile = null;
                // The first profile whose entity name matches by enum name string is used.
                foreach (SyncProfile p in profiles)
                {
                    if (String.Compare(p.EntityName.ToString(), entity.Entity.ToString()) == 0)
                    {
                        profile = p;
                        break;
                    }
                }

                // An entity with no matching profile is switched off until a later profile names
                // it.
                if (profile == null)
                {
                    entity.Direction = SyncDirection.None;
                    entity.Master = SyncMaster.None;
                    continue;
                }

                // The masks keep only what the definition allows: a profile of Import|Export
                // against an Import-only mask leaves Import.
                entity.Direction = profile.Direction & entity.DirectionMask;
                entity.Master = profile.Master & entity.MasterMask;
            }
        }
        #endregion

        #region Connector Settings Properties
        public void Shutdown()
        {
            _shuttingDown = true;
        }

        /// <summary>
        /// These setters save the settings immediately.
        /// </summary>
        public string StoreKey
        {
            get { return this._engineSettings.StoreKey; }
            set
            {
                _engineSettings.StoreKey = value;
                _engineSettings.Save();
            }
        }

        public string StorePassword
        {
            get { return this._engineSettings.StorePassword; }
            set
            {
                _engineSettings.StorePassword = value;
                _engineSettings.Save();
            }
        }
        #endregion


        #region Sleeping
        /// <summary>
        /// The next pass finds Sleeping, wakes the engine and runs at once.
        /// </summary>
        public void Sleep()
        {
            this.State = EngineState.Sleeping;
            _startSleeping = DateTime.Now;
        }
        #endregion

        #region Web Method Helpers
        /// <summary>
        /// Passes null as the URL when UseDefaultUrl is set, otherwise CustomUrl; each call returns
        /// a new client, which the caller closes.
        /// </summary>
        private OrderProcessingSoapClient GetOrderProcessingService()
        {
            return Services.GetOrderProcessingService(
                    this._engineSettings.StoreKey,
                    this._engineSettings.StorePassword,
                    this._engineSettings.UseDefaultUrl ? null : this._engineSettings.CustomUrl);
        }
        #endregion

        #region Connector Creation Methods
        /// <summary>
        /// Creates a new context on each call by case-sensitive type name. Throws
        /// InvalidReplicationConnectorException when the type is not found or does not implement
        /// IReplicationContext.
        /// </summary>
        protected IReplicationContext GetReplicationConnector()
        {
            Object obj = this.ReplicationConnectorAssembly.CreateInstance(this.ReplicationContextType, false);

            if (obj == null)
            {
                throw new InvalidReplicationConnectorException("Unable to load replication connector.");
            }

            if (!(obj is IReplicationContext))
            {
                throw new InvalidReplicationConnectorException("Replication connector does not support IReplicationConnector interface.");
            }

            return obj as IReplicationContext;
        }

        /// <summary>
        /// Creates a new data connector on each call, so every sync-status load and save uses its
        /// own instance. Throws InvalidDataConnectorException when the type is not found or does
        /// not implement IDataConnector.
        /// </summary>
        protected IDataConnector GetDataConnector()
        {
            Object obj = this.DataConnectorAssembly.CreateInstance(this.DataConnectorType);
            if (obj == null)
            {
                throw new InvalidDataConnectorException("Unable to load data connector.");
            }

            if (!(obj is IDataConnector))
            {
                throw new InvalidDataConnectorException("Replication connector does not support IReplicationConnector interface.");
            }

            return obj as IDataConnector;
        }
        #endregion
    }
}
