/*
 * Defines a disposable replication context that carries a notification publisher, an
 * order-processing SOAP client and a data connector as settable properties, and offers import and
 * export operations for each entity kind. Every import and export call takes a SyncMaster, every
 * delete call takes no argument, and each operation returns an int.
 */
using System;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.OrderProcessing;


namespace LorlaVel.StoreConnector.Core.Interfaces
{
	public interface IReplicationContext : IDisposable
	{
		INotificationEvents NotificationPublisher { get; set; }


		OrderProcessingSoapClient Client { get; set; }
		IDataConnector DataConnector { get; set; }
		int CustomerImports(SyncMaster syncMaster); 
		int CustomerExports(SyncMaster syncMaster); 
		/// <summary>
		/// Customer has import deletes but no export deletes, unlike departments, categories and
		/// products.
		/// </summary>
		int CustomerImportDeletes();


		int DepartmentExports(SyncMaster syncMaster);
        int DepartmentExportDeletes();
		int DepartmentImports(SyncMaster syncMaster);
        int DepartmentImportDeletes();


		int CategoryImports(SyncMaster syncMaster); 
		int CategoryExports(SyncMaster syncMaster);
		int CategoryImportDeletes();
		int CategoryExportDeletes();


		int ProductDataExports(SyncMaster syncMaster);
		int ProductDataImports(SyncMaster syncMaster);
		int ProductImportDeletes();
		int ProductExportDeletes();


		/// <summary>
		/// Product content, transactions, fulfillment and inventory have no delete operations.
		/// </summary>
		int ProductContentExports(SyncMaster syncMaster);
		int ProductContentImports(SyncMaster syncMaster);

		int TransactionImports(SyncMaster syncMaster);
		int TransactionExports(SyncMaster syncMaster);

		int FulfillmentImports(SyncMaster syncMaster);
		int FulfillmentExports(SyncMaster syncMaster);

		int InventoryImports(SyncMaster syncMaster);
		int InventoryExports(SyncMaster syncMaster);


		int ProductMatrixImports(SyncMaster syncMaster);
		int ProductMatrixImportDeletes();
		int ProductMatrixExports(SyncMaster syncMaster);
		int ProductMatrixExportDeletes();
	}
}
