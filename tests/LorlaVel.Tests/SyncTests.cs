/*
 * Runs the sync engine end to end against the Store database, one entity type per test. Each test
 * queues rows into inbound queue tables, calls SyncEntity for an entity definition, and then
 * checks three things. These are the outbound queue tables, the queue status written back on each
 * inbound row, and the entities, log and notifications that the harness's Service and
 * Notifications expose. Master is set on definitions obtained from SyncEntityDefinition, which
 * decides whether imports update known records. Several tests also sync a second time to show that
 * exports queue no duplicates.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using LorlaVel.DataSource.SQL;
using LorlaVel.ReplicationConnector.SQL;
using LorlaVel.StoreConnector.Core;
using LorlaVel.VSF.OrderProcessing;
using Xunit;

namespace LorlaVel.Tests
{
    [Collection("Store")]
    public class SyncTests : EngineHarness
    {
        /// <summary>
        /// These queue tables are emptied before every test, so row positions and counts in the
        /// assertions start from zero rows.
        /// </summary>
        private static readonly string[] Tables =
        {
            "CustomerInQueue", "CustomerOutQueue", "ProductDataInQueue", "ProductDataOutQueue", "ProductContentInQueue", "ProductContentOutQueue",
            "TransactionOutQueue", "TransactionPaymentOutQueue", "TransactionFulfillmentOutQueue", "TransactionLineOutQueue",
            "InventoryTransactionInQueue", "InventoryTransactionOutQueue",
        };
        private readonly StoreDatabase _store;

        /// <summary>
        /// xUnit builds a new instance per test, so this clearing, registration and check-in run
        /// before each test.
        /// </summary>
        public SyncTests(StoreDatabase store) : base(store, "SyncService.xml")
        {
            _store = store;
            using (DataAccess data = new DataAccess(store.Settings))
            {
                foreach (string table in Tables)
                {
                    data.Execute("DELETE FROM [" + table + "]");
                }
            }
            Assert.True(Engine.Register());
            Assert.True(Engine.CheckIn());
        }

        private void Queue(string table, string columns, params object[] values)
        {
            using (DataAccess data = new DataAccess(_store.Settings))
            {
                data.Execute(string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", table, columns, string.Join(",", values.Select((v, i) => "@p" + i))),
                    values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray());
            }
        }

        /// <summary>
        /// Rows come back in QueueEntryId order, which is insertion order, so tests can index them
        /// by queueing position.
        /// </summary>
        private DataRowCollection Rows(string table)
        {
            using (DataAccess data = new DataAccess(_store.Settings))
            {
                return data.ExecuteDataSet("SELECT * FROM [" + table + "] ORDER BY [QueueEntryId]").Tables[0].Rows;
            }
        }

        /// <summary>
        /// Looks up the entity's definition and returns the engine's result for it.
        /// </summary>
        private int Sync(SyncEntityName entity)
        {
            return Engine.SyncEntity(SyncEntityDefinition.GetEntityDefinition(entity));
        }


        [Fact]
        public void CustomersImportOldestFirstMatchByAccountNumberAndExportChangesOnce()
        {
            // Queued out of date order: C-NEW is queued first but dated after C-1, and the import
            // is expected to handle C-1 first.
            Queue("CustomerInQueue", "[AccountNumber],[QueueEntryCreated]", "C-NEW", new DateTime(2026, 3, 2));
            Queue("CustomerInQueue", "[AccountNumber],[QueueEntryCreated]", "C-1", new DateTime(2026, 3, 1));
            // An empty account number is expected to leave this row at status 3 and raise "Problem
            // 10".
            Queue("CustomerInQueue", "[AccountNumber],[QueueEntryCreated]", "", new DateTime(2026, 3, 3));
            // This row is queued with status 2 already set, so the import is expected to leave it
            // alone.
            Queue("CustomerInQueue", "[AccountNumber],[QueueEntryStatus]", "C-DONE", 2);
            // C-2 is already known (Id 2). Without External as master, its entry is expected to be
            // closed without a SaveCustomer call.
            Queue("CustomerInQueue", "[Id],[AccountNumber],[QueueEntryCreated]", 2, "C-2", new DateTime(2026, 3, 4));

            Sync(SyncEntityName.Customer);

            DataRowCollection queued = Rows("CustomerInQueue");
            Customer created = Service.Data.Customers.Single(r => r.Entity.AccountNumber == "C-NEW").Entity;
            Assert.Equal(SignupPoints.External, created.SignupSource);
            // The id of the newly created customer is written back to its queue row. C-1 gets the
            // existing id 1 on the next row.
            Assert.Equal(created.Id, queued[0]["Id"]);
            Assert.Equal(2, queued[0]["QueueEntryStatus"]);
            Assert.Equal(1, queued[1]["Id"]);
            Assert.Equal(2, queued[1]["QueueEntryStatus"]);
            Assert.Equal(3, queued[2]["QueueEntryStatus"]);
            Assert.Equal(2, queued[4]["QueueEntryStatus"]);
            Assert.DoesNotContain("SaveCustomer C-2", Service.Log.ToString());
            // Only C-NEW is expected to be added to the store's existing customers.
            Assert.Equal(3, Service.Data.Customers.Count);
            Assert.True(Notifications.WaitFor("Problem 10: The customer has no account number."));
            Assert.Contains(Notifications.Messages, m => m.Contains("Customer C-1 already exists as customer id 1"));
            // The lookup for C-1 must appear in the log before the one for C-NEW, which proves
            // oldest-first processing.
            Assert.True(Service.Log.ToString().IndexOf("CustomerIdFromBusinessKey C-1") < Service.Log.ToString().IndexOf("CustomerIdFromBusinessKey C-NEW"));

            Assert.Equal(new[] { "C-1", "C-2", "C-NEW" }, Rows("CustomerOutQueue").Cast<DataRow>().Select(r => (string)r["AccountNumber"]).ToArray());
            Assert.All(Rows("CustomerOutQueue").Cast<DataRow>(), r => Assert.Equal(1, r["QueueEntryStatus"]));
            // With nothing changed, a second sync must leave the out queue at three rows.
            Sync(SyncEntityName.Customer);
            Assert.Equal(3, Rows("CustomerOutQueue").Count);

            // With the external side as master, a known customer is pushed and its entry done with.
            SyncEntityDefinition.GetEntityDefinition(SyncEntityName.Customer).Master = SyncMaster.External;
            // This is row index 5 of CustomerInQueue, checked after the sync.
            Queue("CustomerInQueue", "[Id],[AccountNumber]", 2, "C-2");
            Sync(SyncEntityName.Customer);
            Assert.Contains("SaveCustomer C-2", Service.Log.ToString());
            Assert.Equal(2, Rows("CustomerInQueue")[5]["QueueEntryStatus"]);
        }

        [Fact]
        public void ExportCheckpointIsSavedOneChangeDateBehind()
        {
            // An undefined SignupSource value makes the export fail on the second customer, after
            // the first has been queued.
            Service.Data.Customers[1].Entity.SignupSource = (SignupPoints)5;
            Assert.ThrowsAny<Exception>(() => Sync(SyncEntityName.Customer));
            SyncStatusSettings settings = new SyncStatusSettings();
            settings.Load();
            // The checkpoint saved before the failure is expected at this instant, and only one
            // customer was queued.
            Assert.Equal(new DateTime(2026, 2, 1, 10, 0, 0, DateTimeKind.Utc), settings.LastCustomerExport.ToUniversalTime());
            Assert.Single(Rows("CustomerOutQueue"));

            Service.Data.Customers[1].Entity.SignupSource = null;
            // Once the value is cleared, the retry queues only C-2, so C-1 appears once in the out
            // queue.
            Sync(SyncEntityName.Customer);
            Assert.Equal(new[] { "C-1", "C-2" }, Rows("CustomerOutQueue").Cast<DataRow>().Select(r => (string)r["AccountNumber"]).ToArray());
        }

        [Fact]
        public void ProductsImportNewOnesAndUpdateKnownOnesOnlyWhenTheMasterIsExternal()
        {
            Queue("ProductDataInQueue", "[LookupCode],[BasePrice]", "P-NEW", 5.0);
            Queue("ProductDataInQueue", "[LookupCode],[BasePrice]", "P-1", 99.0);
            Queue("ProductContentInQueue", "[LookupCode],[Name]", "P-1", "Renamed chair");
            // Without External as master, only P-NEW is created. The updates for P-1 are dropped,
            // yet every entry still ends at status 2.
            Sync(SyncEntityName.ProductData);
            Sync(SyncEntityName.ProductContent);
            Product known = Service.Data.Products[0].Entity;
            Assert.Equal(10m, known.BasePrice);
            Assert.Equal("Chair", known.Name);
            Assert.Equal(5m, Service.Data.Products.Single(r => r.Entity.LookupCode == "P-NEW").Entity.BasePrice);
            Assert.All(Rows("ProductDataInQueue").Cast<DataRow>(), r => Assert.Equal(2, r["QueueEntryStatus"]));

            // Profiles cannot grant External (the definitions' masks leave it out), so it is set here.
            SyncEntityDefinition.GetEntityDefinition(SyncEntityName.ProductData).Master = SyncMaster.External;
            SyncEntityDefinition.GetEntityDefinition(SyncEntityName.ProductContent).Master = SyncMaster.External;
            Queue("ProductDataInQueue", "[LookupCode],[BasePrice]", "P-1", 99.0);
            Queue("ProductContentInQueue", "[LookupCode],[Name]", "P-1", "Renamed chair");
            // A row with no LookupCode is index 3 after the sync and is expected at status 3.
            Queue("ProductDataInQueue", "[BasePrice]", 1.0);
            Sync(SyncEntityName.ProductData);
            // A data import changes the price only. The name waits for the content sync, and the
            // description already held stays.
            Assert.Equal(99m, known.BasePrice);
            Assert.Equal("Chair", known.Name);
            Assert.Equal("Folding chair", known.Description);
            Assert.Equal(3, Rows("ProductDataInQueue")[3]["QueueEntryStatus"]);
            Sync(SyncEntityName.ProductContent);
            Assert.Equal("Renamed chair", known.Name);
            Assert.Equal(99m, known.BasePrice);

            // Both exports queue each change of a product once, each against its own checkpoint.
            Assert.Equal(new[] { "P-1", "P-NEW", "P-1" }, Rows("ProductDataOutQueue").Cast<DataRow>().Select(r => (string)r["LookupCode"]).ToArray());
            Assert.Equal("Renamed chair", Rows("ProductContentOutQueue").Cast<DataRow>().Last(r => (string)r["LookupCode"] == "P-1")["Name"]);
            // The content sync just changed P-1 after the last data export, so this sync may queue
            // it. The counts are taken afterwards, so the next two syncs must add nothing.
            Sync(SyncEntityName.ProductData);
            int dataRows = Rows("ProductDataOutQueue").Count;
            int contentRows = Rows("ProductContentOutQueue").Count;
            Sync(SyncEntityName.ProductData);
            Sync(SyncEntityName.ProductContent);
            Assert.Equal(dataRows, Rows("ProductDataOutQueue").Count);
            Assert.Equal(contentRows, Rows("ProductContentOutQueue").Count);
        }

        [Fact]
        public void SalesTransactionsAndDeliveredFulfillmentsExportWithTheirParts()
        {
            // Exports the store's sale transactions together with their payments, delivered
            // fulfillments and lines.
            Sync(SyncEntityName.SaleTransaction);

            DataRowCollection transactions = Rows("TransactionOutQueue");
            Assert.Equal(new[] { 1, 2 }, transactions.Cast<DataRow>().Select(r => (int)r["Id"]).ToArray());
            Assert.Equal("Main Street", transactions[0]["StoreName"]);
            // Each pair is a payment id and its transaction id, in queue order.
            Assert.Equal(new[] { "11:1", "12:1", "21:2" }, Rows("TransactionPaymentOutQueue").Cast<DataRow>().Select(r => r["Id"] + ":" + r["TransactionId"]).ToArray());
            DataRow fulfillment = Rows("TransactionFulfillmentOutQueue").Cast<DataRow>().Single();
            Assert.Equal("TRACK-1", fulfillment["TrackingNumber"]);
            Assert.Equal((int)FulfillmentStatus.Delivered, fulfillment["Status"]);
            // Each triple is a line id, its transaction id and its fulfillment number.
            Assert.Equal(new[] { "101:1:1", "102:1:1" }, Rows("TransactionLineOutQueue").Cast<DataRow>().Select(r => r["Id"] + ":" + r["TransactionId"] + ":" + r["FulfillmentNumber"]).ToArray());

            // A second sync must not queue the two transactions again.
            Sync(SyncEntityName.SaleTransaction);
            Assert.Equal(2, Rows("TransactionOutQueue").Count);
        }

        [Fact]
        public void ATransactionOrFulfillmentIsQueuedWithAllItsPartsOrNotAtAll()
        {
            // The schema script is read so that each dropped table can be recreated from its own
            // CREATE TABLE text.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreSchema.sql"));
            // Without the payments' table the transactions are not kept; without the lines' table
            // the fulfillments are not (the transactions, with their payments, are by then).
            foreach (string[] tables in new[] { new[] { "TransactionPaymentOutQueue", "TransactionOutQueue" }, new[] { "TransactionLineOutQueue", "TransactionFulfillmentOutQueue" } })
            {
                string table = tables[0];
                // Keeps the schema text from this table's CREATE TABLE onward. Its first ");" is
                // then taken as the end of that statement.
                string create = schema.Substring(schema.IndexOf("CREATE TABLE [" + table + "]"));
                using (DataAccess data = new DataAccess(_store.Settings))
                {
                    data.Execute("DROP TABLE [" + table + "]");
                }
                try
                {
                    // The sync must fail on the missing table and leave the table of the parent
                    // record with no rows.
                    Assert.ThrowsAny<Exception>(() => Sync(SyncEntityName.SaleTransaction));
                    Assert.Empty(Rows(tables[1]));
                }
                finally
                {
                    // Recreating in finally restores the table even when an assertion fails, so
                    // later tests still find it.
                    using (DataAccess data = new DataAccess(_store.Settings))
                    {
                        data.Execute(create.Substring(0, create.IndexOf(");") + 2));
                    }
                }
            }
            // Once both tables are back, the two transactions are in the queue exactly once.
            Assert.Equal(2, Rows("TransactionOutQueue").Count);
        }

        [Fact]
        public void InventoryImportsMapMovementsMatchByExternalIdAndExportsSkipTheStoresOwn()
        {
            const string columns = "[ExternalId],[LookupCode],[Quantity],[InventoryTransactionType],[Area]";
            // OWN-1 is expected to match an existing transaction by ExternalId, so it is neither
            // added again nor exported.
            Queue("InventoryTransactionInQueue", columns, "OWN-1", "P-1", 1.0, 4, 0);
            Queue("InventoryTransactionInQueue", columns, "R-1", "P-1", 3.0, 1, 1);
            Queue("InventoryTransactionInQueue", columns, "R-2", "P-1", 3.0, 1, 2);
            // Type 5 with quantity 2 is expected to become MovementIn with quantity -2.
            Queue("InventoryTransactionInQueue", columns, "R-3", "P-1", 2.0, 5, 0);
            // An unsupported type is still submitted, as Unknown, and raises a notification.
            Queue("InventoryTransactionInQueue", columns, "R-4", "P-1", 1.0, 99, 0);
            // An unknown lookup code leaves the transaction unsubmitted and its row at status 3
            // with "Problem 31".
            Queue("InventoryTransactionInQueue", columns, "R-5", "P-404", 1.0, 4, 0);

            Sync(SyncEntityName.InventoryTransaction);

            // Finds the submitted transaction by ExternalId, or null when there is none.
            Func<string, InventoryTransaction> submitted = id => Service.Data.InventoryTransactions.Select(r => r.Entity).SingleOrDefault(t => t.ExternalId == id);
            Assert.Equal(InventoryMovementType.AdjustmentIncrease, submitted("R-1").Movement);
            Assert.Equal(InventoryMovementType.MovementOut, submitted("R-2").Movement);
            Assert.Equal(InventoryMovementType.MovementIn, submitted("R-3").Movement);
            Assert.Equal(-2m, submitted("R-3").Quantity);
            Assert.Equal(3m, submitted("R-1").Quantity);
            Assert.Equal(InventoryMovementType.Unknown, submitted("R-4").Movement);
            Assert.True(Notifications.WaitFor("Inventory transaction R-4 has an unsupported transaction type of 99"));
            Assert.Null(submitted("R-5"));
            Assert.True(Notifications.WaitFor("Problem 31"));
            // Every imported transaction is expected to carry source store id 3.
            Assert.All(new[] { "R-1", "R-2", "R-3", "R-4" }, id => Assert.Equal(3, submitted(id).SourceStoreId));
            Assert.Equal(1, Service.Data.InventoryTransactions.Count(r => r.Entity.ExternalId == "OWN-1"));
            Assert.Equal(new[] { 2, 2, 2, 2, 2, 3 }, Rows("InventoryTransactionInQueue").Cast<DataRow>().Select(r => (int)r["QueueEntryStatus"]).ToArray());
            // The id of the matched existing transaction is written back to OWN-1's queue row.
            Assert.Equal(2, Rows("InventoryTransactionInQueue")[0]["Id"]);

            // Only OTHER-1 is exported. The transactions imported above are not.
            Assert.Equal(new[] { "OTHER-1" }, Rows("InventoryTransactionOutQueue").Cast<DataRow>().Select(r => (string)r["ExternalId"]).ToArray());
        }
    }
}
