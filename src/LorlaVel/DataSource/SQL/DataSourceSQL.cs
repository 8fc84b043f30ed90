using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using System.Text;

using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Entities;
using LorlaVel.VSF;
using LorlaVel.VSF.Exceptions;
using LorlaVel.VSF.OrderProcessing;

namespace LorlaVel.DataSource.SQL
{
	public sealed class DataSourceSQL : LorlaVel.VSF.DataStore.DataSource
	{
		// PRIVATE PROPERTIES
		private DataAccessSettings _settings;

		// CONSTRUCTORS
		public DataSourceSQL(DataSourceDefinition sourceDefinition)
			: base(sourceDefinition)
		{
			// Build settings object based on sourceDefinition
			_settings = new DataAccessSettings(sourceDefinition.Name);
			_settings.Load();

		}
		public override DataContext RequestContext(DataContext.TransactionLevel transactionLevel)
		{
			return new DataContextSQL(transactionLevel, _settings);
		}

		// PUBLIC METHODS - DataSource Abstract methods
		public override DbDataReader LoadDataReader(DataContext context, EntityModel model, List<string> keys, List<string> values)
		{
			// Build SQL Query
			SqlCommand command = BuildLoadQuery(model, keys, values);

			// Execute command
			return ExecuteReader(context, command);
		}

		public override DataSet LoadDataSet(DataContext context, EntityModel model, List<string> keys, List<string> values)
		{
			// Build SQL Query
			SqlCommand command = BuildLoadQuery(model, keys, values);

			// Execute command
			return ExecuteDataSet(context, command);
		}

		// PRIVATE METHODS
		private SqlCommand BuildLoadQuery(EntityModel model, List<string> keys, List<string> values)
		{
			SqlCommand sqlCommand = null;
			const string internalFilterPrefix = "@FilterName";

			// Build a list of Fields
			StringBuilder sb = new StringBuilder();

			// Start with the SELECT statement, which requires a list of the column names
			sb.Append("SELECT ");
			foreach (PropertyDefinition pd in model.Properties)
			{
				if ((pd.Direction & PropertyDefinition.PropertyDirections.Out) != 0)
				{
					sb.AppendFormat("[{0}].[{1}]", pd.Table, pd.Field);
					if (pd.Field != pd.Name)
					{
						sb.AppendFormat(" AS {0}", pd.Name);
					}
					sb.Append(",");
				}
			}
			// remove trailing comma
			sb.Length--;

			// Followed by the FROM, which requires a table list.
			// (but pull the Primary table first, to make sure we're working with it first.)
			TableDefinition primaryTable = null;
			foreach (TableDefinition td in model.Tables)
			{
				if (td.Relationship == TableDefinition.RelationTypes.primary)
				{
					if (primaryTable != null)
					{
						throw new InvalidEntityException(model.EntityName, string.Format("Multiple primary tables in relationship ({0}/{1}.", primaryTable.Name, td.Name));
					}
					else
					{
						primaryTable = td;
						sb.AppendFormat(" FROM [{0}]", td.Name);
					}
				}
			}

			foreach (TableDefinition td in model.Tables)
			{
				// skip the primary table, we did that already
				if (td.Relationship != TableDefinition.RelationTypes.primary)
				{
					// decide which join to use
					switch (td.Relationship)
					{
						case TableDefinition.RelationTypes.inner:
							sb.Append(" JOIN");
							break;
						case TableDefinition.RelationTypes.leftOuter:
							sb.Append(" LEFT OUTER JOIN");
							break;
						case TableDefinition.RelationTypes.rightOuter:
							sb.Append(" RIGHT OUTER JOIN");
							break;
						case TableDefinition.RelationTypes.fullOuter:
							sb.Append(" FULL OUTER JOIN");
							break;
						default:
							// Shouldn't happen, but if it does send out an error
							throw new InvalidEntityException(model.EntityName, string.Format("Relationship {0} does not have a valid type ({1}).", model.EntityName, td.Relationship.ToString()));
					}

					// Append the table name
					sb.AppendFormat(" [{0}] ON", td.Name);

					// add the relationship
					// b/c the model can theoretically have multiple tables, we run this join once per table
					// every table should be joined to the primary table
					PropertyDefinition primaryKey = model.GetPropertyDefinition(primaryTable.Key);
					PropertyDefinition secondaryKey = model.GetPropertyDefinition(td.Key);
					sb.AppendFormat(" [{0}].[{1}]=[{2}].[{3}]", primaryKey.Table, primaryKey.Field, secondaryKey.Table, secondaryKey.Field);
				}
			}

			sqlCommand = new SqlCommand();

			// Now add the WHERE clause;
			for (int i = 0; i < keys.Count; ++i)
			{
				string internalFilterName = internalFilterPrefix + i.ToString();

				if (i == 0)
				{
					sb.Append(" WHERE");
				}
				else
				{
					sb.Append(" AND");
				}
				// User passes in the property name as defined in the Model .cs file.
				string filterName = keys[i];
				object filterValue = values[i];

				// Get the actual SQL place where this data comes from.
				PropertyDefinition pd = model.GetPropertyDefinition(filterName);

				// sType will help us pass it to the DataAccess Layer
				SqlDbType sType = SqlTypeFromFieldType(pd.FieldDefinition.Type);

				// Build the SQL Search argument
				sb.AppendFormat(" [{0}].[{1}]={2}", pd.Table, pd.Field, internalFilterName);
				SqlParameter param = DataAccess.CreateParameter(internalFilterName, sType, filterValue);
				sqlCommand.Parameters.Add(param);
			}

			// Return the command assembled
			sqlCommand.CommandText = sb.ToString();
			sqlCommand.CommandType = CommandType.Text;

			return sqlCommand;
		}

		public override bool InsertTableEntity(DataContext context, EntityModel model, EntityBase entity, TableDefinition table, out Int32 newKeyValue)
		{
			// Create command
			SqlCommand command = new SqlCommand();

			// Create StringBuilders for ordering values
			StringBuilder sbFieldNames = new StringBuilder();
			StringBuilder sbParamNames = new StringBuilder();
			newKeyValue = 0;

			// Create insert into statement, using number formatting for table and columns
			sbFieldNames.AppendFormat("INSERT {0} (", table.Name);
			foreach (PropertyDefinition pd in model.Properties)
			{
				if (pd.Table == table.Name && (pd.Direction & PropertyDefinition.PropertyDirections.In) != 0)
				{
					if (pd.Name == table.Key && table.KeyIsIdentity)
					{
						continue;
					}
					object property = EntityHelper.GetProperty(entity, pd.PropertyName);

					// If this is a required value and we are inserting a new 
					// record and no value has been provided, we try to create
					// one for them. That way your SQL parameters don't error out
					// required fields that didn't need to be provided by the
					// caller.
					if (property == null)
					{
						if (!pd.FieldDefinition.Required)
						{
							continue;
						}
						else
						{
							property = GetDefaultValue(entity, pd);
						}
					}

					// Create SQL Parameter for SelectCommand
					string paramName = "@" + pd.Name;

					sbFieldNames.AppendFormat("{0},", pd.Field);
					sbParamNames.Append(paramName);
					sbParamNames.Append(",");

					DbParameter param = DataAccess.CreateParameter(paramName, SqlTypeFromFieldType(pd.FieldDefinition.Type), property, pd.FieldDefinition.Length);
					command.Parameters.Add(param);
				}
			}

			// Remove trailing comma
			sbFieldNames.Length--;
			sbParamNames.Length--;

			// Complete SQL 
			sbFieldNames.Append(") VALUES (");
			sbFieldNames.Append(sbParamNames.ToString());
			sbFieldNames.Append(");SELECT @@ROWCOUNT,");
			if (table.KeyIsIdentity)
			{
				sbFieldNames.Append("CAST(SCOPE_IDENTITY() as Int)");
			}
			else
			{
				sbFieldNames.Append("NULL");
			}

			// Set SelectCommand fields
			command.CommandType = CommandType.Text;
			command.CommandText = sbFieldNames.ToString();

			// Execute command
			using (DbDataReader result = ExecuteReader(context, command))
			{
				if (result == null || result.IsClosed || !result.HasRows)
				{
					return false;
				}

				if (!result.Read())
				{
					return false;
				}

				if (result.GetInt32(0) == 0)
				{
					return false;
				}

				if (!result.IsDBNull(1))
				{
					newKeyValue = result.GetInt32(1);
				}

				return true;
			}
		}

		public override bool UpdateTableEntity(DataContext context, EntityModel model, EntityBase entity, TableDefinition table)
		{
			// Create command
			SqlCommand command = new SqlCommand();

			// Create sb's for building up SQL statement
			StringBuilder sbFieldChanges = new StringBuilder();
			StringBuilder sbLog = new StringBuilder();

			// Create Update statement
			sbFieldChanges.AppendFormat("UPDATE {0} SET ", table.Name);
			foreach (PropertyDefinition pd in model.Properties)
			{
				if (pd.Table == table.Name && (pd.Direction & PropertyDefinition.PropertyDirections.In) != 0)
				{
					// skip primary key updates
					if (pd.Name == table.Key)
					{
						continue;
					}

					object property = EntityHelper.GetProperty(entity, pd.PropertyName);
					if (property == null)
					{
						continue;
					}

					string paramName = "@" + pd.Name;
					sbFieldChanges.AppendFormat("[{0}]={1},", pd.Field, paramName);

					DbParameter param = DataAccess.CreateParameter(paramName, SqlTypeFromFieldType(pd.FieldDefinition.Type), property, pd.FieldDefinition.Length);
					command.Parameters.Add(param);
				}
			}
			// Remove trailing comma
			sbFieldChanges.Length--;

			// find the field name of the primary key for building the where clause
			PropertyDefinition primaryKey = model.GetPropertyDefinition(table.Key);

			// Complete SQL Statement
			sbFieldChanges.AppendFormat(" WHERE [{0}]=@PrimaryKey;SELECT @@ROWCOUNT", primaryKey.FieldDefinition.Name);

			command.Parameters.Add(DataAccess.CreateParameter("@PrimaryKey", SqlDbType.Int, EntityHelper.GetProperty(entity, primaryKey.PropertyName)));

			// Set Command
			command.CommandType = CommandType.Text;
			command.CommandText = sbFieldChanges.ToString() + sbLog.ToString();

			// execute command
			using (DbDataReader result = ExecuteReader(context, command))
			{
				if (result == null || result.IsClosed || !result.HasRows)
				{
					return false;
				}

				if (!result.Read())
				{
					return false;
				}

				if (result.GetInt32(0) == 0)
				{
					return false;
				}
			}

			return true;
		}

		public override bool DeleteTableEntity(DataContext context, EntityModel model, int id, TableDefinition table)
		{
			// Create command
			SqlCommand command = new SqlCommand();

			// Create sb's for building up SQL statement
			StringBuilder sbFieldChanges = new StringBuilder();
			StringBuilder sbLog = new StringBuilder();

			// Create Delete Statement
			sbFieldChanges.AppendFormat("DELETE {0} ", table.Name);

			// find the field name of the primary key for building the where clause
			PropertyDefinition primaryKey = model.GetPropertyDefinition(table.Key);

			// Complete SQL Statement
			sbFieldChanges.AppendFormat(" WHERE [{0}]=@PrimaryKey;SELECT @@ROWCOUNT", primaryKey.FieldDefinition.Name);
			command.Parameters.Add(DataAccess.CreateParameter("@PrimaryKey", SqlDbType.Int, id));

			// Set Command
			command.CommandType = CommandType.Text;
			command.CommandText = sbFieldChanges.ToString() + sbLog.ToString();

			// execute command
			using (DbDataReader result = ExecuteReader(context, command))
			{
				if (result == null || result.IsClosed || !result.HasRows)
				{
					return false;
				}

				if (!result.Read())
				{
					return false;
				}
				if (result.GetInt32(0) == 0)
				{
					return false;
				}
			}
			return true;
		}

		public override bool DoesKeyExistInTable(DataContext context, EntityModel model, EntityBase entity, TableDefinition table, int key)
		{
			// Create command
			SqlCommand command = new SqlCommand();

			// find the field name of the primary key for building the where clause
			PropertyDefinition primaryKey = model.GetPropertyDefinition(table.Key);

			// Set Command
			command.CommandType = CommandType.Text;
			command.CommandText = string.Format("SELECT COUNT(*) FROM {0} WHERE {1}=@TableKey", primaryKey.Table, primaryKey.Field);
			command.Parameters.Add(DataAccess.CreateParameter("@TableKey", SqlDbType.Int, key));

			// execute command
			object result = ExecuteScalar(context, command);

			if (result == null || (int)result == 0)
			{
				return false;
			}

			return true;
		}

		// Utility method.
		private object GetDefaultValue(EntityBase entity, PropertyDefinition property)
		{
			// First attempt: by using the property attribute
			if (property.DefaultValue != null)
			{
				return LorlaVel.VSF.TypeConversion.ConvertType(property.DefaultValue, EntityHelper.GetPropertyType(entity, property.PropertyName));
			}

			// Second attempt: by using the field attribute
			if (property.FieldDefinition.DefaultValue != null)
			{
				return LorlaVel.VSF.TypeConversion.ConvertType(property.FieldDefinition.DefaultValue, EntityHelper.GetPropertyType(entity, property.PropertyName));
			}

			// Third attempt: Build up default values based on data type:
			switch (property.FieldDefinition.Type)
			{
				case FieldDefinition.Types.unicodeText:
				case FieldDefinition.Types.unicodeChars:
				case FieldDefinition.Types.fixedAnsiChars:
				case FieldDefinition.Types.ansiText:
				case FieldDefinition.Types.variantAnsiChars:
					return String.Empty;

				case FieldDefinition.Types.binary:
				case FieldDefinition.Types.fixedBinary:
					return new byte[0];

				case FieldDefinition.Types.boolean:
					return false;

				case FieldDefinition.Types.int32:
				case FieldDefinition.Types.byte1:
				case FieldDefinition.Types.int16:
				case FieldDefinition.Types.int64:
				case FieldDefinition.Types.single1:
				case FieldDefinition.Types.decimal1:
				case FieldDefinition.Types.currency:
					return 0;

				case FieldDefinition.Types.dateTime:
				case FieldDefinition.Types.date:
				case FieldDefinition.Types.time:
					return DateTime.Now;

				case FieldDefinition.Types.timestamp:
					return 0;

				case FieldDefinition.Types.uniqueIdentifier:
					return Guid.NewGuid();
				
				default:
					throw new NotSupportedException(String.Format("Field for property {0} requires a value and a default could not be found or generated.", property.Name));
			}
		}

		public override DataSet SearchDataSet<T>(DataContext context, EntityModel model, EntitySearch<T> search, List<PropertyDefinition> properties)
		{
			// Build SQL Query
			SqlCommand command = new SqlCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = BuildSelectStatement<T>(model, search, properties, command);

			// Execute command
			return ExecuteDataSet(context, command);
		}

		public override DbDataReader SearchDataReader<T>(DataContext context, EntityModel model, EntitySearch<T> search, List<PropertyDefinition> properties)
		{
			// Build SQL Query
			SqlCommand command = new SqlCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = BuildSelectStatement<T>(model, search, properties, command);

			// Execute command
			return ExecuteReader(context, command);
		}

		// PUBLIC METHODS - Specific to SQLDataSource.
		public string BuildSelectStatement<T>(EntityModel model, EntitySearch<T> search, List<PropertyDefinition> propertyList, SqlCommand command)
			where T : EntityBase, new()
		{
			StringBuilder sb = new StringBuilder();

			// SELECT
			sb.Append(BuildSelectClause(model, search, propertyList));

			// FROM
			sb.Append(BuildFromClause(model, search));

			// WHERE
			sb.Append(BuildWhereClause(model, search, command));

			// ORDER BY
			sb.Append(BuildOrderClause(model, search));

			// Return the SQL statement
			return sb.ToString();
		}

		public string BuildSelectCountStatement<T>(EntityModel model, EntitySearch<T> search, SqlCommand command)
			where T : EntityBase, new()
		{
			StringBuilder sb = new StringBuilder();

			// SELECT
			sb.Append("SELECT COUNT(*)");

			// FROM
			sb.Append(BuildFromClause(model, search));

			// WHERE
			sb.Append(BuildWhereClause(model, search, command));

			// Return the SQL statement
			return sb.ToString();
		}


		// PRIVATE METHODS
		private string BuildSelectClause<T>(EntityModel model, EntitySearch<T> search, List<PropertyDefinition> propertyList)
			where T : EntityBase, new()
		{
			StringBuilder sb = new StringBuilder("SELECT ");

			if (search.TopRowCount != 0)
			{
				sb.AppendFormat("TOP {0} ", search.TopRowCount);
			}

			foreach (PropertyDefinition property in propertyList)
			{
				sb.AppendFormat("[{0}].[{1}]", property.Table, property.Field);
				if (property.Field != property.Name)
				{
					sb.AppendFormat(" AS [{0}]", property.Name);
				}
				sb.Append(",");
			}

			// Remove trailing comma
			sb.Length = sb.Length - 1;

			return sb.ToString();
		}

		private string BuildFromClause<T>(EntityModel model, EntitySearch<T> search)
			where T : EntityBase, new()
		{
			StringBuilder sb = new StringBuilder(" FROM ");

			sb.AppendFormat("[{0}]", model.PrimaryTable.Name);

			foreach (TableDefinition table in model.Tables)
			{
				if (table.Relationship != TableDefinition.RelationTypes.primary)
				{
					switch (table.Relationship)
					{
						case TableDefinition.RelationTypes.inner:
							sb.Append(" JOIN ");
							break;
						case TableDefinition.RelationTypes.leftOuter:
							sb.Append(" LEFT OUTER JOIN ");
							break;
						case TableDefinition.RelationTypes.rightOuter:
							sb.Append(" RIGHT OUTER JOIN ");
							break;
						case TableDefinition.RelationTypes.fullOuter:
							sb.Append(" FULL OUTER JOIN ");
							break;
					}

					PropertyDefinition primaryKey = model.GetPropertyDefinition(model.PrimaryTable.Key);
					PropertyDefinition secondaryKey = model.GetPropertyDefinition(table.Key);
					sb.AppendFormat("[{0}] ON [{1}].[{2}]=[{3}].[{4}]", table.Name, primaryKey.Table, primaryKey.Field, secondaryKey.Table, secondaryKey.Field);
				}
			}

			return sb.ToString();
		}

		private string BuildWhereClause<T>(EntityModel model, EntitySearch<T> search, SqlCommand command)
			where T : EntityBase, new()
		{
			if (search.SearchCriteriaList.Count == 0)
			{
				return "";
			}

			// WHERE
			StringBuilder sb = new StringBuilder(" WHERE ");

			for (int i = 0; i < search.SearchCriteriaList.Count; ++i)
			{
				// FOO == Property
				// LDX == Logical Operator
				// PTH == Parenthesis
				// CMP == Comparison Operator
				// BAR == Value
				//    BAR
				// FOO  CMP LDX
				//    BAR
				//  PTH PTH
				SearchCriteria sc = search.SearchCriteriaList[i];

				PropertyDefinition pd = model.GetPropertyDefinition(sc.PropertyName);

				if (i > 0)
				{
					sb.AppendFormat(" {0} ", sc.Logical.ToString());
				}

				sb.Append('(', sc.OpenParens);

				sb.AppendFormat("[{0}].[{1}]", pd.Table, pd.Field);

				switch (sc.Comparison)
				{
					case SearchCriteria.ComparisonOperators.equal:
						sb.Append("=");
						break;
					case SearchCriteria.ComparisonOperators.greaterThan:
						sb.Append(">");
						break;
					case SearchCriteria.ComparisonOperators.greaterThanEqual:
						sb.Append(">=");
						break;
					case SearchCriteria.ComparisonOperators.inList:
						sb.Append(" IN ");
						break;
					case SearchCriteria.ComparisonOperators.isNotNull:
						sb.Append(" IS NOT NULL ");
						break;
					case SearchCriteria.ComparisonOperators.isNull:
						sb.Append(" IS NULL ");
						break;
					case SearchCriteria.ComparisonOperators.lessThan:
						sb.Append("<");
						break;
					case SearchCriteria.ComparisonOperators.lessThanEqual:
						sb.Append("<=");
						break;
					case SearchCriteria.ComparisonOperators.like:
						sb.Append(" LIKE ");
						break;
					case SearchCriteria.ComparisonOperators.notEqual:
						sb.Append("<>");
						break;
				}

				if (sc.Value != null)
				{
					string paramName = "@SearchValue" + i.ToString();

					// A user supplied IN list, such as "(1,2)" or "('a','b')", is split into its
					// items, each sent as a parameter of the field's type.
					if (sc.Comparison == SearchCriteria.ComparisonOperators.inList)
					{
						string[] items = sc.Value.ToString().Trim().TrimStart('(').TrimEnd(')').Split(',');
						sb.Append("(");
						for (int j = 0; j < items.Length; ++j)
						{
							string itemName = paramName + "_" + j.ToString();
							sb.Append(j == 0 ? itemName : "," + itemName);
							command.Parameters.Add(DataAccess.CreateParameter(itemName, SqlTypeFromFieldType(pd.FieldDefinition.Type), items[j].Trim().Trim('\'').Replace("''", "'")));
						}
						sb.Append(")");
					}
					else
					{
						// DateTime values below the smallest value SQL Server
						// accepts are raised to that smallest value.

						switch (pd.FieldDefinition.Type)
						{
							case FieldDefinition.Types.dateTime:
								DateTime dt = Convert.ToDateTime(sc.Value);
								if (dt < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
								{
									dt = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
								}
								sb.Append(paramName);
								command.Parameters.Add(DataAccess.CreateParameter(paramName, SqlDbType.DateTime, dt));
								break;
							case FieldDefinition.Types.timestamp:
								// The row version is a number, sent as the eight bytes it stands for.
								sb.Append(paramName);
								command.Parameters.Add(DataAccess.CreateParameter(paramName, SqlDbType.Timestamp, Convert.ToInt64(sc.Value)));
								break;
							default:
								sb.AppendFormat("'{0}'", sc.Value.ToString().Replace("'", "''"));
								break;
						}
					}
				}
				else if (sc.Function != SearchCriteria.Functions.none)
				{
					switch (sc.Function)
					{
						case SearchCriteria.Functions.getDate:
							sb.Append("GETDATE()");
							break;
						case SearchCriteria.Functions.getUtcDate:
							sb.Append("GETUTCDATE()");
							break;
						default:
							throw new NotSupportedException(string.Format("Unsupported Function {0} in search criteria.", sc.Function));
					}
				}

				sb.Append(')', sc.CloseParens);
			}

			return sb.ToString();
		}

		private string BuildOrderClause<T>(EntityModel model, EntitySearch<T> search)
			where T : EntityBase, new()
		{
			if (search.OrderCriteriaList.Count == 0)
			{
				return "";
			}

			// ORDER BY
			StringBuilder sb = new StringBuilder(" ORDER BY ");

			foreach (OrderCriteria oc in search.OrderCriteriaList)
			{
				// Get the DB fields we depend on
				PropertyDefinition pd = model.GetPropertyDefinition(oc.PropertyName);
				sb.AppendFormat("[{0}].[{1}] {2},", pd.Table, pd.Field, oc.Direction == OrderCriteria.Directions.ascending ? "ASC" : "DESC");
			}

			// remove trailing comma
			sb.Length -= 1;

			return sb.ToString();
		}


		private DbDataReader ExecuteReader(DataContext context, DbCommand command)
		{
			if (context == null || !(context is DataContextSQL))
			{
				throw new ArgumentException("Context was not created by this DataSource", "context");
			}
			if (command == null)
			{
				throw new ArgumentException("Command was not create by this DataSource", "command");
			}

			DataContextSQL contextSQL = null;

			if (context != null)
			{
				contextSQL = (DataContextSQL)context;
			}

			return contextSQL.DataAccess.ExecuteReader((SqlCommand)command);
		}

		private DataSet ExecuteDataSet(DataContext context, DbCommand command)
		{
			DataAccess dataAccess = null;

			if (context != null && !(context is DataContextSQL))
			{
				throw new ArgumentException("Context was not created by this DataSource", "context");
			}
			if (command == null)
			{
				throw new ArgumentException("Command was not create by this DataSource", "command");
			}

			DataContextSQL contextSQL = null;

			if (context != null)
			{
				contextSQL = (DataContextSQL)context;
			}

			try
			{
				if (contextSQL != null)
				{
					dataAccess = contextSQL.DataAccess;
				}
				else
				{
					dataAccess = new DataAccess(_settings);
				}
				
				return dataAccess.ExecuteDataSet((SqlCommand)command);
			}
			finally
			{
				if (contextSQL == null)
				{
					dataAccess.Dispose();
				}
			}
		}

		private object ExecuteScalar(DataContext context, DbCommand command)
		{
			DataAccess dataAccess = null;

			if (context != null && !(context is DataContextSQL))
			{
				throw new ArgumentException("Context was not created by this DataSource", "context");
			}
			if (command == null)
			{
				throw new ArgumentException("Command was not create by this DataSource", "command");
			}

			DataContextSQL contextSQL = null;

			if (context != null)
			{
				contextSQL = (DataContextSQL)context;
			}

			try
			{
				if (contextSQL != null)
				{
					dataAccess = contextSQL.DataAccess;
				}
				else
				{
					dataAccess = new DataAccess(_settings);
				}

				return dataAccess.ExecuteScalar((SqlCommand)command);
			}
			finally
			{
				if (contextSQL == null)
				{
					dataAccess.Dispose();
				}
			}
		}

		private SqlDbType SqlTypeFromFieldType(FieldDefinition.Types type)
		{
			switch (type)
			{
				case FieldDefinition.Types.ansiText:
					return SqlDbType.VarChar;
				case FieldDefinition.Types.binary:
					return SqlDbType.VarBinary;
				case FieldDefinition.Types.boolean:
					return SqlDbType.Bit;
				case FieldDefinition.Types.byte1:
					return SqlDbType.TinyInt;
				case FieldDefinition.Types.dateTime:
					return SqlDbType.DateTime;
				case FieldDefinition.Types.date:
					return SqlDbType.Date;
				case FieldDefinition.Types.time:
					return SqlDbType.Time;
				case FieldDefinition.Types.currency:
					return SqlDbType.Money;
				case FieldDefinition.Types.decimal1:
					return SqlDbType.Decimal;
				case FieldDefinition.Types.fixedBinary:
					return SqlDbType.Binary;
				case FieldDefinition.Types.fixedAnsiChars:
					return SqlDbType.Char;
				case FieldDefinition.Types.single1:
					return SqlDbType.Real;
				case FieldDefinition.Types.uniqueIdentifier:
					return SqlDbType.UniqueIdentifier;
				case FieldDefinition.Types.variantBinary:
					return SqlDbType.Image;
				case FieldDefinition.Types.int32:
					return SqlDbType.Int;
				case FieldDefinition.Types.int64:
					return SqlDbType.BigInt;
				case FieldDefinition.Types.variantAnsiChars:
					return SqlDbType.VarChar;
				case FieldDefinition.Types.int16:
					return SqlDbType.SmallInt;
				case FieldDefinition.Types.unicodeText:
					return SqlDbType.NVarChar;
				case FieldDefinition.Types.unicodeChars:
					return SqlDbType.NChar;
				case FieldDefinition.Types.timestamp:
					return SqlDbType.Timestamp;
				default:
					throw new NotSupportedException(string.Format("SQL Type does not exist for field definition type {0}", type.ToString()));
			}
		}
	}
}
