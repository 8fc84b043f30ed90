// Stand-in for the lorlaVel order-processing web service: the state it serves, loaded from an
// XML data file and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LorlaVel.VSF.OrderProcessing;

namespace LorlaVel.Stubs.OrderProcessing
{
    public class StoreAccount
    {
        [XmlAttribute] public string Key { get; set; }
        [XmlAttribute] public string Password { get; set; }
        [XmlAttribute] public int StoreId { get; set; }
        [XmlAttribute] public int DeviceId { get; set; }
        [XmlAttribute] public int DevicePluginId { get; set; }
        [XmlAttribute] public bool Active { get; set; } = true;
        [XmlAttribute] public bool Busy { get; set; }
        [XmlAttribute] public int NormalThrottle { get; set; } = 2700;
        [XmlAttribute] public int ControlThrottle { get; set; } = 60;
        [XmlElement("Profile")] public List<SyncProfile> Profiles { get; set; } = new List<SyncProfile>();
        [XmlElement("AccessKey")] public List<string> AccessKeys { get; set; } = new List<string>();
        [XmlIgnore] public DateTime LastCheckIn { get; set; } = DateTime.MinValue;
    }

    /// <summary>
    /// One entity, the time (UTC) it last changed, and the store it belongs to (0: every store).
    /// </summary>
    public class Record<T>
    {
        [XmlAttribute] public DateTime Changed { get; set; }
        [XmlAttribute] public int StoreId { get; set; }
        public T Entity { get; set; }
    }

    [XmlRoot("OrderProcessing")]
    public class ServiceData
    {
        [XmlArrayItem("Store")] public List<StoreAccount> Stores { get; set; } = new List<StoreAccount>();
        [XmlArrayItem("Customer")] public List<Record<Customer>> Customers { get; set; } = new List<Record<Customer>>();
        [XmlArrayItem("Product")] public List<Record<Product>> Products { get; set; } = new List<Record<Product>>();
        [XmlArrayItem("Transaction")] public List<Record<Transaction>> Transactions { get; set; } = new List<Record<Transaction>>();
        [XmlArrayItem("Fulfillment")] public List<Record<TransactionFulfillment>> Fulfillments { get; set; } = new List<Record<TransactionFulfillment>>();
        [XmlArrayItem("InventoryTransaction")] public List<Record<InventoryTransaction>> InventoryTransactions { get; set; } = new List<Record<InventoryTransaction>>();

        public static ServiceData Load(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return (ServiceData)new XmlSerializer(typeof(ServiceData)).Deserialize(stream);
            }
        }
    }
}
