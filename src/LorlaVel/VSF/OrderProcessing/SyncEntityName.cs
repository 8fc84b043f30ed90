/*
 * The entity kinds a SyncProfile can name in its EntityName.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum SyncEntityName { Customer, Department, Category, ProductContent, ProductData, SaleTransaction, InventoryTransaction, ProductMatrix }
}
