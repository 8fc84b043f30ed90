/*
 * Exercises the SQL data connector, loaded by reflection as the engine loads it, against the
 * shared store database. It covers queue mappers for incoming customers and outgoing transactions,
 * and a direct mapper for sync status. Each test starts from emptied queue and sync-status tables,
 * sets queue fields by name through EntityHelper, saves through a mapper, then reads back by
 * search or by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Entities;
using LorlaVel.VSF.OrderProcessing;
using LorlaVel.DataSource.SQL;
using Xunit;

namespace LorlaVel.Tests
{
    /// <summary>
    /// Tests in the "Store" collection share one StoreDatabase fixture, and xUnit runs them one at
    /// a time, so the clean-up in the constructor can't race another test.
    /// </summary>
    [Collection("Store")]
    public class DataConnectorTests
    {
        private readonly IDataConnector _connector;

        public DataConnectorTests(StoreDatabase store)
        {
            using (DataAccess data = new DataAccess(store.Settings))
            {
                // xUnit builds a new instance per test, so these tables are emptied before every
                // test; the ordered and single-row asserts below depend on starting empty.
                data.Execute("DELETE FROM [CustomerInQueue];DELETE FROM [TransactionOutQueue];DELETE FROM [EntitySyncStatus]");
            }
            // As the engine creates it: the assembly by file name, the connector by type name.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorlaVel.DataConnector.SQL.dll"));
            _connector = (IDataConnector)assembly.CreateInstance("LorlaVel.Connector.SQL.DataConnectorSQL");
        }

        /// <summary>
        /// Builds a customer queue entry in the New state with the given creation time; queue
        /// fields are not properties and are set by name.
        /// </summary>
        private Customer Queued(string accountNumber, DateTime created)
        {
            Customer customer = new Customer { AccountNumber = accountNumber, SignupSource = SignupPoints.External };
            EntityHelper.SetProperty(customer, "QueueEntryStatus", (int)Constants.InQueueStatusCode.New);
            EntityHelper.SetProperty(customer, "QueueEntryCreated", created);
            return customer;
        }

        [Fact]
        public void InQueueCustomersAreFoundByStatusOldestFirstAndUpdatedInPlace()
        {
            // C-2 is saved before C-1 but created later, and C-0 is created earliest but already
            // marked successful, so the search must order by creation time and filter by status
            // rather than follow save order.
            EntityMapper<Customer> mapper = _connector.GetInQueueMapper<Customer>();
            Assert.True(mapper.Save(Queued("C-2", new DateTime(2026, 3, 2))));
            Assert.True(mapper.Save(Queued("C-1", new DateTime(2026, 3, 1))));
            Customer done = Queued("C-0", new DateTime(2026, 2, 1));
            EntityHelper.SetProperty(done, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
            Assert.True(mapper.Save(done));

            EntitySearch<Customer> search = new EntitySearch<Customer>(mapper);
            // Status value 1 is expected to select only the New entries: the result is C-1 then
            // C-2, without C-0.
            search.AddSearchCriteria(new SearchCriteria("QueueEntryStatus", SearchCriteria.ComparisonOperators.equal, 1));
            search.AddOrderCriteria("QueueEntryCreated");
            List<Customer> found = mapper.Search(search);
            Assert.Equal(new[] { "C-1", "C-2" }, found.ConvertAll(c => c.AccountNumber).ToArray());
            Assert.Equal(SignupPoints.External, found[0].SignupSource);

            // Id is the customer's own id, separate from QueueEntryId; saving the found entry
            // again updates its queue row, so loading by that QueueEntryId returns Id 77 and
            // status 2, and only C-2 still matches the search.
            found[0].Id = 77;
            EntityHelper.SetProperty(found[0], "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
            Assert.True(mapper.Save(found[0]));
            Customer updated = mapper.Load(null, new List<string> { "QueueEntryId" }, new List<string> { EntityHelper.GetProperty(found[0], "QueueEntryId").ToString() });
            Assert.Equal(77, updated.Id);
            Assert.Equal(2, EntityHelper.GetProperty<int>(updated, "QueueEntryStatus"));
            Assert.Single(mapper.Search(search));
        }

        [Fact]
        public void SaveInAContextThatIsNotCompletedLeavesNothing()
        {
            EntityMapper<Transaction> mapper = _connector.GetOutQueueMapper<Transaction>();
            // The context comes from the data source named by the Transaction entity's physical
            // model, so the save joins it; disposing it without Complete leaves the out queue
            // empty.
            EntityModel physical = _connector.GetEntityDefinition("Transaction").GetEntityModel(EntityModel.ModelType.Physical);
            using (DataContext context = _connector.GetDataSourceDefinition(physical.DataSource).DataSource.RequestContext())
            {
                Transaction transaction = new Transaction { Id = 5 };
                EntityHelper.SetProperty(transaction, "StoreName", "Main Street");
                Assert.True(mapper.Save(context, transaction));
            }
            Assert.Empty(mapper.Search(new EntitySearch<Transaction>(mapper)));
        }

        [Fact]
        public void OutQueueRowsSavedWithoutStatusReadBackAsNew()
        {
            EntityMapper<Transaction> mapper = _connector.GetOutQueueMapper<Transaction>();
            // No status or creation time is set; the out queue fills in New and a time within five
            // minutes of now.
            Assert.True(mapper.Save(new Transaction { Id = 9 }));
            Transaction saved = Assert.Single(mapper.Search(new EntitySearch<Transaction>(mapper)));
            Assert.Equal((int)Constants.OutQueueStatusCode.New, EntityHelper.GetProperty<int>(saved, "QueueEntryStatus"));
            Assert.True((DateTime.Now - EntityHelper.GetProperty<DateTime>(saved, "QueueEntryCreated")).Duration() < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void SyncStatusSavedDirectlyLoadsBackByName()
        {
            EntityMapper<EntitySyncStatus> mapper = _connector.GetDirectMapper<EntitySyncStatus>();
            EntitySyncStatus status = new EntitySyncStatus { Name = "Customer", InitializeDate = new DateTime(2026, 1, 2, 3, 4, 5) };
            // LocalId starts at 0, and the save writes the generated key back into the entity.
            EntityHelper.SetProperty(status, "LocalId", 0);
            Assert.True(mapper.Save(status));
            Assert.NotEqual(0, EntityHelper.GetProperty<int>(status, "LocalId"));

            EntitySyncStatus loaded = mapper.Load(null, new List<string> { "Name" }, new List<string> { "Customer" });
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), loaded.InitializeDate);
            // LastExport was never set and reads back null; a Name with no row loads as null.
            Assert.Null(loaded.LastExport);
            Assert.Null(mapper.Load(null, new List<string> { "Name" }, new List<string> { "Product" }));
        }
    }
}
