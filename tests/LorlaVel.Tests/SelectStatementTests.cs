/*
 * Checks the SQL that DataSourceSQL builds for an entity search over a two-table model, with no
 * database involved. A model maps properties to fields of an Order table and a left-outer-joined
 * Customer table. An EntitySearch carries eight criteria and two sort orders. The test compares
 * the generated SELECT and SELECT COUNT text, then checks the parameters that both SqlCommands
 * were given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using LorlaVel.DataSource.SQL;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.OrderProcessing;
using Xunit;

namespace LorlaVel.Tests
{
    public class SelectStatementTests
    {
        /// <summary>
        /// Maps a property name onto a field of one table. The property name and the field name may
        /// differ, as with Id and OrderId.
        /// </summary>
        private static PropertyDefinition Property(string name, string table, string field, FieldDefinition.Types type)
        {
            return new PropertyDefinition { Name = name, Table = table, FieldDefinition = new FieldDefinition { Name = field, Type = type } };
        }

        [Fact]
        public void SearchOverTwoJoinedTablesGivesSqlServerSelectAndCount()
        {
            // The join condition is built from each table's Key, read as a property name: Id
            // resolves to [Order].[OrderId] and CustomerOrderId to [Customer].[OrderId].
            EntityModel model = new EntityModel { EntityName = "Order" };
            model.Tables.Add(new TableDefinition { Name = "Order", Key = "Id", KeyIsIdentity = true, Relationship = TableDefinition.RelationTypes.primary });
            model.Tables.Add(new TableDefinition { Name = "Customer", Key = "CustomerOrderId", Relationship = TableDefinition.RelationTypes.leftOuter });
            model.Properties.Add(Property("Id", "Order", "OrderId", FieldDefinition.Types.int32));
            model.Properties.Add(Property("Created", "Order", "Created", FieldDefinition.Types.dateTime));
            model.Properties.Add(Property("Status", "Order", "Status", FieldDefinition.Types.int32));
            model.Properties.Add(Property("Note", "Order", "Note", FieldDefinition.Types.unicodeText));
            model.Properties.Add(Property("CustomerOrderId", "Customer", "OrderId", FieldDefinition.Types.int32));
            model.Properties.Add(Property("Name", "Customer", "Name", FieldDefinition.Types.unicodeText));
            model.Properties.Add(Property("Version", "Order", "Version", FieldDefinition.Types.timestamp));

            EntitySearch<Customer> search = new EntitySearch<Customer>(null);
            search.TopRowCount = 10;
            // Parameters are numbered by the criterion's position in the list, so this first
            // criterion gives @SearchValue0_* and the eighth gives @SearchValue7.
            search.AddSearchCriteria(new SearchCriteria("Status", SearchCriteria.ComparisonOperators.inList, "(1,2)"));
            // OpenParens here and CloseParens on the next criterion put the OR inside brackets, so
            // it only joins the Created and Note conditions.
            search.AddSearchCriteria(new SearchCriteria("Created", SearchCriteria.ComparisonOperators.lessThan, new DateTime(1700, 1, 1)) { OpenParens = 1 });
            search.AddSearchCriteria(new SearchCriteria("Note", SearchCriteria.ComparisonOperators.isNull, null) { Logical = SearchCriteria.LogicalOperators.OR, CloseParens = 1 });
            search.AddSearchCriteria(new SearchCriteria("Name", SearchCriteria.ComparisonOperators.like, "O'Brien%"));
            // With a Function set, the value is null and GETUTCDATE() is written in its place, so
            // this criterion adds no parameter.
            search.AddSearchCriteria(new SearchCriteria("Created", SearchCriteria.ComparisonOperators.greaterThanEqual, null) { Function = SearchCriteria.Functions.getUtcDate });
            search.AddSearchCriteria(new SearchCriteria("Name", SearchCriteria.ComparisonOperators.isNotNull, null));
            search.AddSearchCriteria(new SearchCriteria("Status", SearchCriteria.ComparisonOperators.notEqual, 3));
            search.AddSearchCriteria(new SearchCriteria("Version", SearchCriteria.ComparisonOperators.greaterThan, 258L));
            search.AddOrderCriteria("Created", OrderCriteria.Directions.descending);
            search.AddOrderCriteria("Id");

            DataSourceSQL source = new DataSourceSQL(new DataSourceDefinition { Name = "SelectTest" });
            // Only Id gets an AS alias, because only its property name differs from its field
            // name.
            List<PropertyDefinition> columns = new List<PropertyDefinition> { model.Properties[0], model.Properties[1], model.Properties[5] };

            const string from = " FROM [Order] LEFT OUTER JOIN [Customer] ON [Order].[OrderId]=[Customer].[OrderId]";
            // The IN list becomes one parameter per item. The like and notEqual values are written
            // inline as quoted literals, with the apostrophe doubled.
            const string where = " WHERE [Order].[Status] IN (@SearchValue0_0,@SearchValue0_1)"
                + " AND ([Order].[Created]<@SearchValue1"
                + " OR [Order].[Note] IS NULL )"
                + " AND [Customer].[Name] LIKE 'O''Brien%'"
                + " AND [Order].[Created]>=GETUTCDATE()"
                + " AND [Customer].[Name] IS NOT NULL "
                + " AND [Order].[Status]<>'3'"
                + " AND [Order].[Version]>@SearchValue7";
            // Each statement gets its own command, so the parameter checks below cover both
            // commands independently.
            SqlCommand select = new SqlCommand();
            Assert.Equal("SELECT TOP 10 [Order].[OrderId] AS [Id],[Order].[Created],[Customer].[Name]" + from + where
                + " ORDER BY [Order].[Created] DESC,[Order].[OrderId] ASC",
                source.BuildSelectStatement(model, search, columns, select));
            SqlCommand count = new SqlCommand();
            // The count shares FROM and WHERE with the select but has no TOP or ORDER BY.
            Assert.Equal("SELECT COUNT(*)" + from + where, source.BuildSelectCountStatement(model, search, count));

            foreach (SqlCommand command in new[] { select, count })
            {
                // Four parameters: two for the IN list, one for Created and one for Version.
                Assert.Equal(4, command.Parameters.Count);
                Assert.Equal("1", command.Parameters["@SearchValue0_0"].Value);
                Assert.Equal("2", command.Parameters["@SearchValue0_1"].Value);
                Assert.Equal(SqlDbType.Int, command.Parameters["@SearchValue0_1"].SqlDbType);
                // The 1700 date is expected to be raised to 1753-01-01, the lowest value SQL
                // Server's datetime type holds.
                Assert.Equal(new DateTime(1753, 1, 1), command.Parameters["@SearchValue1"].Value);
                // A long compared with a timestamp field is expected as a byte array, not as a
                // number.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 1, 2 }, (byte[])command.Parameters["@SearchValue7"].Value);
            }
        }
    }
}
