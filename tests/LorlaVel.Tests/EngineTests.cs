using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using LorlaVel.DataSource.SQL;
using LorlaVel.StoreConnector.Core;
using LorlaVel.StoreConnector.Core.Interfaces;
using LorlaVel.VSF.OrderProcessing;
using LorlaVel.Stubs.OrderProcessing;
using Xunit;

namespace LorlaVel.Tests
{
    /// <summary>
    /// Shares the StoreDatabase fixture and runs one test at a time with the other Store tests;
    /// this matters because they all use one engine and one database.
    /// </summary>
    [Collection("Store")]
    public class EngineTests : EngineHarness
    {
        private readonly StoreDatabase _store;

        public EngineTests(StoreDatabase store) : base(store)
        {
            _store = store;
        }

        private StoreAccount Store
        {
            get { return Service.Data.Stores[0]; }
        }

        [Fact]
        public void RegisterKeepsTheAccessKeyAndAWrongPasswordIsRetriedOnTheBackoffSchedule()
        {
            // Register keeps the issued key in EngineSettings and saves it, so a freshly loaded
            // EngineSettings holds the same key.
            Assert.True(Engine.Register());
            Assert.Equal(RegistrationState.Registered, Engine.Registration);
            Assert.Equal(Store.AccessKeys.Single(), Engine.EngineSettings.AccessKey);
            EngineSettings saved = new EngineSettings();
            saved.Load();
            Assert.Equal(Engine.EngineSettings.AccessKey, saved.AccessKey);

            Engine.EngineSettings.StorePassword = "wrong";
            Engine.Registration = RegistrationState.Unregistered;
            Engine.NextRegistration = DateTime.Now;
            // With a wrong password the pass fails and the next registration is set about a minute
            // ahead; the 50 to 61 second window allows for the time the pass itself took.
            ProcessUntil("1 consecutive failures");
            Assert.Contains(Notifications.Messages, m => m.StartsWith("Error: Registation failed for store TEST-STORE with status Refused"));
            Assert.InRange(Engine.NextRegistration, DateTime.Now.AddSeconds(50), DateTime.Now.AddSeconds(61));

            // Before the next attempt is due, Process does not call the service again.
            int calls = Service.Log.ToString().Split('\n').Count(l => l.Contains("RegisterConnector"));
            Engine.Process();
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(calls, Service.Log.ToString().Split('\n').Count(l => l.Contains("RegisterConnector")));

            // A saved key the service did not issue is dropped for a new one.
            Engine.EngineSettings.StorePassword = "test-pw";
            Engine.EngineSettings.AccessKey = "not-issued";
            // Register replaces the unissued key with the last key the store lists, a newly issued
            // one.
            Assert.True(Engine.Register());
            Assert.Equal(Store.AccessKeys.Last(), Engine.EngineSettings.AccessKey);
        }

        [Fact]
        public void CheckInAppliesTheProfilesWithinTheirMasksAndTakesTheThrottles()
        {
            Assert.True(Engine.Register());
            // A newly registered engine asks for check-in; after CheckIn the same call returns
            // false, as asserted further down.
            Assert.True(Engine.ControlRequestsCheckin());
            Assert.True(Engine.CheckIn());
            // The throttles come from the check-in reply: 600 for normal runs and 45 for control.
            // The 600 reappears as the gap to NextExecute after a full pass.
            Assert.Equal(600, Engine.NormalThrottle);
            Assert.Equal(45, Engine.ControlThrottle);

            // Check-in profiles set each entity's direction and master: customers go both ways
            // with replication as master, and product data only exports with e-commerce as master.
            // Inventory transactions get no master and departments no direction.
            SyncEntityDefinition customer = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.Customer);
            Assert.Equal(SyncDirection.Export | SyncDirection.Import, customer.Direction);
            Assert.Equal(SyncMaster.Replication, customer.Master);
            SyncEntityDefinition productData = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.ProductData);
            Assert.Equal(SyncDirection.Export, productData.Direction);
            Assert.Equal(SyncMaster.ECommerce, productData.Master);
            Assert.Equal(SyncMaster.None, SyncEntityDefinition.GetEntityDefinition(SyncEntityName.InventoryTransaction).Master);
            Assert.Equal(SyncDirection.None, SyncEntityDefinition.GetEntityDefinition(SyncEntityName.Department).Direction);

            Assert.False(Engine.ControlRequestsCheckin());
            Assert.True(Engine.CheckOut());
        }

        [Fact]
        public void CheckInThatFailsDropsTheRegistration()
        {
            Assert.True(Engine.Register());
            // An inactive store makes CheckIn fail, which returns the engine to Unregistered and
            // sends an error notification.
            Store.Active = false;
            Assert.False(Engine.CheckIn());
            Assert.Equal(RegistrationState.Unregistered, Engine.Registration);
            Assert.True(Notifications.WaitFor("Check In failure for store TEST-STORE"));

            Store.Active = true;
            // With the store active again, a key it did not issue also fails, with a message
            // containing "Problem 3"; afterwards the engine is in Error and requests no check-in.
            Engine.EngineSettings.AccessKey = "stale";
            Assert.False(Engine.CheckIn());
            Assert.True(Notifications.WaitFor("Problem 3"));

            Assert.False(Engine.ControlRequestsCheckin());
            Assert.Equal(EngineState.Error, Engine.State);
        }

        [Fact]
        public void ProcessRegistersChecksInSyncsEveryEntityAndChecksOut()
        {
            using (DataAccess data = new DataAccess(_store.Settings))
            {
                // Emptied first so the two customers exported by this pass are the only rows
                // counted at the end.
                data.Execute("DELETE FROM [CustomerOutQueue]");
            }
            // Making NextExecute due lets Process run a full pass: register, check in, sync each
            // entity in DefinitionList, and check out.
            Engine.NextExecute = DateTime.Now;
            ProcessUntil("Successful check out");

            Assert.Equal(RegistrationState.Registered, Engine.Registration);
            Assert.Equal(EngineState.Normal, Engine.State);
            Assert.True((DateTime.Now - Engine.LastExecute).Duration() < TimeSpan.FromMinutes(1));
            // The next run is set one normal throttle, 600 seconds, after the pass; the window
            // allows for the pass's own time.
            Assert.InRange(Engine.NextExecute, DateTime.Now.AddSeconds(590), DateTime.Now.AddSeconds(601));
            foreach (SyncEntityDefinition entity in SyncEntityDefinition.DefinitionList)
            {
                Assert.Contains(Notifications.Messages, m => m.StartsWith("Trace: Syncing " + entity.Entity + " "));
            }
            Assert.Contains("Information: Exported 2 customers.", Notifications.Messages);
            using (DataAccess data = new DataAccess(_store.Settings))
            {
                Assert.Equal(2, data.GetTableRowCount("CustomerOutQueue", null));
            }
        }

        [Fact]
        public void EachKindOfNotificationReachesTheSubscriber()
        {
            Engine.NotificationPublisher.ConnectorErrorNotification("Test error message");
            Engine.NotificationPublisher.ConnectorWarningNotification("Test warning message");
            Engine.NotificationPublisher.ConnectorInformationNotification("Test information message");
            Engine.NotificationPublisher.ConnectorTraceNotification("Test trace message");
            Engine.NotificationPublisher.ConnectorVerboseNotification("Test verbose message");
            // Each publisher method reaches the subscriber under its own prefix, as
            // RecordingSubscriber records them.
            foreach (string kind in new[] { "Error: Test error", "Warning: Test warning", "Information: Test information", "Trace: Test trace", "Verbose: Test verbose" })
            {
                Assert.True(Notifications.WaitFor(kind), kind);
            }
        }

        [Fact]
        public void SyncDatesKeepTheirRules()
        {
            Assert.True(Engine.SetStartDate("Category", new DateTime(2026, 3, 1)));
            // A sync date before the start date is raised to the start date; a later one is kept
            // as given.
            Assert.True(Engine.SetSyncDate("Category", new DateTime(2026, 2, 1)));
            Assert.Equal(new DateTime(2026, 3, 1), Engine.GetSyncDate("Category"));
            Assert.True(Engine.SetSyncDate("Category", new DateTime(2026, 4, 1)));
            Assert.Equal(new DateTime(2026, 4, 1), Engine.GetSyncDate("Category"));

            // A later start moves the earlier sync dates up; an earlier start leaves them.
            Assert.True(Engine.SetStartDate("Category", new DateTime(2026, 5, 1)));
            Assert.Equal(new DateTime(2026, 5, 1), Engine.GetSyncDate("Category"));
            // A start before the lowest allowed date is stored as that lowest date, which is also
            // what an unknown entity's sync date reads as. The later sync date stays.
            Assert.True(Engine.SetStartDate("Category", new DateTime(1700, 1, 1)));
            Assert.Equal(new DateTime(1753, 1, 1), Engine.GetStartDate("Category"));
            Assert.Equal(new DateTime(2026, 5, 1), Engine.GetSyncDate("Category"));
            Assert.Equal(new DateTime(1753, 1, 1), Engine.GetSyncDate("Unknown entity"));
        }

        [Fact]
        public void ManagementServesEveryOperationRemotely()
        {
            ChannelFactory<IConnectorManagement> factory = new ChannelFactory<IConnectorManagement>(new NetTcpBinding(), "net.tcp://connector-host.example/ConnectorManagement/" + ConnectorName);
            IConnectorManagement management = factory.CreateChannel();
            try
            {
                // The getters report what the harness constructor put into EngineSettings.
                Assert.Equal("TEST-STORE", management.GetStoreKey());
                Assert.Equal("test-pw", management.GetStorePassword());
                Assert.Equal(ServiceUrl, management.GetCustomUrl());
                Assert.False(management.GetUseDefaultUrl());
                management.SetStorePassword("changed-pw");
                management.SetAccessKey("key-1");
                management.SetUseDefaultUrl(true);
                management.SetCustomUrl("http://127.0.0.1:1/Elsewhere");
                // The setters save to the machine-level settings file, so a freshly loaded
                // EngineSettings shows them; the harness puts that file back on Dispose.
                EngineSettings saved = new EngineSettings();
                saved.Load();
                Assert.Equal("changed-pw", saved.StorePassword);
                Assert.Equal("key-1", management.GetAccessKey());
                Assert.True(saved.UseDefaultUrl);
                Assert.Equal("http://127.0.0.1:1/Elsewhere", saved.CustomUrl);
                management.SetStoreKey("OTHER");
                Assert.Equal("OTHER", Engine.StoreKey);
                management.SetStoreKey("TEST-STORE");
                management.SetStorePassword("test-pw");
                management.SetUseDefaultUrl(false);
                management.SetCustomUrl(ServiceUrl);
                management.SetAccessKey("");

                // WakeNow sets the engine's flag; the pass below is started by Process with
                // NextExecute made due.
                management.WakeNow();
                Assert.True(Engine.WakeNow);
                Engine.NextExecute = DateTime.Now;
                Engine.Process();
                Assert.True(Notifications.WaitFor("Successful check out"));
                System.Threading.Thread.Sleep(500);
                // Each remote getter must match the engine's own value after the pass, including
                // the throttles from check-in.
                Assert.Equal(RegistrationState.Registered, management.GetRegistration());
                Assert.Equal(Engine.NextRegistration, management.GetNextRegistration());
                Assert.Equal(Engine.NextExecute, management.GetNextExecute());
                Assert.Equal(Engine.LastExecute, management.GetLastExecute());
                Assert.Equal(600, management.GetNormalThrottle());
                Assert.Equal(45, management.GetControlThrottle());

                // Both schedules are pushed an hour out, so the pass that follows can only come
                // from the Sleeping state; after it the engine is back to Normal.
                management.Sleep();
                Assert.Equal(EngineState.Sleeping, management.GetEngineState());
                // A sleeping engine runs a full pass on the next Process, ahead of its schedule.
                Engine.NextExecute = DateTime.Now.AddHours(1);
                Engine.NextControl = DateTime.Now.AddHours(1);
                Notifications.Clear();
                ProcessUntil("Successful check out");
                Assert.Equal(EngineState.Normal, management.GetEngineState());
                management.SetEngineState(EngineState.Busy);
                Assert.Equal(EngineState.Busy, Engine.State);
                // StopProcessing and StartProcessing move the state to Stopped and back to Normal.
                management.StopProcessing();
                Assert.Equal(EngineState.Stopped, management.GetEngineState());
                management.StartProcessing();
                Assert.Equal(EngineState.Normal, management.GetEngineState());

                // Sync-date rules hold over the wire too: a sync date after the start is kept as
                // given.
                Assert.True(management.SetStartDate("Department", new DateTime(2026, 6, 1)));
                Assert.True(management.SetSyncDate("Department", new DateTime(2026, 7, 1)));
                Assert.Equal(new DateTime(2026, 6, 1), management.GetStartDate("Department"));
                Assert.Equal(new DateTime(2026, 7, 1), management.GetSyncDate("Department"));
            }
            finally
            {
                ((IClientChannel)management).Abort();
            }
        }

        [Fact]
        public void ProcessingStoppedWhileRegisteringRunsAgainAfterARestart()
        {
            // A service that never answers keeps the worker inside its registration.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Engine.EngineSettings.CustomUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/OrderProcessing";
                Engine.Process();
                Assert.True(Notifications.WaitFor("Registering Store TEST-STORE"));
                // Stopping mid-registration must not leave the engine stuck: after StartProcessing
                // and the real URL, the next pass still reaches check-out.
                Engine.StopProcessing();
            }
            finally
            {
                silent.Stop();
            }

            Engine.StartProcessing();
            Engine.EngineSettings.CustomUrl = ServiceUrl;
            ProcessUntil("Successful check out");
        }

        [Fact]
        public void RemoteSubscribersReceiveWhatTheySubscribedToUntilTheyUnsubscribe()
        {
            RecordingSubscriber remote = new RecordingSubscriber();
            DuplexChannelFactory<INotificationPublisher> factory = new DuplexChannelFactory<INotificationPublisher>(
                new InstanceContext(remote), new NetTcpBinding(), "net.tcp://connector-host.example:809/ConnectorNotification/" + ConnectorName);
            INotificationPublisher publisher = factory.CreateChannel();
            try
            {
                // Subscribing by operation name delivers only that operation, so the remote side
                // gets the error but not the warning the local subscriber received.
                publisher.Subscribe("ConnectorErrorNotification");
                Engine.NotificationPublisher.ConnectorWarningNotification("first warning");
                Engine.NotificationPublisher.ConnectorErrorNotification("first error");
                Assert.True(remote.WaitFor("Error: first error"));
                Assert.True(Notifications.WaitFor("Warning: first warning"));
                Assert.DoesNotContain(remote.Messages, m => m.Contains("first warning"));

                // A null operation subscribes to every operation, and Unsubscribe(null) drops them
                // all; the one-second sleep gives a stray callback time to arrive before asserting
                // none did.
                publisher.Subscribe(null);
                Engine.NotificationPublisher.ConnectorTraceNotification("second trace");
                Assert.True(remote.WaitFor("Trace: second trace"));

                publisher.Unsubscribe(null);
                Engine.NotificationPublisher.ConnectorErrorNotification("third error");
                Assert.True(Notifications.WaitFor("Error: third error"));
                System.Threading.Thread.Sleep(1000);
                Assert.DoesNotContain(remote.Messages, m => m.Contains("third error"));
            }
            finally
            {
                ((IClientChannel)publisher).Abort();
            }
        }
    }

    /// <summary>
    /// Two operations share one name, to check that one subscription by name covers both overloads.
    /// </summary>
    public interface IOverloadedEvents
    {
        void Changed(string name);
        void Changed(int count);
    }

    public class OverloadedSubscriber : IOverloadedEvents
    {
        public readonly List<string> Calls = new List<string>();

        public void Changed(string name) { lock (Calls) { Calls.Add("name " + name); } }
        public void Changed(int count) { lock (Calls) { Calls.Add("count " + count); } }
    }

    public class OverloadedSubscriptions : SubscriptionManager<IOverloadedEvents>
    {
    }

    /// <summary>
    /// Wraps FireEvent so the test can publish by operation name with any arguments.
    /// </summary>
    public class OverloadedPublisher : PublisherService<IOverloadedEvents>
    {
        public static void Fire(string operation, params object[] args)
        {
            FireEvent(operation, args);
        }
    }

    public class SubscriptionTests
    {
        [Fact]
        public void OverloadedOperationsShareOneSubscriptionAndEachEventReachesItsOverload()
        {
            OverloadedSubscriber subscriber = new OverloadedSubscriber();
            // One subscription to "Changed" covers both overloads; each event reaches the overload
            // that matches its argument, a string to Changed(string) and 3 to Changed(int).
            new OverloadedSubscriptions().Subscribe(subscriber, "Changed");
            OverloadedPublisher.Fire("Changed", "stock");
            OverloadedPublisher.Fire("Changed", 3);

            // Delivery is asynchronous, so this polls for up to five seconds for both calls, then
            // compares them sorted because their order is not fixed.
            for (int i = 0; i < 50 && subscriber.Calls.Count < 2; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            lock (subscriber.Calls)
            {
                Assert.Equal(new[] { "count 3", "name stock" }, subscriber.Calls.OrderBy(c => c).ToArray());
            }
        }
    }
}
