/*
 * Drives DataSourceSQL directly with hand-built entity models for an identity-keyed Item table and
 * a caller-keyed Note table. It covers inserts, updates, key checks, loads into readers and data
 * sets, deletes, filtered and ordered searches, and how ANSI, Unicode and binary field types are
 * written. Each test opens its own DataContext; work under an Ambient context is kept only after
 * Complete, and follow-up reads open a second context with no transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LorlaVel.DataSource.SQL;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Entities;
using Xunit;

namespace LorlaVel.Tests
{
    /// <summary>
    /// Entity for the Item model; the model names its key column Id while this property is ItemId,
    /// and Version is used only by the binary-field test's model.
    /// </summary>
    public class Item : EntityBase
    {
        public int ItemId { get; set; }
        public string Code { get; set; }
        public int? Quantity { get; set; }
        public bool? Active { get; set; }
        public DateTime? Created { get; set; }
        public byte[] Version { get; set; }
    }

    [Collection("Store")]
    public class DataSourceTests
    {
        /// <summary>
        /// xUnit creates these fields anew for each test, so the change the binary test makes to
        /// _notes stays within that test.
        /// </summary>
        private readonly DataSourceSQL _source = new DataSourceSQL(new DataSourceDefinition { Name = StoreDatabase.SourceName });
        private readonly EntityModel _items = new EntityModel { EntityName = "Item" };
        private readonly EntityModel _notes = new EntityModel { EntityName = "Note" };

        public DataSourceTests(StoreDatabase store)
        {
            using (DataAccess data = new DataAccess(store.Settings))
            {
                data.Execute("DELETE FROM [Item];DELETE FROM [Note]");
            }
            // The Item key is an identity column, so InsertTableEntity returns the generated key;
            // the Note key is not, so the caller supplies NoteId and the returned key is 0.
            _items.Tables.Add(new TableDefinition { Name = "Item", Key = "Id", KeyIsIdentity = true, Relationship = TableDefinition.RelationTypes.primary });
            _items.Properties.Add(Property("Id", "ItemId", "Item", FieldDefinition.Types.int32, false, null));
            _items.Properties.Add(Property("Code", "Code", "Item", FieldDefinition.Types.unicodeText, true, null));
            // Quantity has a default of "7": an item inserted without a quantity reads back 7.
            _items.Properties.Add(Property("Quantity", "Quantity", "Item", FieldDefinition.Types.int32, true, "7"));
            _items.Properties.Add(Property("Active", "Active", "Item", FieldDefinition.Types.boolean, false, null));
            _items.Properties.Add(Property("Created", "Created", "Item", FieldDefinition.Types.dateTime, true, null));
            _notes.Tables.Add(new TableDefinition { Name = "Note", Key = "NoteId", Relationship = TableDefinition.RelationTypes.primary });
            _notes.Properties.Add(Property("NoteId", "NoteId", "Note", FieldDefinition.Types.int32, true, null));
            _notes.Properties.Add(Property("Text", "Text", "Note", FieldDefinition.Types.unicodeText, false, null));
        }

        /// <summary>
        /// Name is the column name used by keys and reader columns; field is the entity property
        /// and the field definition's name. Only unicodeText fields get a length, of 20.
        /// </summary>
        private static PropertyDefinition Property(string name, string field, string table, FieldDefinition.Types type, bool required, string defaultValue)
        {
            return new PropertyDefinition
            {
                Name = name,
                PropertyName = field,
                Table = table,
                FieldDefinition = new FieldDefinition { Name = field, Type = type, Length = type == FieldDefinition.Types.unicodeText ? 20 : 0, Required = required, DefaultValue = defaultValue },
            };
        }

        /// <summary>
        /// Inserts an item, fails the test if the insert reports failure, and returns the generated
        /// key.
        /// </summary>
        private int Insert(DataContext context, Item item)
        {
            int key;
            Assert.True(_source.InsertTableEntity(context, _items, item, _items.PrimaryTable, out key));
            return key;
        }

        [Fact]
        public void RowsAreInsertedUpdatedLoadedAndDeletedThroughTheContext()
        {
            using (DataContext context = _source.RequestContext(DataContext.TransactionLevel.Ambient))
            {
                int first = Insert(context, new Item { Code = "A-1", Quantity = 3, Active = true });
                int second = Insert(context, new Item { Code = "B-2" });
                // Identity keys grow with each insert, so the second key is above the first and
                // both are positive.
                Assert.True(second > first && first > 0);

                int noteKey;
                Assert.True(_source.InsertTableEntity(context, _notes, new Note { NoteId = 42, Text = "kept" }, _notes.PrimaryTable, out noteKey));
                Assert.Equal(0, noteKey);
                Assert.True(_source.DoesKeyExistInTable(context, _notes, null, _notes.PrimaryTable, 42));

                // The update sets only Code, yet Quantity 3 and Active true still read back below,
                // so properties left null are not written. Updating a key that doesn't exist
                // returns false.
                Assert.True(_source.UpdateTableEntity(context, _items, new Item { ItemId = first, Code = "A-9" }, _items.PrimaryTable));
                Assert.False(_source.UpdateTableEntity(context, _items, new Item { ItemId = second + 100, Code = "none" }, _items.PrimaryTable));

                using (DbDataReader reader = _source.LoadDataReader(context, _items, new List<string> { "Code" }, new List<string> { "A-9" }))
                {
                    Assert.True(reader.Read());
                    Assert.Equal(first, reader["Id"]);
                    Assert.Equal(3, reader["Quantity"]);
                    Assert.Equal(true, reader["Active"]);
                }
                // Key values are passed as strings. B-2 was inserted without Quantity or Created,
                // so its row shows the default 7 and a Created close to now.
                DataRow defaulted = _source.LoadDataSet(context, _items, new List<string> { "Id" }, new List<string> { second.ToString() }).Tables[0].Rows[0];
                Assert.Equal(7, defaulted["Quantity"]);
                Assert.True((DateTime.Now - (DateTime)defaulted["Created"]).Duration() < TimeSpan.FromMinutes(5));

                Assert.True(_source.DeleteTableEntity(context, _items, second, _items.PrimaryTable));
                Assert.False(_source.DoesKeyExistInTable(context, _items, null, _items.PrimaryTable, second));
                Assert.True(_source.DoesKeyExistInTable(context, _items, null, _items.PrimaryTable, first));
                // Complete commits the Ambient work; the later context then sees one row, the
                // first item, because the second was deleted.
                context.Complete();
            }
            using (DataContext context = _source.RequestContext(DataContext.TransactionLevel.None))
            {
                // Empty key and value lists load every row.
                Assert.Equal(1, _source.LoadDataSet(context, _items, new List<string>(), new List<string>()).Tables[0].Rows.Count);
            }
        }

        [Fact]
        public void SearchesSelectFilterOrderAndLimit()
        {
            using (DataContext context = _source.RequestContext(DataContext.TransactionLevel.Ambient))
            {
                Insert(context, new Item { Code = "old", Quantity = 1, Created = new DateTime(2001, 1, 1) });
                Insert(context, new Item { Code = "low", Quantity = 2, Created = new DateTime(2020, 5, 1, 10, 0, 0) });
                Insert(context, new Item { Code = "mid", Quantity = 5, Created = new DateTime(2020, 5, 1, 10, 0, 1) });
                Insert(context, new Item { Code = "top", Quantity = 9, Created = new DateTime(2021, 1, 1) });
                Insert(context, new Item { Code = "new", Quantity = 4, Created = new DateTime(2022, 1, 1) });
                context.Complete();
            }

            EntitySearch<Item> search = new EntitySearch<Item>(null);
            // Greater-than is strict: "low", created at exactly this time, is dropped, while
            // "mid", one second later, stays.
            search.AddSearchCriteria(new SearchCriteria("Created", SearchCriteria.ComparisonOperators.greaterThan, new DateTime(2020, 5, 1, 10, 0, 0)));
            search.AddSearchCriteria(new SearchCriteria("Created", SearchCriteria.ComparisonOperators.lessThan, null) { Function = SearchCriteria.Functions.getDate });
            // The inList value is a ready-made parenthesised list; of the remaining rows only
            // "top" (9) and "mid" (5) match, and "new" (4) is dropped.
            search.AddSearchCriteria(new SearchCriteria("Quantity", SearchCriteria.ComparisonOperators.inList, "(9, 5)"));
            search.AddOrderCriteria("Quantity", OrderCriteria.Directions.descending);
            // The selected columns are Code and Quantity, the model's second and third properties;
            // descending quantity puts "top" first.
            List<PropertyDefinition> columns = _items.Properties.GetRange(1, 2);

            using (DataContext context = _source.RequestContext(DataContext.TransactionLevel.None))
            {
                DataSet found = _source.SearchDataSet(context, _items, search, columns);
                Assert.Equal(new[] { "top", "mid" }, found.Tables[0].Rows.Cast().ConvertAll(r => (string)r["Code"]).ToArray());

                // TopRowCount 1 keeps only the first row of the same ordered search, so the reader
                // yields "top" and then ends.
                search.TopRowCount = 1;
                using (DbDataReader reader = _source.SearchDataReader(context, _items, search, columns))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("top", reader["Code"]);
                    Assert.False(reader.Read());
                }
            }
        }

        [Fact]
        public void AnsiUnicodeAndBinaryFieldsAreSavedAsTheirColumnTypes()
        {
            EntityModel model = new EntityModel { EntityName = "Item" };
            model.Tables.Add(_items.PrimaryTable);
            model.Properties.Add(_items.Properties[0]);
            // This model reuses Item's table and key but declares Code as variable ANSI characters
            // and adds a binary Version column.
            model.Properties.Add(Property("Code", "Code", "Item", FieldDefinition.Types.variantAnsiChars, true, null));
            model.Properties.Add(Property("Version", "Version", "Item", FieldDefinition.Types.binary, true, null));
            // Note's Text becomes a Unicode-characters field; the Greek letter in the value below
            // must survive the round trip.
            _notes.Properties[1].FieldDefinition.Type = FieldDefinition.Types.unicodeChars;

            using (DataContext context = _source.RequestContext(DataContext.TransactionLevel.None))
            {
                int key;
                Assert.True(_source.InsertTableEntity(context, model, new Item { Code = "ANSI-1" }, model.PrimaryTable, out key));
                Assert.True(_source.InsertTableEntity(context, _notes, new Note { NoteId = 1, Text = "Ωmega" }, _notes.PrimaryTable, out key));

                DataRow item = _source.LoadDataSet(context, model, new List<string> { "Code" }, new List<string> { "ANSI-1" }).Tables[0].Rows[0];
                // Version was not set on insert and reads back as an empty byte array.
                Assert.Equal(new byte[0], item["Version"]);
                Assert.Equal("Ωmega", _source.LoadDataSet(context, _notes, new List<string> { "NoteId" }, new List<string> { "1" }).Tables[0].Rows[0]["Text"]);
            }
        }
    }

    /// <summary>
    /// Entity for the Note model, whose key NoteId is supplied by the caller.
    /// </summary>
    public class Note : EntityBase
    {
        public int NoteId { get; set; }
        public string Text { get; set; }
    }
}
