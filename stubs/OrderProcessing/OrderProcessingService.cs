// Stand-in for the lorlaVel order-processing web service: each operation does what its name says
// for the store whose key and password come with the call (the StoreKey and StorePassword
// headers), on the in-memory ServiceData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LorlaVel.VSF.OrderProcessing;

namespace LorlaVel.Stubs.OrderProcessing
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class OrderProcessingService : OrderProcessingSoap
    {
        private const string HeaderNamespace = "urn:lorlavel:orderprocessing";
        private readonly ServiceData _data;
        private readonly TextWriter _log;

        public OrderProcessingService(ServiceData data, TextWriter log)
        {
            _data = data;
            _log = log;
        }

        private static string Header(string name)
        {
            MessageHeaders headers = OperationContext.Current.IncomingMessageHeaders;
            int index = headers.FindHeader(name, HeaderNamespace);
            return index < 0 ? null : headers.GetHeader<string>(index);
        }

        /// <summary>
        /// The calling store, or null when its key and password are not known.
        /// </summary>
        private StoreAccount Caller(string operation)
        {
            string key = Header("StoreKey");
            StoreAccount store = _data.Stores.FirstOrDefault(s => s.Key == key && s.Password == Header("StorePassword"));
            if (_log != null)
            {
                _log.WriteLine("{0:HH:mm:ss} {1} from store {2}{3}", DateTime.Now, operation, key, store == null ? " (refused: unknown key or password)" : "");
            }
            return store;
        }

        private StoreAccount RequireCaller(string operation)
        {
            StoreAccount store = Caller(operation);
            if (store == null)
            {
                throw new FaultException("The store key or password is not valid.");
            }
            return store;
        }

        private static ProblemReport[] Problem(int number, string message)
        {
            return new[] { new ProblemReport { Number = number, Message = message } };
        }

        private static DateTime Utc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        private static bool Visible<T>(Record<T> record, StoreAccount store)
        {
            return record.StoreId == 0 || record.StoreId == store.StoreId;
        }

        private bool HasAccessKey(StoreAccount store, string accessKey)
        {
            return !string.IsNullOrEmpty(accessKey) && store.AccessKeys.Contains(accessKey);
        }

        public RegisterStatus RegisterConnector(out DateTime timeReceived, out string accessKey, out ProblemReport[] problems, string currentAccessKey, string machineName, string version, string address, DateTime timeSent)
        {
            lock (_data)
            {
                timeReceived = DateTime.UtcNow;
                accessKey = null;
                problems = new ProblemReport[0];
                StoreAccount store = Caller("RegisterConnector");
                if (store == null)
                {
                    problems = Problem(1, "The store key or password is not valid.");
                    return RegisterStatus.Refused;
                }
                if (!store.Active)
                {
                    problems = Problem(2, "The store is not active.");
                    return RegisterStatus.Deactivated;
                }
                if (store.Busy)
                {
                    return RegisterStatus.Busy;
                }
                if (string.IsNullOrEmpty(currentAccessKey))
                {
                    currentAccessKey = Guid.NewGuid().ToString("N");
                    store.AccessKeys.Add(currentAccessKey);
                }
                else if (!HasAccessKey(store, currentAccessKey))
                {
                    problems = Problem(3, "The access key was not issued to this store.");
                    return RegisterStatus.InvalidKey;
                }
                accessKey = currentAccessKey;
                return RegisterStatus.Success;
            }
        }

        public bool CheckInControl(out bool checkInNow, out ProblemReport[] problems, string accessKey)
        {
            lock (_data)
            {
                checkInNow = false;
                problems = new ProblemReport[0];
                StoreAccount store = Caller("CheckInControl");
                if (store == null || !HasAccessKey(store, accessKey))
                {
                    problems = Problem(3, "The store key, password or access key is not valid.");
                    return false;
                }
                DateTime since = store.LastCheckIn;
                checkInNow = _data.Customers.Any(r => Visible(r, store) && Utc(r.Changed) > since)
                    || _data.Products.Any(r => Visible(r, store) && Utc(r.Changed) > since)
                    || _data.Transactions.Any(r => Visible(r, store) && Utc(r.Changed) > since)
                    || _data.Fulfillments.Any(r => Visible(r, store) && Utc(r.Changed) > since)
                    || _data.InventoryTransactions.Any(r => Visible(r, store) && Utc(r.Changed) > since);
                return true;
            }
        }

        public CheckInStatus CheckIn(out DateTime timeReceived, out SyncProfile[] profiles, out int normalThrottle, out int controlThrottle, out ProblemReport[] problems, string accessKey, DateTime timeSent)
        {
            lock (_data)
            {
                timeReceived = DateTime.UtcNow;
                profiles = new SyncProfile[0];
                normalThrottle = controlThrottle = 0;
                problems = new ProblemReport[0];
                StoreAccount store = Caller("CheckIn");
                if (store == null || !HasAccessKey(store, accessKey))
                {
                    problems = Problem(3, "The store key, password or access key is not valid.");
                    return CheckInStatus.InvalidKey;
                }
                if (!store.Active)
                {
                    problems = Problem(2, "The store is not active.");
                    return CheckInStatus.NotActive;
                }
                if (store.Busy)
                {
                    return CheckInStatus.Busy;
                }
                store.LastCheckIn = timeReceived;
                profiles = store.Profiles.ToArray();
                normalThrottle = store.NormalThrottle;
                controlThrottle = store.ControlThrottle;
                return CheckInStatus.Success;
            }
        }

        public bool CheckOut(out ProblemReport[] problems, string accessKey)
        {
            lock (_data)
            {
                problems = new ProblemReport[0];
                StoreAccount store = Caller("CheckOut");
                if (store == null || !HasAccessKey(store, accessKey))
                {
                    problems = Problem(3, "The store key, password or access key is not valid.");
                    return false;
                }
                return true;
            }
        }

        public bool GetCurrentDeviceInfo(out int storeId, out int deviceId, out int devicePluginId)
        {
            lock (_data)
            {
                StoreAccount store = Caller("GetCurrentDeviceInfo");
                storeId = store == null ? 0 : store.StoreId;
                deviceId = store == null ? 0 : store.DeviceId;
                devicePluginId = store == null ? 0 : store.DevicePluginId;
                return store != null;
            }
        }

        public int CustomerIdFromBusinessKey(string accountNumber)
        {
            lock (_data)
            {
                RequireCaller("CustomerIdFromBusinessKey " + accountNumber);
                Record<Customer> record = _data.Customers.FirstOrDefault(r => r.Entity.AccountNumber == accountNumber);
                return record == null ? 0 : record.Entity.Id;
            }
        }

        public int ProductIdFromBusinessKey(string lookupCode)
        {
            lock (_data)
            {
                RequireCaller("ProductIdFromBusinessKey " + lookupCode);
                Record<Product> record = _data.Products.FirstOrDefault(r => r.Entity.LookupCode == lookupCode);
                return record == null ? 0 : record.Entity.Id;
            }
        }

        public int InventoryTransactionIdFromExternalId(int storeId, string externalId)
        {
            lock (_data)
            {
                RequireCaller("InventoryTransactionIdFromExternalId " + externalId);
                Record<InventoryTransaction> record = _data.InventoryTransactions.FirstOrDefault(r => r.Entity.SourceStoreId == storeId && r.Entity.ExternalId == externalId);
                return record == null ? 0 : record.Entity.Id;
            }
        }

        public Customer SaveCustomer(out ProblemReport[] problems, Customer customer, bool validate, bool saveChildren)
        {
            lock (_data)
            {
                RequireCaller("SaveCustomer " + customer.AccountNumber);
                problems = string.IsNullOrEmpty(customer.AccountNumber) ? Problem(10, "The customer has no account number.")
                    : customer.Id == 0 && _data.Customers.Any(r => r.Entity.AccountNumber == customer.AccountNumber) ? Problem(11, "The account number " + customer.AccountNumber + " is in use.")
                    : new ProblemReport[0];
                return Save(_data.Customers, customer, c => c.Id, (c, id) => c.Id = id, ref problems);
            }
        }

        public Product SaveProduct(out ProblemReport[] problems, Product product, bool validate, bool saveChildren)
        {
            lock (_data)
            {
                RequireCaller("SaveProduct " + product.LookupCode);
                problems = string.IsNullOrEmpty(product.LookupCode) ? Problem(20, "The product has no lookup code.")
                    : product.Id == 0 && _data.Products.Any(r => r.Entity.LookupCode == product.LookupCode) ? Problem(21, "The lookup code " + product.LookupCode + " is in use.")
                    : new ProblemReport[0];
                return Save(_data.Products, product, p => p.Id, (p, id) => p.Id = id, ref problems);
            }
        }

        public InventoryTransaction SubmitInventoryTransaction(out ProblemReport[] problems, InventoryTransaction transaction, bool validate, bool saveChildren)
        {
            lock (_data)
            {
                RequireCaller("SubmitInventoryTransaction " + transaction.ExternalId);
                problems = string.IsNullOrEmpty(transaction.ExternalId) ? Problem(30, "The inventory transaction has no external id.")
                    : !_data.Products.Any(r => r.Entity.LookupCode == transaction.LookupCode) ? Problem(31, "The product " + transaction.LookupCode + " is not known.")
                    : new ProblemReport[0];
                return Save(_data.InventoryTransactions, transaction, t => t.Id, (t, id) => t.Id = id, ref problems);
            }
        }

        /// <summary>
        /// Saves an entity that passed its checks: a new one gets the next id, a known one takes
        /// the incoming non-null values; either way its change time is now.
        /// </summary>
        private static T Save<T>(List<Record<T>> records, T entity, Func<T, int> getId, Action<T, int> setId, ref ProblemReport[] problems)
        {
            if (problems.Length > 0)
            {
                return default(T);
            }
            Record<T> record = getId(entity) == 0 ? null : records.FirstOrDefault(r => getId(r.Entity) == getId(entity));
            if (record == null && getId(entity) != 0)
            {
                problems = Problem(40, string.Format("{0} {1} is not known.", typeof(T).Name, getId(entity)));
                return default(T);
            }
            if (record == null)
            {
                setId(entity, records.Count == 0 ? 1 : records.Max(r => getId(r.Entity)) + 1);
                record = new Record<T> { Entity = entity };
                records.Add(record);
            }
            else
            {
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    object value = property.GetValue(entity, null);
                    if (value != null && property.CanWrite)
                    {
                        property.SetValue(record.Entity, value, null);
                    }
                }
            }
            record.Changed = DateTime.UtcNow;
            return record.Entity;
        }

        private Change[] ChangeList<T>(string operation, List<Record<T>> records, Func<T, int> getId, DateTime changedAfter)
        {
            lock (_data)
            {
                StoreAccount store = RequireCaller(operation);
                DateTime after = Utc(changedAfter);
                return records.Where(r => Visible(r, store) && Utc(r.Changed) > after)
                    .OrderBy(r => Utc(r.Changed))
                    .Select(r => new Change { Id = getId(r.Entity), ChangeDate = Utc(r.Changed) })
                    .ToArray();
            }
        }

        private T Load<T>(string operation, List<Record<T>> records, Func<T, int> getId, int id) where T : class
        {
            lock (_data)
            {
                StoreAccount store = RequireCaller(operation + " " + id);
                Record<T> record = records.FirstOrDefault(r => getId(r.Entity) == id && Visible(r, store));
                return record == null ? null : record.Entity;
            }
        }

        public Change[] GetCustomerChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return ChangeList("GetCustomerChangeList", _data.Customers, c => c.Id, changedAfter);
        }

        public Change[] GetProductChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return ChangeList("GetProductChangeList", _data.Products, p => p.Id, changedAfter);
        }

        public Change[] GetTransactionChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return ChangeList("GetTransactionChangeList", _data.Transactions, t => t.Id, changedAfter);
        }

        public Change[] GetFulfillmentChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return ChangeList("GetFulfillmentChangeList", _data.Fulfillments, f => f.Id, changedAfter);
        }

        public Change[] GetInventoryTransactionChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return ChangeList("GetInventoryTransactionChangeList", _data.InventoryTransactions, t => t.Id, changedAfter);
        }

        public Customer LoadCustomer(int id, CustomerEntities entities)
        {
            return Load("LoadCustomer", _data.Customers, c => c.Id, id);
        }

        public Product LoadProduct(int id, ProductEntities entities)
        {
            return Load("LoadProduct", _data.Products, p => p.Id, id);
        }

        public InventoryTransaction LoadInventoryTransaction(int id, InventoryTransactionEntities entities)
        {
            return Load("LoadInventoryTransaction", _data.InventoryTransactions, t => t.Id, id);
        }

        public Transaction LoadTransaction(int id, TransactionEntities entities)
        {
            Transaction transaction = Load("LoadTransaction", _data.Transactions, t => t.Id, id);
            return transaction == null ? null : new Transaction
            {
                Id = transaction.Id,
                Store = transaction.Store,
                Payments = (entities & TransactionEntities.Payments) != 0 ? transaction.Payments : null,
            };
        }

        public TransactionFulfillment LoadTransactionFulfillment(int id, TransactionFulfillmentEntities entities)
        {
            TransactionFulfillment fulfillment = Load("LoadTransactionFulfillment", _data.Fulfillments, f => f.Id, id);
            return fulfillment == null ? null : new TransactionFulfillment
            {
                Id = fulfillment.Id,
                TransactionId = fulfillment.TransactionId,
                FulfillmentNumber = fulfillment.FulfillmentNumber,
                Status = fulfillment.Status,
                Packages = fulfillment.Packages,
                Lines = entities == TransactionFulfillmentEntities.Lines ? fulfillment.Lines : null,
            };
        }
    }
}
