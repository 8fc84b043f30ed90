using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using LorlaVel.StoreConnector.Core;
using LorlaVel.StoreConnector.Core.Interfaces;
using LorlaVel.Stubs.OrderProcessing;
using Xunit;

namespace LorlaVel.Tests
{
    /// <summary>
    /// Records the notifications it receives, locally or as a remote callback.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class RecordingSubscriber : INotificationEvents
    {
        private readonly List<string> _messages = new List<string>();

        public void ConnectorErrorNotification(string message) { Add("Error: " + message); }
        public void ConnectorWarningNotification(string message) { Add("Warning: " + message); }
        public void ConnectorInformationNotification(string message) { Add("Information: " + message); }
        public void ConnectorTraceNotification(string message) { Add("Trace: " + message); }
        public void ConnectorVerboseNotification(string message) { Add("Verbose: " + message); }

        private void Add(string message)
        {
            lock (_messages)
            {
                _messages.Add(message);
            }
        }

        public List<string> Messages
        {
            get { lock (_messages) { return new List<string>(_messages); } }
        }

        public void Clear()
        {
            lock (_messages) { _messages.Clear(); }
        }

        /// <summary>
        /// Waits (up to 20 s) for a message that contains text; notifications arrive on pool threads.
        /// </summary>
        public bool WaitFor(string text)
        {
            for (int i = 0; i < 200; i++)
            {
                if (Messages.Exists(m => m.Contains(text)))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }

    /// <summary>
    /// One engine for the test run, joined as Program joins it (settings, management and
    /// notification hosts, connectors loaded by the file and type names of its Settings), and,
    /// for each test, a new order-processing stand-in from a data file under Data/ with engine settings
    /// for its store. The machine-level EngineSettings file is put back afterwards.
    /// </summary>
    public abstract class EngineHarness : IDisposable
    {
        protected const string ConnectorName = "TestEngine";
        protected static readonly RecordingSubscriber Notifications = new RecordingSubscriber();
        private static ConnectorEngine _engine;
        private readonly string _machineSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LorlaVel", "EngineSettings.config");
        private readonly byte[] _savedSettings;

        protected EngineHarness(StoreDatabase store, string serviceData = "Service.xml")
        {
            _savedSettings = File.Exists(_machineSettings) ? File.ReadAllBytes(_machineSettings) : null;
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncStatusSettings.config"));

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            ServiceUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/OrderProcessing";
            free.Stop();
            Service = new OrderProcessingHost(ServiceUrl, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", serviceData));
            Service.Log = new StringWriter();
            Service.Start();

            if (_engine == null)
            {
                _engine = new ConnectorEngine();
                _engine.EngineSettings = new EngineSettings();
                _engine.InitializeManagement(ConnectorName);
                _engine.InitializeNotification(ConnectorName);
                _engine.ReplicationConnectorAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting("ReplicationConnectorAssembly")));
                _engine.ReplicationContextType = Setting("ReplicationContextObject");
                _engine.DataConnectorAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting("DataConnectorAssembly")));
                _engine.DataConnectorType = Setting("DataConnectorObject");
                new NotificationSubscriptionManager().Subscribe(Notifications, null);
            }
            Engine.EngineSettings.StoreKey = "TEST-STORE";
            Engine.EngineSettings.StorePassword = "test-pw";
            Engine.EngineSettings.AccessKey = "";
            Engine.EngineSettings.UseDefaultUrl = false;
            Engine.EngineSettings.CustomUrl = ServiceUrl;
            Engine.State = EngineState.Normal;
            Engine.Registration = RegistrationState.Unregistered;
            Engine.NextRegistration = DateTime.Now;
            Notifications.Clear();
        }

        protected ConnectorEngine Engine
        {
            get { return _engine; }
        }

        protected OrderProcessingHost Service { get; private set; }

        protected string ServiceUrl { get; private set; }

        /// <summary>
        /// A default of the engine's Properties.Settings, as Program reads it.
        /// </summary>
        private static string Setting(string name)
        {
            Type settings = typeof(ConnectorEngine).Assembly.GetType("LorlaVel.StoreConnector.Core.Properties.Settings");
            object current = settings.GetProperty("Default").GetValue(null, null);
            return (string)settings.GetProperty(name).GetValue(current, null);
        }

        /// <summary>
        /// Runs Process and waits for its pass to end with the notification that contains text.
        /// </summary>
        protected void ProcessUntil(string text)
        {
            Engine.Process();
            Assert.True(Notifications.WaitFor(text), "no notification with: " + text);
            Thread.Sleep(500);
        }

        public void Dispose()
        {
            Service.Dispose();
            if (_savedSettings != null)
            {
                File.WriteAllBytes(_machineSettings, _savedSettings);
            }
            else
            {
                File.Delete(_machineSettings);
            }
        }
    }
}
