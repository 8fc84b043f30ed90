/*
 * Declares the WCF SOAP operations of the order-processing service; the assembly attribute below
 * places every data contract of this CLR namespace in the urn:lorlavel:orderprocessing XML
 * namespace. The first four operations concern the connector's session and exchange an access key.
 * Results other than the return value come back through out parameters, with problems as
 * ProblemReport arrays. Customers, products and inventory transactions can be looked up by
 * business key, saved, listed by change date and loaded; transactions and fulfillments can only be
 * listed and loaded.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

[assembly: ContractNamespace("urn:lorlavel:orderprocessing", ClrNamespace = "LorlaVel.VSF.OrderProcessing")]

namespace LorlaVel.VSF.OrderProcessing
{
    /// <summary>
    /// The order-processing web service's contract. The calling store is known by the StoreKey
    /// and StorePassword headers that every call carries (see Services).
    /// </summary>
    [ServiceContract(Namespace = "urn:lorlavel:orderprocessing")]
    public interface OrderProcessingSoap
    {
        /// <summary>
        /// The access key comes back through the accessKey out parameter. currentAccessKey carries
        /// the key held so far, and the later session calls take an accessKey argument.
        /// </summary>
        [OperationContract]
        RegisterStatus RegisterConnector(out DateTime timeReceived, out string accessKey, out ProblemReport[] problems, string currentAccessKey, string machineName, string version, string address, DateTime timeSent);

        [OperationContract]
        bool CheckInControl(out bool checkInNow, out ProblemReport[] problems, string accessKey);

        /// <summary>
        /// Besides the status, it returns the SyncProfile list, the two throttle values, the
        /// service's receive time and any problems, all as out parameters.
        /// </summary>
        [OperationContract]
        CheckInStatus CheckIn(out DateTime timeReceived, out SyncProfile[] profiles, out int normalThrottle, out int controlThrottle, out ProblemReport[] problems, string accessKey, DateTime timeSent);

        [OperationContract]
        bool CheckOut(out ProblemReport[] problems, string accessKey);

        [OperationContract]
        bool GetCurrentDeviceInfo(out int storeId, out int deviceId, out int devicePluginId);

        [OperationContract]
        int CustomerIdFromBusinessKey(string accountNumber);

        [OperationContract]
        Customer SaveCustomer(out ProblemReport[] problems, Customer customer, bool validate, bool saveChildren);

        /// <summary>
        /// Every change list takes a ChangeType and a date and returns Change entries, each an
        /// entity id with its change date.
        /// </summary>
        [OperationContract]
        Change[] GetCustomerChangeList(ChangeType changeType, DateTime changedAfter);

        [OperationContract]
        Customer LoadCustomer(int id, CustomerEntities entities);

        [OperationContract]
        int ProductIdFromBusinessKey(string lookupCode);

        [OperationContract]
        Product SaveProduct(out ProblemReport[] problems, Product product, bool validate, bool saveChildren);

        [OperationContract]
        Change[] GetProductChangeList(ChangeType changeType, DateTime changedAfter);

        [OperationContract]
        Product LoadProduct(int id, ProductEntities entities);

        [OperationContract]
        Change[] GetTransactionChangeList(ChangeType changeType, DateTime changedAfter);

        [OperationContract]
        Transaction LoadTransaction(int id, TransactionEntities entities);

        [OperationContract]
        Change[] GetFulfillmentChangeList(ChangeType changeType, DateTime changedAfter);

        [OperationContract]
        TransactionFulfillment LoadTransactionFulfillment(int id, TransactionFulfillmentEntities entities);

        [OperationContract]
        int InventoryTransactionIdFromExternalId(int storeId, string externalId);

        [OperationContract]
        InventoryTransaction SubmitInventoryTransaction(out ProblemReport[] problems, InventoryTransaction transaction, bool validate, bool saveChildren);

        [OperationContract]
        Change[] GetInventoryTransactionChangeList(ChangeType changeType, DateTime changedAfter);

        [OperationContract]
        InventoryTransaction LoadInventoryTransaction(int id, InventoryTransactionEntities entities);
    }
}
