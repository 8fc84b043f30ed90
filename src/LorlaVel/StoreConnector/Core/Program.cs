/*
 * Runs the connector engine as an interactive console program. Main picks a connector name and
 * calls RunConsole. RunConsole sets up the engine in this order: settings, management and
 * notification set-up, then two connector assemblies and type names from the application settings.
 * It then subscribes a console subscriber to every notification operation. A loop checks the
 * keyboard every quarter second and maps single keys to engine calls until Esc is pressed, then
 * removes the subscription again.
 */
namespace LorlaVel.StoreConnector.Core
{
    using System;
    using System.Linq;
    using System.Reflection;
    using LorlaVel.VSF.OrderProcessing;
    using System.Threading;
    using LorlaVel.StoreConnector.Core.Exceptions;
    using LorlaVel.StoreConnector.Core.Interfaces;
    using System.Data.SqlClient;
    using System.ServiceModel;
    using System.Diagnostics;
    using LorlaVel.StoreConnector.Core.Properties;
    using System.ServiceProcess;

    class Program
    {
        /// <summary>
        /// Only the first argument is read. Running with "StoreA extra" uses "StoreA", and running
        /// with no arguments keeps the built-in name.
        /// </summary>
        static void Main(string[] args)
        {
            // instantiate console host app
            Program program = new Program();

            // get connector name
            string connectorName = "LorlaVel.CoreEngine";
            if (args.Length > 0)
            {
                connectorName = args[0];
            }

            // Engine as console app for now
            program.RunConsole(connectorName);
        }

        SyncMaster _master = SyncMaster.Replication;

        #region Run Modes

        /// <summary>
        /// This blocks until Esc is pressed. Every command runs on this thread, so a long Process
        /// or SyncEntity call stalls keyboard handling until it returns.
        /// </summary>
        private void RunConsole(string connectorName)
        {
            //Initialize the engine
            ConnectorEngine engine = new ConnectorEngine();
            // Current is the shared settings instance, so the engine and the management service
            // that reads engine.EngineSettings act on the same object.
            engine.EngineSettings = EngineSettings.Current;
            engine.InitializeManagement(connectorName);
            engine.InitializeNotification(connectorName);
            // Assembly.LoadFrom loads the file at the configured path. A missing or unreadable
            // file throws out of RunConsole before the loop starts.
            engine.ReplicationConnectorAssembly = this.LoadReplicationConnector();
            // The engine gets the context and data connector type names as plain strings. Each is
            // paired with the assembly loaded just before it.
            engine.ReplicationContextType = global::LorlaVel.StoreConnector.Core.Properties.Settings.Default.ReplicationContextObject;
            engine.DataConnectorAssembly = this.LoadDataConnector();
            engine.DataConnectorType = global::LorlaVel.StoreConnector.Core.Properties.Settings.Default.DataConnectorObject;

            INotificationEvents subscriber = new ConsoleNotificationSubscriber();
            // The subscription lists are static per callback type. Subscribing through this new
            // instance therefore fills the same lists that any other
            // NotificationSubscriptionManager instance reads.
            NotificationSubscriptionManager subman = new NotificationSubscriptionManager();
            // A null operation subscribes the console subscriber to all five INotificationEvents
            // operations.
            subman.Subscribe(subscriber, null);

            // Loop receiving commands from keyboard
            this.DisplayHelp();
            bool con = true;
            while (con)
            {
                // KeyAvailable is polled so the loop never blocks on input. When idle it wakes
                // about four times a second.
                if (Console.KeyAvailable)
                {
                    // Passing true keeps the pressed key from being echoed to the console.
                    ConsoleKeyInfo key = Console.ReadKey(true);
                    // Mono's terminal reports '?' and '.' with no ConsoleKey; take them by character.
                    ConsoleKey pressed = key.KeyChar == '?' ? ConsoleKey.Oem2 : key.KeyChar == '.' ? ConsoleKey.OemPeriod : key.Key;

                    switch (pressed)
                    {
                        // ESCAPE - Exit
                        case ConsoleKey.Escape:
                            con = false;
                            break;

                        // SPACEBAR - Run now
                        case ConsoleKey.Spacebar:
                            // The flag is set and then Process runs at once on this thread.
                            // "Executing now..." is printed before the run starts.
                            engine.WakeNow = true;
                            Console.WriteLine("Executing now...");
                            engine.Process();
                            break;

                        // ? - Help
                        case ConsoleKey.Oem2:
                            this.DisplayHelp();
                            break;

                        case ConsoleKey.A:
                            bool reg = engine.Register();
                            Console.WriteLine("Register returned: {0}", reg);
                            break;

                        case ConsoleKey.B:
                            bool ccic = engine.ControlRequestsCheckin();
                            Console.WriteLine("ControlRequestsCheckin returned {0}", ccic);
                            break;

                        case ConsoleKey.C:
                            bool ci = engine.CheckIn();
                            Console.WriteLine("CheckIn returned {0}", ci);
                            break;

                        case ConsoleKey.D:
                            bool co = engine.CheckOut();
                            Console.WriteLine("CheckOut returned {0}", co);
                            break;

                        case ConsoleKey.E:
                            engine.Process();                    
                            Console.WriteLine("Process complete");
                            break;

                        case ConsoleKey.F:
                            // GetEntityDefinition returns the shared instance from the static
                            // table, never a copy. Any Direction or Master set on it stays there
                            // for later lookups. All eight entities used by these keys are in the
                            // table, so none of these lookups yields null.
                            SyncEntityDefinition cust = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.Customer); 
                            engine.SyncEntity(cust);
                            break;

                        case ConsoleKey.G:
                            SyncEntityDefinition dept = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.Department);
                            engine.SyncEntity(dept);
                            break;
                        case ConsoleKey.H:
                            SyncEntityDefinition cat = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.Category);
                            engine.SyncEntity(cat);
                            break;

                        case ConsoleKey.I:
                            SyncEntityDefinition pd = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.ProductData);
                            engine.SyncEntity(pd);
                            break;

                        case ConsoleKey.J:
                            SyncEntityDefinition pc = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.ProductContent);
                            engine.SyncEntity(pc);
                            break;

                        case ConsoleKey.K:
                            SyncEntityDefinition tx = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.SaleTransaction);
                            engine.SyncEntity(tx);
                            break;

                        case ConsoleKey.L:
                            SyncEntityDefinition su = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.InventoryTransaction);
                            engine.SyncEntity(su);
                            break;

                        case ConsoleKey.M:
                            SyncEntityDefinition pm = SyncEntityDefinition.GetEntityDefinition(SyncEntityName.ProductMatrix);
                            engine.SyncEntity(pm);
                            break;

                        case ConsoleKey.N:
                            Console.Write("Notification type: Error, Warning, Info, Trace, Verbose -> ");
                            // wait for key
                            while (!Console.KeyAvailable)
                            {
                                Thread.Sleep(250);
                            }
                            ConsoleKeyInfo nk = Console.ReadKey(true);
                            Console.WriteLine(nk.KeyChar);
                            switch (nk.Key)
                            {
                                case ConsoleKey.U:
                                    //unknown
                                    break;
                                case ConsoleKey.E:
                                    // Each choice sends a fixed test text through the engine's
                                    // notification publisher.
                                    engine.NotificationPublisher.ConnectorErrorNotification("Test error message");
                                    break;
                                case ConsoleKey.W:
                                    engine.NotificationPublisher.ConnectorWarningNotification("Test warning message");
                                    break;
                                case ConsoleKey.I:
                                    engine.NotificationPublisher.ConnectorInformationNotification("Test information message");
                                    break;
                                case ConsoleKey.T:
                                    engine.NotificationPublisher.ConnectorTraceNotification("Test trace message");
                                    break;
                                case ConsoleKey.V:
                                    engine.NotificationPublisher.ConnectorVerboseNotification("Test verbose message");
                                    break;
                            }
                            // The inner switch's breaks leave only that switch. This break ends
                            // the outer case.
                            break;

                        // The period key runs Process and then prints the next execute and control
                        // times with the current state. DisplayHelp lists neither this key nor the
                        // spacebar.
                        case ConsoleKey.OemPeriod:
                            engine.Process();
                            Console.WriteLine("Next execute = {0}, next control = {1}, Current State = {2}", engine.NextExecute, engine.NextControl, engine.State);
                            break;

                        default:
                            // Any key without a case, such as Z, produces a beep and nothing else.
                            Console.Beep();
                            break;
                    }
                }

                // every quarter second let's check to see if we need to execute
                System.Threading.Thread.Sleep(250);
            }

            // A null operation removes the console subscriber from every operation list, undoing
            // the subscribe call above.
            subman.Unsubscribe(subscriber, null);
        }

        private Assembly LoadReplicationConnector()
        {
            // The path comes from the application settings and is loaded with LoadFrom's
            // path-based rules.
            return Assembly.LoadFrom(Settings.Default.ReplicationConnectorAssembly);
        }
        private Assembly LoadDataConnector()
        {
            return Assembly.LoadFrom(global::LorlaVel.StoreConnector.Core.Properties.Settings.Default.DataConnectorAssembly);
        }

        #endregion

        #region Helpers

        private void DisplayHelp()
        {
            Console.WriteLine();
            Console.WriteLine("?) Display Help");
            Console.WriteLine("a) Register");
            Console.WriteLine("b) Control Check In");
            Console.WriteLine("c) Check In");
            Console.WriteLine("d) Check Out");
            Console.WriteLine("e) Process");
            Console.WriteLine("f) Sync customers");
            Console.WriteLine("g) Sync departments");
            Console.WriteLine("h) Sync categories");
            Console.WriteLine("i) Sync product data");
            Console.WriteLine("j) Sync product content");
            Console.WriteLine("k) Sync sales transactions");
            Console.WriteLine("l) Sync inventory transactions");
            Console.WriteLine("m) Sync product matrices");
            Console.WriteLine("n) Test notifications");
            Console.WriteLine("<Esc> Exit");
            Console.WriteLine();
        }

        private void CleanupForShutdown()
        {
        }

        #endregion
    }
}
