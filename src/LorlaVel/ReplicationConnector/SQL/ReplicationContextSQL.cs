using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.Entities;
using LorlaVel.VSF.Logging;
using LorlaVel.VSF.OrderProcessing;
using LorlaVel.StoreConnector.Core.Interfaces;

namespace LorlaVel.ReplicationConnector.SQL
{
	public class ReplicationContextSQL : IReplicationContext, IDisposable
	{
		// **********************************************************
		public ReplicationContextSQL()
		{
			// Settings are loaded once here, so each sync starts from the checkpoints saved by the
			// previous run.
			_syncSettings = new SyncStatusSettings();
			_syncSettings.Load();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the flag is set; the context holds no resources of its own to release here.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!this._disposed)
			{

				this._disposed = true;
			}
		}

		~ReplicationContextSQL()
		{
			Dispose(false);
		}
		#endregion

		// **********************************************************
		#region Properties

		public OrderProcessingSoapClient Client
		{
			get{ return _orderClient; }
			set{ _orderClient = value; }
		}

		public INotificationEvents NotificationPublisher
		{
			get{ return _notificationPublisher; }
			set{ _notificationPublisher = value; }
		}

		public IDataConnector DataConnector
		{
			get { return _dataConnector; }
			set { _dataConnector = value; }
		}

		#endregion

		// **********************************************************
		#region Sync Functions

		public int CustomerImports(SyncMaster master)
		{
		    EntityMapper<Customer> mapper = DataConnector.GetInQueueMapper<Customer>();

            EntitySearch<Customer> customerSearch = new EntitySearch<Customer>(mapper);
		    // Only entries in status New are read, oldest first, so customers are submitted in the
		    // order they were queued.
		    customerSearch.AddSearchCriteria(new SearchCriteria("QueueEntryStatus", SearchCriteria.ComparisonOperators.equal, (int)Constants.InQueueStatusCode.New));
		    customerSearch.AddOrderCriteria("QueueEntryCreated");
            List<Customer> entities = mapper.Search(customerSearch);

			// Counts every queued entry read, including those matched to an existing customer and
			// those that failed.
			int customersFound = 0;

			foreach (Customer entity in entities)
			{
				customersFound++;

				// A queued customer with no id is first matched by account number; when a match
				// exists it is marked successful and not resubmitted, so an existing record is not
				// created twice.
				if(entity.Id == 0)
				{
					// see if this customer exists by account number
					int newId = _orderClient.CustomerIdFromBusinessKey(entity.AccountNumber);

					if(newId != 0)
					{
						// we found this customer, so save the id
						entity.Id = newId;

						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
                        mapper.Save(entity);

						NotificationPublisher.ConnectorInformationNotification(
							String.Format("Customer {0} already exists as customer id {1}.  Customer will not be imported."
								, entity.AccountNumber, newId));
					}
				}

				// New customers are always submitted; existing ones are only pushed when the
				// external side is the sync master.
				if(entity.Id == 0 || master == SyncMaster.External)
				{
					if (entity.Id == 0)
					{
						//  set the signup source on a new customer to 128 = external
						entity.SignupSource = SignupPoints.External;
					}

					ProblemReport[] problems;
					Customer savedEntity = _orderClient.SaveCustomer(out problems, entity, true, true);

					// A null result means the service rejected the customer; the entry is marked
					// failed so it drops out of the New-status search and is not retried
					// automatically.
					if (savedEntity == null)
					{
						NotificationPublisher.ConnectorWarningNotification(String.Format("Unable to submit customer {0}", entity.AccountNumber));
						foreach (ProblemReport problem in problems)
						{
							NotificationPublisher.ConnectorWarningNotification(String.Format("Problem {0}: {1}", problem.Number, problem.Message));
						}
						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueFailure);
                        mapper.Save(entity);
					}
					else
					{
						// A newly created customer also records the id the service assigned.
						if(entity.Id == 0)
						{
							entity.Id = savedEntity.Id;
						}
						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
                        mapper.Save(entity);
						NotificationPublisher.ConnectorVerboseNotification(String.Format("Successfully imported customer {0}", entity.AccountNumber));
					}
				}
				else
				{
					// An existing customer that is not pushed is done with.
					EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
                    mapper.Save(entity);
				}
			}

			return customersFound;
		}

		public int CustomerExports(SyncMaster master)
		{
			// obtain entity mapper
            EntityMapper<Customer> mapper = DataConnector.GetOutQueueMapper<Customer>();

			// get settings.
			DateTime lastexportDateAtServer = _syncSettings.LastCustomerExport;
			// A stored date earlier than the minimum sync date, such as an unset
			// DateTime.MinValue, is raised to that minimum before it is sent to the service.
			if(lastexportDateAtServer.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
			{
				lastexportDateAtServer = EntitySyncStatus.MinimumEntitySyncDate;
			}

			// now see if there is are changes
			Change[] modifications = _orderClient.GetCustomerChangeList(ChangeType.Modified, lastexportDateAtServer.ToUniversalTime());

			int entriesFound = 0;
			int modificationsLength = modifications.GetLength(0);

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} exported customer data.", modificationsLength));

			if(modificationsLength > 0)
			{
				foreach(Change change in modifications)
				{
					// The checkpoint is written one step behind: when a later change date appears,
					// the previous date is persisted, so every change at that earlier date has
					// already been queued. Example: dates 10:00, 10:00, 10:05 save 10:00 only on
					// reaching 10:05; a crash while queuing 10:05 changes restarts from 10:00 and
					// re-queues rather than skips.
					if(lastexportDateAtServer < change.ChangeDate.ToLocalTime())
					{
						// only save this as the last sync date if ALL the
						// entries before it have been created
						_syncSettings.LastCustomerExport = lastexportDateAtServer;
						_syncSettings.Save();

						lastexportDateAtServer = change.ChangeDate.ToLocalTime();
					}

					entriesFound++;

					// load included transaction payloads
					Customer customer = _orderClient.LoadCustomer(change.Id, CustomerEntities.CustomFields);

					if (customer != null)
					{
						EntityHelper.SetProperty(customer, "QueueEntryCreated", DateTime.Now);
						EntityHelper.SetProperty(customer, "QueueEntryStatus", (int)Constants.OutQueueStatusCode.New);

						// and save the new entry with the entity queue mapper
						if (mapper.Save(customer))
						{
							if(entriesFound % 100 == 0)
							{
								_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} exported customers.", entriesFound, modificationsLength));
							}
						}
					}
				}
			}

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} exported customers.", modificationsLength));

			// PERSIST the current utc sync time as the next last sync time
			_syncSettings.LastCustomerExport = lastexportDateAtServer;
			_syncSettings.Save();

			return entriesFound;
		}

		public int CustomerImportDeletes()
		{
			return 0;
		}

		// **********************************************************
		public int DepartmentExports(SyncMaster master)
		{
			return 0;
		}

		public int DepartmentExportDeletes()
		{
			return 0;
		}

		public int DepartmentImports(SyncMaster master)
		{
			return 0;
		}
		public int DepartmentImportDeletes()
		{
			return 0;
		}

		// **********************************************************
		public int CategoryExports(SyncMaster master)
		{
			return 0;
		}

		public int CategoryExportDeletes()
		{
			return 0;
		}

		public int CategoryImports(SyncMaster master)
		{
			return 0;
		}
		public int CategoryImportDeletes()
		{
			return 0;
		}

		// **********************************************************
		public int ProductDataExports(SyncMaster master)
		{
			// obtain entity mapper
            EntityMapper<Product> mapper = DataConnector.GetOutQueueMapper<Product>("ProductData");
			
			// get settings.
			DateTime lastexportDateAtServer = _syncSettings.LastProductDataExport;
			if(lastexportDateAtServer.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
			{
				lastexportDateAtServer = EntitySyncStatus.MinimumEntitySyncDate;
			}

			// now see if there is are changes
            Change[] modifications = _orderClient.GetProductChangeList(ChangeType.Modified, lastexportDateAtServer.ToUniversalTime());

			int entriesFound = 0;
			int modificationsLength = modifications.GetLength(0);

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} exported product data.", modificationsLength));

			// loop through ghosts 
			foreach(Change change in modifications)
			{
				if(lastexportDateAtServer < change.ChangeDate.ToLocalTime())
				{
					// only save this as the last sync date if ALL the
					// products before it have been created
					_syncSettings.LastProductDataExport = lastexportDateAtServer;
					_syncSettings.Save();

					lastexportDateAtServer = change.ChangeDate.ToLocalTime();
				}

				entriesFound++;

                // load included transaction payloads
                Product product = _orderClient.LoadProduct(change.Id, ProductEntities.CustomFields);

                if (product != null)
                {
                    EntityHelper.SetProperty(product, "QueueEntryCreated", DateTime.Now);

                    // and save the new entry with the entity queue mapper
                    if (mapper.Save(product))
                    {
                        if (entriesFound % 100 == 0)
                        {
                            _notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} exported product.", entriesFound, modificationsLength));
                        }
                    }
                }
			}
			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} exported product data.", modificationsLength));

			// PERSIST the current utc sync time as the next last sync time
			_syncSettings.LastProductDataExport = lastexportDateAtServer;
			_syncSettings.Save();

			return entriesFound;
		}

		public int ProductDataImports(SyncMaster master)
		{
            EntityMapper<Product> mapper = DataConnector.GetInQueueMapper<Product>("ProductData");

			EntitySearch<Product> productSearch = new EntitySearch<Product>(mapper);
            productSearch.AddSearchCriteria(new SearchCriteria("QueueEntryStatus", SearchCriteria.ComparisonOperators.equal, (int)Constants.InQueueStatusCode.New));
            productSearch.AddOrderCriteria(new OrderCriteria("QueueEntryCreated"));
            List<Product> entities = mapper.Search(productSearch);

			Logger.LogTrace(LogCategory.Trace, "ProductDataImports", "Syncing {0} products", entities.Count);


			int ProductProcessed = 0;
			int productCount = entities.Count;

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} imported product data.", productCount));

			// loop through the ghosts we found
			foreach (Product entity in entities)
			{
				// ----------------------------------
				// if we don't have an id... see if we can find one
				if (entity.Id == 0)
				{
					int localProductId = _orderClient.ProductIdFromBusinessKey(entity.LookupCode);
					if (localProductId != 0)
					{
						entity.Id = localProductId;
					}
				}

				// ----------------------------------
				// if we now have an id and are in import only mode... skip this record
				if (entity.Id != 0 && master != SyncMaster.External)
				{
					EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
                    mapper.Save(entity);
				}
				else
				{
					// ----------------------------------
					// if we're updating an existing product, null out name/description/subdescriptions/weight/web enabled
					if (entity.Id != 0)
					{
						ClearProductContentFields(entity);
					}

					ProblemReport[] problems;
					// Both flags are false here, unlike the customer save which passes true, true.
					Product newEntity = _orderClient.SaveProduct(out problems, entity, false, false);

					if (newEntity == null)
					{
						NotificationPublisher.ConnectorWarningNotification(String.Format("Unable to save core product data {0}", entity.LookupCode));
						foreach (ProblemReport problem in problems)
						{
							NotificationPublisher.ConnectorWarningNotification(String.Format("Problem {0}: {1}", problem.Number, problem.Message));
						}

						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueFailure);
                        mapper.Save(entity);
					}
					else
					{
						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
                        mapper.Save(entity);
					}
					// Only products actually submitted to the service are counted; skipped rows
					// are not.
					ProductProcessed++;

					if(ProductProcessed % 100 == 0)
					{
						_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} imported product data.", ProductProcessed, productCount));
					}
				}
			}

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} imported product data.", productCount));

			return ProductProcessed;
		}

		/// <summary>
		/// Nulls the content fields on a product before a data-only update.
		/// </summary>
		private void ClearProductContentFields(Product product)
		{
			product.Name = null;
			product.Description = null;
			product.SubDescription1 = null;
			product.SubDescription2 = null;
			product.SubDescription3 = null;
			product.WebEnabled = null;
			product.Weight = null;
		}

		public int ProductExportDeletes()
		{
			return 0;
		}
		public int ProductImportDeletes()
		{
			return 0;
		}
		
		// **********************************************************
		public int ProductContentExports(SyncMaster master)
		{
			// obtain entity mapper
            EntityMapper<Product> mapper = DataConnector.GetOutQueueMapper<Product>("ProductContent");
			
			// get settings.
			DateTime lastexportDateAtServer = _syncSettings.LastProductContentExport;
			if(lastexportDateAtServer.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
			{
				lastexportDateAtServer = EntitySyncStatus.MinimumEntitySyncDate;
			}

			// now see if there is are changes
			Change[] modifications = _orderClient.GetProductChangeList(ChangeType.Modified, lastexportDateAtServer.ToUniversalTime());

			int entriesFound = 0;
			int modificationsLength = modifications.GetLength(0);

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} exported product data.", modificationsLength));

			// loop through ghosts 
			foreach(Change change in modifications)
			{
				if(lastexportDateAtServer < change.ChangeDate.ToLocalTime())
				{
					// only save this as the last sync date if ALL the
					// products before it have been created
					_syncSettings.LastProductContentExport = lastexportDateAtServer;
					_syncSettings.Save();

					lastexportDateAtServer = change.ChangeDate.ToLocalTime();
				}

				entriesFound++;

                // load included transaction payloads
				Product product = _orderClient.LoadProduct(change.Id, ProductEntities.CustomFields);
				
				if (product != null)
                {
                    EntityHelper.SetProperty(product, "QueueEntryCreated", DateTime.Now);

                    // and save the new entry with the entity queue mapper
                    if (mapper.Save(product))
                    {
                        if(entriesFound % 100 == 0)
						{
							_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} exported product.", entriesFound, modificationsLength));
						}
                    }
                }
			}
			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} exported product data.", modificationsLength));

			// PERSIST the current utc sync time as the next last sync time
			_syncSettings.LastProductContentExport = lastexportDateAtServer;
			_syncSettings.Save();

			return entriesFound;
		}

		public int ProductContentImports(SyncMaster master)
		{
            EntityMapper<Product> mapper = DataConnector.GetInQueueMapper<Product>("ProductContent");

			EntitySearch<Product> productSearch = new EntitySearch<Product>(mapper);
            productSearch.AddSearchCriteria(new SearchCriteria("QueueEntryStatus", SearchCriteria.ComparisonOperators.equal, (int)Constants.InQueueStatusCode.New));
            productSearch.AddOrderCriteria(new OrderCriteria("QueueEntryCreated"));
            List<Product> entities = mapper.Search(productSearch);

			Logger.LogTrace(LogCategory.Trace, "ProductDataImports", "Syncing {0} products", entities.Count);


			int ProductProcessed = 0;
			int productCount = entities.Count;

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} imported product content.", productCount));

			// loop through the ghosts we found
			foreach (Product entity in entities)
			{
				// ----------------------------------
				// if we don't have an id... see if we can find one
				if (entity.Id == 0)
				{
					int localProductId = _orderClient.ProductIdFromBusinessKey(entity.LookupCode);
					if (localProductId != 0)
					{
						entity.Id = localProductId;
					}
				}

				// ----------------------------------
				// if we now have an id and are in import only mode... skip this record
				if (entity.Id != 0 && master != SyncMaster.External)
				{
					EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
					mapper.Save(entity);
				}
				else
				{
					// ----------------------------------
					// if we're updating an existing product, null out its price, code, tax and stock fields
					if (entity.Id != 0)
					{
						ClearProductDataFields(entity);
					}

					ProblemReport[] problems;
					Product newEntity = _orderClient.SaveProduct(out problems, entity, false, false);

					if (newEntity == null)
					{
						NotificationPublisher.ConnectorWarningNotification(String.Format("Unable to save core product content {0}.", entity.LookupCode));
						foreach (ProblemReport problem in problems)
						{
							NotificationPublisher.ConnectorWarningNotification(String.Format("Problem {0}: {1}", problem.Number, problem.Message));
						}

						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueFailure);
						mapper.Save(entity);
					}
					else
					{
						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
						mapper.Save(entity);
					}
					ProductProcessed++;

					if(ProductProcessed % 100 == 0)
					{
						_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} imported product content.", ProductProcessed, productCount));
					}
				}
			}

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} imported product content.", productCount));

			return ProductProcessed;
		}

		/// <summary>
		/// Nulls the price, code, tax and stock fields of a product.
		/// </summary>
		private void ClearProductDataFields(Product product)
		{
			product.BasePrice = null;
			product.CategoryCode = null;
			product.Cost = null;
			product.CustomCode1 = null;
			product.CustomCode2 = null;
			product.CustomCode3 = null;
			product.CustomCode4 = null;
			product.DepartmentCode = null;
			product.MSRP = null;
			product.NoDiscounts = null;
			product.PriceLevelA = null;
			product.PriceLevelB = null;
			product.PriceLevelC = null;
			product.ReorderPoint = null;
			product.RestockDate = null;
			product.Status = null;
			product.TaxClassCode = null;
			product.TaxExempt = null;
			product.Type = null;
		}
		// **********************************************************
		public int TransactionImports(SyncMaster master)
		{
			Logger.LogWarning(LogCategory.Trace, "SyncMapperSQL.TransactionImports", "TransactionImports does nothing in this version.");

			return 0;
		}

		public int TransactionExports(SyncMaster master)
		{
			// obtain entity mapper
            EntityMapper<Transaction> mapper = DataConnector.GetOutQueueMapper<Transaction>();
            EntityMapper<TransactionPayment> paymentMapper = DataConnector.GetOutQueueMapper<TransactionPayment>();
			
			// get settings.
			DateTime lastexportDateAtServer = _syncSettings.LastTransactionExport;
			if(lastexportDateAtServer.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
			{
				lastexportDateAtServer = EntitySyncStatus.MinimumEntitySyncDate;
			}

			// now see if there is are changes
			Change[] modifications = _orderClient.GetTransactionChangeList(ChangeType.Modified, lastexportDateAtServer.ToUniversalTime());

			int entriesFound = 0;
			int modificationsLength = modifications.GetLength(0);

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} exported transaction data.", modificationsLength));

			// loop through ghosts 
			foreach(Change change in modifications)
			{
				if(lastexportDateAtServer < change.ChangeDate.ToLocalTime())
				{
					// only save this as the last sync date if ALL the
					// transactions before it have been created
					_syncSettings.LastTransactionExport = lastexportDateAtServer;
					_syncSettings.Save();

					lastexportDateAtServer = change.ChangeDate.ToLocalTime();
				}

				entriesFound++;

				// Lines, payments and custom fields are loaded because payments are queued
				// alongside the transaction below.
				Transaction transaction = _orderClient.LoadTransaction(change.Id, TransactionEntities.Lines | TransactionEntities.Payments | TransactionEntities.CustomFields);

				// load included transaction payloads
				if (transaction != null)
				{
					EntityHelper.SetProperty(transaction, "QueueEntryCreated", DateTime.Now);
					EntityHelper.SetProperty(transaction, "QueueEntryStatus", (int)Constants.OutQueueStatusCode.New);
					// The store name is copied onto the queued row because the queue table holds
					// it as a flat column.
					EntityHelper.SetProperty(transaction, "StoreName", transaction.Store.Name);

					// and save the new entry with the entity queue mapper in a transaction
					DataContext dataContext = DataConnector.GetDataSourceDefinition(DataConnector.GetEntityDefinition(typeof(Transaction).Name).GetEntityModel(EntityModel.ModelType.Physical).DataSource).DataSource.RequestContext();
					try
					{
						if (!mapper.Save(dataContext, transaction))
						{
							Logger.LogWarning(LogCategory.Trace, "SyncMapperSQL.TransactionExports", "Unable to save transaction {0}", transaction.Id);
							// Skipping here leaves Complete uncalled; the finally block still
							// disposes the context, and the change counts as found even though
							// nothing was queued.
							continue;
						}

						bool paymentSaveFailed = false;
						foreach (TransactionPayment payment in transaction.Payments)
						{
							EntityHelper.SetProperty(payment, "QueueEntryCreated", DateTime.Now);
							EntityHelper.SetProperty(payment, "QueueEntryStatus", (int)Constants.OutQueueStatusCode.New);
							EntityHelper.SetProperty(payment, "TransactionId", transaction.Id);

							if (!paymentMapper.Save(dataContext, payment))
							{
								Logger.LogWarning(LogCategory.Trace, "SyncMapperSQL.TransactionExports", "Unable to save payment {0} on transaction {1}", payment.Id, transaction.Id);
								// Set on a failed payment save so the outer loop skips Complete
								// and nothing from this transaction is committed.
								paymentSaveFailed = true;
								break;
							}
						}

						if (paymentSaveFailed)
						{
							continue;
						}

						// Reached only when the transaction and every payment saved.
						dataContext.Complete();
					}
					finally
					{
						if (dataContext != null)
						{
							dataContext.Dispose();
						}
					}
					if (entriesFound % 100 == 0)
					{
						_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} exported transactions.", entriesFound, modificationsLength));
					}
				}
			}
			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} exported transactions.", modificationsLength));

			// PERSIST the current utc sync time as the next last sync time
			_syncSettings.LastTransactionExport = lastexportDateAtServer;
			_syncSettings.Save();

			return entriesFound;
		}

		public int FulfillmentImports(SyncMaster master)
		{
			Logger.LogWarning(LogCategory.Trace, "SyncMapperSQL.TransactionImports", "TransactionImports does nothing in this version.");

			return 0;
		}

		public int FulfillmentExports(SyncMaster master)
		{
			// obtain entity mapper
			EntityMapper<TransactionFulfillment> mapper = DataConnector.GetOutQueueMapper<TransactionFulfillment>();
			EntityMapper<TransactionLine> lineMapper = DataConnector.GetOutQueueMapper<TransactionLine>();
			
			// get settings.
			DateTime lastexportDateAtServer = _syncSettings.LastFulfillmentExport;
			if(lastexportDateAtServer.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
			{
				lastexportDateAtServer = EntitySyncStatus.MinimumEntitySyncDate;
			}

			// now see if there is are changes
			Change[] modifications = _orderClient.GetFulfillmentChangeList(ChangeType.Modified, lastexportDateAtServer.ToUniversalTime());

			int entriesFound = 0;
			int modificationsLength = modifications.GetLength(0);

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} exported fulfillment data.", modificationsLength));

			// loop through ghosts 
			foreach(Change change in modifications)
			{
				// Progress is reported before the counter moves, so this fires at 100, 200 and so
				// on but never on the first item.
				if(entriesFound % 100 == 0 && entriesFound != 0)
				{
					_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} exported transactions.", entriesFound, modificationsLength));
				}

				if(lastexportDateAtServer < change.ChangeDate.ToLocalTime())
				{
					// only save this as the last sync date if ALL the
					// transactions before it have been created
					_syncSettings.LastFulfillmentExport = lastexportDateAtServer;
					_syncSettings.Save();

					lastexportDateAtServer = change.ChangeDate.ToLocalTime();
				}

				entriesFound++;

				TransactionFulfillment fulfillment = _orderClient.LoadTransactionFulfillment(change.Id, TransactionFulfillmentEntities.Lines);
				
				// load included transaction payloads
				if (fulfillment != null)
				{
					// Only delivered fulfilments are queued; others still advance the checkpoint
					// and count as found, so they are not fetched again unless they change later.
					if (fulfillment.Status == FulfillmentStatus.Delivered)
					{
						EntityHelper.SetProperty(fulfillment, "QueueEntryCreated", DateTime.Now);
						EntityHelper.SetProperty(fulfillment, "QueueEntryStatus", (int)Constants.OutQueueStatusCode.New);
						// Only the first package's tracking number is copied onto the fulfilment
						// row; with no packages the field is left as loaded.
						if(fulfillment.Packages != null && fulfillment.Packages.GetLength(0) > 0)
						{
							EntityHelper.SetProperty(fulfillment, "TrackingNumber", fulfillment.Packages[0].TrackingNumber);
						}
						
						EntityModel model = DataConnector.GetEntityDefinition(typeof(TransactionFulfillment).Name).GetEntityModel(EntityModel.ModelType.Physical);
						DataProviderBase dataProvider = DataConnector.GetDataSourceDefinition(model.DataSource).DataSource;
						// and save the new entry with the entity queue mapper
						using (DataContext dataContext = dataProvider.RequestContext())
						{
							if (!mapper.Save(dataContext, fulfillment))
							{
								Logger.LogWarning(LogCategory.Trace, "SyncMapperSQL.FulfillmentExports", "Unable to save fulfillment {0}", fulfillment.Id);
								continue;
							}

							bool lineSaveFailed = false;
							foreach (TransactionLine line in fulfillment.Lines)
							{
								EntityHelper.SetProperty(line, "QueueEntryCreated", DateTime.Now);
								EntityHelper.SetProperty(line, "QueueEntryStatus", (int)Constants.OutQueueStatusCode.New);
								// Each line is stamped with its transaction id and fulfilment
								// number so queued lines can be joined back to their fulfilment.
								EntityHelper.SetProperty(line, "TransactionId", fulfillment.TransactionId);
								EntityHelper.SetProperty(line, "FulfillmentNumber", fulfillment.FulfillmentNumber);

								if (!lineMapper.Save(dataContext, line))
								{
									Logger.LogWarning(LogCategory.Trace, "SyncMapperSQL.FulfillmentExports", "Unable to save line {0} on fulfillment {1}", line.Id, fulfillment.Id);
									// Set on a failed line save so Complete is skipped and neither
									// the fulfilment nor its lines are committed.
									lineSaveFailed = true;
									break;
								}
							}

							if (lineSaveFailed)
							{
								continue;
							}

							dataContext.Complete();
						}
					}
				}
			}
			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} exported transactions.", modificationsLength));

			// PERSIST the current utc sync time as the next last sync time
			_syncSettings.LastFulfillmentExport = lastexportDateAtServer;
			_syncSettings.Save();

			return entriesFound;
		}
		// **********************************************************
		public int InventoryImports(SyncMaster master)
		{
			int storeId = 0;
			int deviceId = 0;
			int devicePluginId = 0;
			// Without the current store id no inventory transaction is submitted, and the queue is
			// left untouched for a later run.
			if(!this._orderClient.GetCurrentDeviceInfo(out storeId, out deviceId, out devicePluginId))
			{
				_notificationPublisher.ConnectorErrorNotification("Unable to get current store information - unable to submit inventory transactions.");
				return 0;
			}

			EntityMapper<InventoryTransaction> mapper = DataConnector.GetInQueueMapper<InventoryTransaction>();
			
			EntitySearch<InventoryTransaction> transactionSearch = new EntitySearch<InventoryTransaction>(mapper);
			transactionSearch.AddSearchCriteria(new SearchCriteria("QueueEntryStatus", SearchCriteria.ComparisonOperators.equal, (int)Constants.InQueueStatusCode.New));
			transactionSearch.AddOrderCriteria(new OrderCriteria("QueueEntryCreated"));
			List<InventoryTransaction> entities = mapper.Search(transactionSearch);

			Logger.LogTrace(LogCategory.Trace, "InventoryImports", "Syncing {0} inventory transactions.", entities.Count);

			int processed = 0;
			int totalCount = entities.Count;


			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} imported inventory transactions.", totalCount));

			// loop through the ghosts we found
			foreach (InventoryTransaction entity in entities)
			{
				// ----------------------------------
				if(processed % 100 == 0 && processed != 0)
				{
					_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} imported inventory transactions.", processed, totalCount));
				}
				
				// ----------------------------------
				entity.SourceStoreId = storeId;

				// ----------------------------------
				// if we don't have an id... see if we can find one
				if (entity.Id == 0)
				{
					// Matching is by external id within this store, so the same external id from
					// another store does not match.
					int localTransactionId = _orderClient.InventoryTransactionIdFromExternalId(storeId, entity.ExternalId);
					if (localTransactionId != 0)
					{
						entity.Id = localTransactionId;
					}
				}

				// ----------------------------------
				// if we now have an id and are in import only mode... skip this record
				if (entity.Id != 0 && master != SyncMaster.External)
				{
					EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
					mapper.Save(entity);
				}
				else
				{
					// ----------------------------------
					// Map the inventory transaction type to an inventory movement type
					int transactionType = EntityHelper.GetProperty<int>(entity, "InventoryTransactionType");
					int area = EntityHelper.GetProperty<int>(entity, "Area");
					bool reverseQuantity;

					// Where the mapping says so (type 5), the quantity is reversed.
					InventoryMovementType movementType = GetMovementType(transactionType, area, out reverseQuantity);
					entity.Movement = movementType;
					if (reverseQuantity)
					{
						entity.Quantity = -entity.Quantity;
					}

					// An unknown movement type is still submitted; the warning only records it.
					if (movementType == InventoryMovementType.Unknown)
					{
						_notificationPublisher.ConnectorWarningNotification(String.Format("Inventory transaction {0} has an unsupported transaction type of {1}", entity.ExternalId, transactionType));
					}

					// ----------------------------------
					// Submit the inventory transaction
					ProblemReport[] problems;
					InventoryTransaction transactionSubmitted = _orderClient.SubmitInventoryTransaction(out problems, entity, false, false);

					if (transactionSubmitted == null)
					{
						NotificationPublisher.ConnectorWarningNotification(String.Format("Unable to save inventory transaction {0}", entity.ExternalId));
						foreach (ProblemReport problem in problems)
						{
							NotificationPublisher.ConnectorWarningNotification(String.Format("Problem {0}: {1}", problem.Number, problem.Message));
						}

						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueFailure);
						mapper.Save(entity);
					}
					else
					{
						EntityHelper.SetProperty(entity, "QueueEntryStatus", (int)Constants.InQueueStatusCode.InQueueSuccess);
						mapper.Save(entity);
					}
					processed++;
				}
			}

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} imported inventory transactions.", totalCount));

			return processed;
		}

		/// <summary>
		/// Maps the numeric inventory transaction type and area to a movement type; only type 5
		/// sets reverseQuantity, and any unlisted type returns Unknown.
		/// </summary>
		private InventoryMovementType GetMovementType(int transactionType, int area, out bool reverseQuantity)
		{
			reverseQuantity = false;

			switch (transactionType)
			{
				case 1: //	The item(s) were received from a vendor PO.
				case 2: //	The item(s) were received from a vendor PO. (Backorder only?)
					// Types 1 and 2 depend on area: area 1 is an increase, any other area a
					// movement out.
					if (area == 1)
					{
						return InventoryMovementType.AdjustmentIncrease;
					}
					else
					{
						return InventoryMovementType.MovementOut;
					}
				case 3: //	The Shelf Quantity and/or the Backroom Quantity
				case 7: //	The Shelf Quantity to 0.
					return InventoryMovementType.AdjustmentRefresh;
				case 14:
					return InventoryMovementType.TransferIn;
				case 10: //	The Shelf Quantity decreased because the item was damaged or lost on the shelf.
				case 12: //	The Shelf Quantity decreased because the item(s) were return to the warehouse.
					return InventoryMovementType.AdjustmentDecrease;
				case 15:
					return InventoryMovementType.AssemblyOut;
				case 8: //	The Backroom Quantity increased because the item(s) were received from a vendor PO.
				case 9: //	The Backroom Quantity decreased because a vendor PO item has been received into inventory.
					return InventoryMovementType.IncomingOrder;
				case 16:
					return InventoryMovementType.AssemblyIn;
				case 13:
					return InventoryMovementType.TransferOut;
				case 5: //	Either the shelf quantity or the backroom quantity decreased as a result of a sales transactions that is resulting in a suspended layaway.
					reverseQuantity = true;
					return InventoryMovementType.MovementIn;
				case 6: //	Either the shelf quantity or the backroom quantity increased with the voiding of a sale or layaway transactions.
					return InventoryMovementType.MovementIn;
				case 4: //	Either the shelf quantity or the backroom quantity decreased as a result of sales transaction
					return InventoryMovementType.MovementOut;
				default:
					return InventoryMovementType.Unknown;
			}

		}
 
		public int InventoryExports(SyncMaster master)
		{
			// obtain entity mapper
			EntityMapper<InventoryTransaction> mapper = DataConnector.GetOutQueueMapper<InventoryTransaction>();
			
			// get settings.
			DateTime lastexportDateAtServer = _syncSettings.LastInventoryTransactionExport;
			if(lastexportDateAtServer.CompareTo(EntitySyncStatus.MinimumEntitySyncDate) < 0)
			{
				lastexportDateAtServer = EntitySyncStatus.MinimumEntitySyncDate;
			}

			int storeId = 0;
			int deviceId = 0;
			int devicePluginId = 0;
			if(!this._orderClient.GetCurrentDeviceInfo(out storeId, out deviceId, out devicePluginId))
			{
				_notificationPublisher.ConnectorErrorNotification("Unable to get current store information - unable to accept inventory transactions.");
				return 0;
			}

			// now see if there is are changes
			Change[] modifications = _orderClient.GetInventoryTransactionChangeList(ChangeType.Modified, lastexportDateAtServer.ToUniversalTime());

			int entriesFound = 0;
			int modificationsLength = modifications.GetLength(0);

			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing {0} exported inventory transactions.", modificationsLength));

			// loop through ghosts 
			foreach(Change change in modifications)
			{
				if(lastexportDateAtServer < change.ChangeDate.ToLocalTime())
				{
					// only save this as the last sync date if ALL the
					// transactions before it have been created
					_syncSettings.LastInventoryTransactionExport = lastexportDateAtServer;
					_syncSettings.Save();

					lastexportDateAtServer = change.ChangeDate.ToLocalTime();
				}

				entriesFound++;

				InventoryTransaction transaction = _orderClient.LoadInventoryTransaction(change.Id, InventoryTransactionEntities.Lines);
				
				// load included transaction payloads
				if (transaction != null)
				{
					// Value throws if SourceStoreId is null; the store's own transactions (imports
					// stamp SourceStoreId with the store id) are not queued but still counted and
					// still advance the checkpoint.
					if(transaction.SourceStoreId.Value != storeId)
					{
						EntityHelper.SetProperty(transaction, "QueueEntryCreated", DateTime.Now);
						EntityHelper.SetProperty(transaction, "QueueEntryStatus", (int)Constants.OutQueueStatusCode.New);

						if(mapper.Save(transaction))
						{
							if(entriesFound % 100 == 0)
							{
								_notificationPublisher.ConnectorTraceNotification(String.Format("Processed {0} of {1} exported inventory transactions.", entriesFound, modificationsLength));
							}
						}
					}
				}
			}
			_notificationPublisher.ConnectorInformationNotification(String.Format("Processing complete on {0} exported inventory transactions.", modificationsLength));

			// PERSIST the current utc sync time as the next last sync time
			_syncSettings.LastInventoryTransactionExport = lastexportDateAtServer;
			_syncSettings.Save();

			return entriesFound;
		}

		public int ProductMatrixExports(SyncMaster master)
		{
			return 0;
		}
		public int ProductMatrixImports(SyncMaster master)
		{
			return 0;
		}
		public int ProductMatrixExportDeletes()
		{
			return 0;
		}
		public int ProductMatrixImportDeletes()
		{
			return 0;
		}

		#endregion

		// **********************************************************
		#region Private Methods

		/// <summary>
		/// Finds the next id for the passed entity mapper.
		/// </summary>
		/// <typeparam name="T">The entity model.</typeparam>
		/// <param name="mapper">The mapper.</param>
		private int GetNextId<T>(EntityMapper<T> mapper) where T : EntityBase, new()
		{
			// Search has no criteria, so every row is read and ordered by QueueEntryId descending
			// to take the highest.
			EntitySearch<T> search = new EntitySearch<T>(mapper);

            search.AddOrderCriteria("QueueEntryId", OrderCriteria.Directions.descending);
			
			// get the entities
			List<T> entities = mapper.Search(search);

			// if we don't have one... make one
			if (entities == null || entities.Count == 0)
			{
				// An empty queue starts numbering at 1; otherwise the next id is the highest plus
				// one, e.g. 41 gives 42.
				return 1;
			}

			return EntityHelper.GetProperty<int>(entities[0], "QueueEntryId") + 1;
		}

		#endregion

		// **********************************************************
		#region Members
		SyncStatusSettings _syncSettings;

		private OrderProcessingSoapClient _orderClient;
		private INotificationEvents _notificationPublisher;
	    private IDataConnector _dataConnector;

		private static List<int> _unknownRegisterBatchList = new List<int>();

		private bool _disposed;
		#endregion


	}
}
