/*
 * Implements the OrderProcessingSoap contract on the client side. Each call, out parameters
 * included, is forwarded unchanged to the channel that ClientBase builds from the binding and
 * endpoint address given to the constructor. No retry and no translation of faults is added, so a
 * service fault reaches the caller as a FaultException and a transport failure as a
 * CommunicationException or TimeoutException. As with any ClientBase, once the channel is Faulted,
 * later calls fail and Close throws, so a faulted client should be aborted and a new one made.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LorlaVel.VSF.OrderProcessing
{
    /// <summary>
    /// A WCF SOAP client of the order-processing service.
    /// </summary>
    public class OrderProcessingSoapClient : ClientBase<OrderProcessingSoap>, OrderProcessingSoap
    {
        /// <summary>
        /// ClientBase only stores the binding and address here; the channel opens on Open or on the
        /// first call, so a wrong address shows up then, not in the constructor.
        /// </summary>
        public OrderProcessingSoapClient(Binding binding, EndpointAddress address)
            : base(binding, address)
        {
        }

        /// <summary>
        /// The out parameters hold the service's reply; a fault or transport error throws instead,
        /// so the caller never sees a partial reply.
        /// </summary>
        public RegisterStatus RegisterConnector(out DateTime timeReceived, out string accessKey, out ProblemReport[] problems, string currentAccessKey, string machineName, string version, string address, DateTime timeSent)
        {
            return Channel.RegisterConnector(out timeReceived, out accessKey, out problems, currentAccessKey, machineName, version, address, timeSent);
        }

        public bool CheckInControl(out bool checkInNow, out ProblemReport[] problems, string accessKey)
        {
            return Channel.CheckInControl(out checkInNow, out problems, accessKey);
        }

        public CheckInStatus CheckIn(out DateTime timeReceived, out SyncProfile[] profiles, out int normalThrottle, out int controlThrottle, out ProblemReport[] problems, string accessKey, DateTime timeSent)
        {
            return Channel.CheckIn(out timeReceived, out profiles, out normalThrottle, out controlThrottle, out problems, accessKey, timeSent);
        }

        public bool CheckOut(out ProblemReport[] problems, string accessKey)
        {
            return Channel.CheckOut(out problems, accessKey);
        }

        public bool GetCurrentDeviceInfo(out int storeId, out int deviceId, out int devicePluginId)
        {
            return Channel.GetCurrentDeviceInfo(out storeId, out deviceId, out devicePluginId);
        }

        public int CustomerIdFromBusinessKey(string accountNumber)
        {
            return Channel.CustomerIdFromBusinessKey(accountNumber);
        }

        /// <summary>
        /// The customer passed in is serialized into the request, and the Customer returned is a
        /// new object read from the reply. Changes the service made, such as an assigned Id,
        /// therefore appear only in the return value. Values kept in EntityBase under undeclared
        /// names are not data members, so they are not sent.
        /// </summary>
        public Customer SaveCustomer(out ProblemReport[] problems, Customer customer, bool validate, bool saveChildren)
        {
            return Channel.SaveCustomer(out problems, customer, validate, saveChildren);
        }

        public Change[] GetCustomerChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return Channel.GetCustomerChangeList(changeType, changedAfter);
        }

        public Customer LoadCustomer(int id, CustomerEntities entities)
        {
            return Channel.LoadCustomer(id, entities);
        }

        public int ProductIdFromBusinessKey(string lookupCode)
        {
            return Channel.ProductIdFromBusinessKey(lookupCode);
        }

        /// <summary>
        /// As with SaveCustomer, the result is a new object read from the reply, and EntityBase's
        /// kept values are not sent.
        /// </summary>
        public Product SaveProduct(out ProblemReport[] problems, Product product, bool validate, bool saveChildren)
        {
            return Channel.SaveProduct(out problems, product, validate, saveChildren);
        }

        public Change[] GetProductChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return Channel.GetProductChangeList(changeType, changedAfter);
        }

        public Product LoadProduct(int id, ProductEntities entities)
        {
            return Channel.LoadProduct(id, entities);
        }

        public Change[] GetTransactionChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return Channel.GetTransactionChangeList(changeType, changedAfter);
        }

        public Transaction LoadTransaction(int id, TransactionEntities entities)
        {
            return Channel.LoadTransaction(id, entities);
        }

        public Change[] GetFulfillmentChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return Channel.GetFulfillmentChangeList(changeType, changedAfter);
        }

        public TransactionFulfillment LoadTransactionFulfillment(int id, TransactionFulfillmentEntities entities)
        {
            return Channel.LoadTransactionFulfillment(id, entities);
        }

        public int InventoryTransactionIdFromExternalId(int storeId, string externalId)
        {
            return Channel.InventoryTransactionIdFromExternalId(storeId, externalId);
        }

        /// <summary>
        /// As with SaveCustomer, the result is a new object read from the reply, and EntityBase's
        /// kept values are not sent.
        /// </summary>
        public InventoryTransaction SubmitInventoryTransaction(out ProblemReport[] problems, InventoryTransaction transaction, bool validate, bool saveChildren)
        {
            return Channel.SubmitInventoryTransaction(out problems, transaction, validate, saveChildren);
        }

        public Change[] GetInventoryTransactionChangeList(ChangeType changeType, DateTime changedAfter)
        {
            return Channel.GetInventoryTransactionChangeList(changeType, changedAfter);
        }

        public InventoryTransaction LoadInventoryTransaction(int id, InventoryTransactionEntities entities)
        {
            return Channel.LoadInventoryTransaction(id, entities);
        }
    }
}
