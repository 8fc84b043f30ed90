/*
 * Runs DataAccess against the Store collection fixture, whose Settings point each instance at one
 * shared database. The constructor empties Item, so every test starts from zero rows. The tests
 * cover commands, readers, data sets and fills with paging, the schema of Item, a Timestamp
 * parameter built from a number, and failures raised as exceptions. They also cover how the
 * Required, Ambient, RequiresNew and Supress scopes combine while several instances are open.
 * Count reads through a Supress instance, and the asserts expect it to see only committed work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LorlaVel.DataSource.SQL;
using LorlaVel.VSF.Exceptions;
using Xunit;

namespace LorlaVel.Tests
{
    [Collection("Store")]
    public class DataAccessTests
    {
        /// <summary>
        /// Fixture that xUnit hands to each test class in the Store collection; only its Settings
        /// and Connect are used here.
        /// </summary>
        private readonly StoreDatabase _store;

        public DataAccessTests(StoreDatabase store)
        {
            _store = store;
            using (DataAccess data = new DataAccess(store.Settings))
            {
                // Emptying Item before each test keeps the asserted counts independent of test
                // order, because the fixture's database outlives single tests.
                data.Execute("DELETE FROM [Item]");
            }
        }

        private void AddItems(params string[] codes)
        {
            using (DataAccess data = new DataAccess(_store.Settings))
            {
                foreach (string code in codes)
                {
                    // Quantity is set to the code's length, so A, BB and CCC get 1, 2 and 3; the
                    // lookups below rely on these numbers.
                    data.Execute("INSERT INTO [Item] ([Code],[Quantity]) VALUES (@Code,@Quantity)",
                        DataAccess.CreateParameter("@Code", SqlDbType.NVarChar, code, 20),
                        DataAccess.CreateParameter("@Quantity", SqlDbType.Int, code.Length));
                }
            }
        }

        private int Count()
        {
            using (DataAccess data = new DataAccess(_store.Settings, DbTransactionScope.Supress))
            {
                return data.GetTableRowCount("Item", null);
            }
        }

        [Fact]
        public void CommandsReadAndWriteThroughTheStandIn()
        {
            AddItems("A", "BB", "CCC");
            using (DataAccess data = new DataAccess(_store.Settings))
            {
                Assert.Equal(1, data.Execute("UPDATE [Item] SET [Quantity]=10 WHERE [Code]='A'"));
                Assert.Equal(3, data.GetTableRowCount("Item", null));
                // After A is set to 10, only BB (2) and CCC (3) stay under 5, which gives 2.
                Assert.Equal(2, data.GetTableRowCount("Item", "WHERE [Quantity] < 5"));
                Assert.Equal("BB", data.ExecuteScalar("SELECT [Code] FROM [Item] WHERE [Quantity]=@Quantity", DataAccess.CreateParameter("@Quantity", SqlDbType.Int, 2)));

                using (SqlDataReader reader = data.ExecuteReader("SELECT [Code],[Quantity],[Active],[Created] FROM [Item] ORDER BY [Code] DESC"))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("CCC", reader.GetString(0));
                    Assert.Equal(3, reader.GetInt32(1));
                    // Active and Created were never inserted, so these checks expect the table
                    // itself to fill in true and the current time.
                    Assert.True(reader.GetBoolean(2));
                    Assert.True((DateTime.Now - reader.GetDateTime(3)).Duration() < TimeSpan.FromMinutes(5));
                }

                DataSet all = data.ExecuteDataSet("SELECT [Code] FROM [Item] ORDER BY [Code]");
                Assert.Equal(3, all.Tables[0].Rows.Count);
                // Ordered by Code the rows are A, BB and CCC, so each paged call here and below is
                // expected to return just the second row, BB.
                DataSet page = data.ExecuteDataSet("SELECT [Code] FROM [Item] ORDER BY [Code]", 1, 1);
                Assert.Equal("BB", Assert.Single(page.Tables["Table1"].Rows.Cast()) ["Code"]);

                DataSet filled = new DataSet();
                data.Fill("SELECT [Code] FROM [Item] ORDER BY [Code]", filled);
                Assert.Equal(3, filled.Tables["Results"].Rows.Count);
                DataSet paged = new DataSet();
                data.Fill("SELECT [Code] FROM [Item] ORDER BY [Code]", paged, 1, 2);
                Assert.Equal("BB", Assert.Single(paged.Tables["Results"].Rows.Cast())["Code"]);
                DataTable table = new DataTable();
                data.Fill("SELECT [Code],[Quantity] FROM [Item]", table);
                Assert.Equal(3, table.Rows.Count);

                DataTable schema = data.GetSchemaTable("Item");
                // The schema lists every column of Item in declared order, including ItemId, Price
                // and Version, which these tests never write; Price at index 3 must map to
                // decimal.
                Assert.Equal(new[] { "ItemId", "Code", "Quantity", "Price", "Active", "Created", "Version" }, schema.Rows.Cast().ConvertAll(r => (string)r["ColumnName"]).ToArray());
                Assert.Equal(typeof(decimal), schema.Rows[3]["DataType"]);

                // 258 is 0x0102, so the Timestamp value is those eight bytes big-endian:
                // 0,0,0,0,0,0,1,2. The same bytes must come back from the table.
                SqlParameter version = DataAccess.CreateParameter("@Version", SqlDbType.Timestamp, 258L);
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 1, 2 }, (byte[])version.Value);
                data.Execute("UPDATE [Item] SET [Version]=@Version WHERE [Code]='A'", version);
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 1, 2 }, (byte[])data.ExecuteScalar("SELECT [Version] FROM [Item] WHERE [Code]='A'"));
            }
        }

        [Fact]
        public void FailuresRaiseExceptions()
        {
            // The settings from Connect("wrong") make the constructor itself throw, with the
            // SqlException inside; 18456 is SQL Server's number for a failed login.
            DataConnectionException refused = Assert.Throws<DataConnectionException>(() => new DataAccess(_store.Connect("wrong")));
            Assert.Equal(18456, ((SqlException)refused.InnerException).Number);

            using (DataAccess data = new DataAccess(_store.Settings))
            {
                Assert.Throws<SqlException>(() => data.Execute("INSERT INTO [Missing] ([Code]) VALUES ('A')"));
                // Leaving out Code is expected to be refused by the table, surfacing as
                // SqlException just as the missing table does.
                Assert.Throws<SqlException>(() => data.Execute("INSERT INTO [Item] ([Quantity]) VALUES (1)"));
            }
        }

        [Fact]
        public void RequiredScopeCommitsOnlyWhenEveryJoinerCompleted()
        {
            using (DataAccess data = new DataAccess(_store.Settings, DbTransactionScope.Required))
            {
                data.Execute("INSERT INTO [Item] ([Code]) VALUES ('kept')");
                data.Complete();
            }
            using (DataAccess data = new DataAccess(_store.Settings, DbTransactionScope.Required))
            {
                data.Execute("INSERT INTO [Item] ([Code]) VALUES ('dropped')");
            }
            // 'kept' committed because Complete ran before Dispose, while 'dropped' was undone on
            // Dispose, so one row remains.
            Assert.Equal(1, Count());

            // The outer scope completes but the inner joiner disposes last without completing.
            DataAccess outer = new DataAccess(_store.Settings, DbTransactionScope.Required);
            DataAccess inner = new DataAccess(_store.Settings, DbTransactionScope.Ambient);
            inner.Execute("INSERT INTO [Item] ([Code]) VALUES ('joined')");
            outer.Complete();
            outer.Dispose();
            // Although outer is already disposed, the transaction is still open for inner, which
            // sees 'kept' and 'joined', that is 2 rows.
            Assert.Equal(2, (int)inner.ExecuteScalar("SELECT COUNT(*) FROM [Item]"));
            inner.Dispose();
            // When the last joiner leaves without completing, the work is undone, and only 'kept'
            // stays.
            Assert.Equal(1, Count());

            // An inner Required joiner that fails without completing undoes the completed outer work.
            outer = new DataAccess(_store.Settings, DbTransactionScope.Required);
            outer.Execute("INSERT INTO [Item] ([Code]) VALUES ('outer')");
            inner = new DataAccess(_store.Settings, DbTransactionScope.Required);
            inner.Execute("INSERT INTO [Item] ([Code]) VALUES ('inner')");
            inner.Dispose();
            outer.Complete();
            outer.Dispose();
            // outer's Complete cannot save the work once inner has left without completing, so the
            // count stays at 1.
            Assert.Equal(1, Count());

            // When both complete, the joined work commits.
            outer = new DataAccess(_store.Settings, DbTransactionScope.Required);
            outer.Execute("INSERT INTO [Item] ([Code]) VALUES ('outer')");
            inner = new DataAccess(_store.Settings, DbTransactionScope.Required);
            inner.Execute("INSERT INTO [Item] ([Code]) VALUES ('inner')");
            inner.Complete();
            inner.Dispose();
            outer.Complete();
            outer.Dispose();
            // 'kept' plus 'outer' and 'inner' gives 3.
            Assert.Equal(3, Count());
        }

        [Fact]
        public void RequiresNewDecidesOnItsOwnAndSupressReadsOutsideTheTransaction()
        {
            using (DataAccess outer = new DataAccess(_store.Settings, DbTransactionScope.Required))
            {
                // RequiresNew runs its own transaction, so 'own' commits on its Complete whatever
                // the outer scope does later.
                using (DataAccess own = new DataAccess(_store.Settings, DbTransactionScope.RequiresNew))
                {
                    own.Execute("INSERT INTO [Item] ([Code]) VALUES ('own')");
                    own.Complete();
                }
                using (DataAccess own = new DataAccess(_store.Settings, DbTransactionScope.RequiresNew))
                {
                    own.Execute("INSERT INTO [Item] ([Code]) VALUES ('undone')");
                    // The outer instance reads on its own connection, not the newer one on top.
                    using (SqlDataReader reader = outer.ExecuteReader("SELECT COUNT(*) FROM [Item]"))
                    {
                        Assert.True(reader.Read());
                        // The 1 is the committed 'own'; the uncompleted 'undone' on the newer
                        // instance is not counted.
                        Assert.Equal(1, reader.GetInt32(0));
                    }
                }
                outer.Execute("INSERT INTO [Item] ([Code]) VALUES ('outer')");
                // Inside its own transaction, outer counts 'own' plus its own uncommitted insert,
                // 2 in all.
                Assert.Equal(2, (int)outer.ExecuteScalar("SELECT COUNT(*) FROM [Item]"));
                // GetTableRowCount is expected to read outside the transaction, so it sees only
                // the committed 'own'.
                Assert.Equal(1, outer.GetTableRowCount("Item", null));
            }
            // outer never completes, so its insert is undone and only 'own' remains; 'undone'
            // rolled back when its instance was disposed.
            Assert.Equal(1, Count());
        }
    }

    internal static class RowExtensions
    {
        /// <summary>
        /// Copies the rows into a List in collection order, so Assert.Single yields a typed DataRow
        /// and ConvertAll is available.
        /// </summary>
        public static System.Collections.Generic.List<DataRow> Cast(this DataRowCollection rows)
        {
            System.Collections.Generic.List<DataRow> list = new System.Collections.Generic.List<DataRow>();
            foreach (DataRow row in rows)
            {
                list.Add(row);
            }
            return list;
        }
    }
}
