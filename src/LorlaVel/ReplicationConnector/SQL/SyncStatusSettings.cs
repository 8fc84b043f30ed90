/*
 * Stores one "last export" timestamp per entity type through the Settings base class, with all
 * values in a single config file named in the base constructor. Each property reads its own string
 * key, passing EntitySyncStatus.MinimumEntitySyncDate as the default, and casts the result to
 * DateTime. Each setter writes the value back under the same key.
 */
using System;

using LorlaVel.VSF.Entities;
using LorlaVel.VSF.DataStore;

namespace LorlaVel.ReplicationConnector.SQL
{
	public class SyncStatusSettings : Settings
	{
		/// <summary>
		/// Every instance uses the same config file name, whatever argument is given.
		/// </summary>
		public SyncStatusSettings( string sourceName ) : base( "SyncStatusSettings.config" )
		{
		}

		public SyncStatusSettings() : this( "" )
		{
		}

		public DateTime LastCustomerExport
		{
			// The getter casts the object that GetValue returns, so the value stored under this
			// key must be a DateTime.
			get { return (DateTime)GetValue( "LastCustomerExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			// Reads see this write only because the getter and setter use the identical key
			// string.
			set { SetValue( "LastCustomerExport", value ); }
		}

		public DateTime LastDepartmentExport
		{
			get { return (DateTime)GetValue( "LastDepartmentExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastDepartmentExport", value ); }
		}

		public DateTime LastCategoryExport
		{
			get { return (DateTime)GetValue( "LastCategoryExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastCategoryExport", value ); }
		}

		public DateTime LastProductDataExport
		{
			get { return (DateTime)GetValue( "LastProductDataExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastProductDataExport", value ); }
		}

		public DateTime LastProductContentExport
		{
			get { return (DateTime)GetValue( "LastProductContentExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastProductContentExport", value ); }
		}

		public DateTime LastTransactionExport
		{
			get { return (DateTime)GetValue( "LastTransactionExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastTransactionExport", value ); }
		}

		public DateTime LastInventoryTransactionExport
		{
			// The key must match the setter's key below exactly.
			get { return (DateTime)GetValue( "LastInventoryTransactionExport",  EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastInventoryTransactionExport", value ); }
		}
		public DateTime LastProductMatrixExport
		{
			get { return (DateTime)GetValue( "LastProductMatrixExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastProductMatrixExport", value ); }
		}
		public DateTime LastFulfillmentExport
		{
			// Like the other properties, this one shares the same config file.
			get { return (DateTime)GetValue( "LastFulfillmentExport", EntitySyncStatus.MinimumEntitySyncDate ); }
			set { SetValue( "LastFulfillmentExport", value ); }
		}

	}
}
