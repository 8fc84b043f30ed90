/*
 * Which related data LoadInventoryTransaction is asked to include; Lines is its only member.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum InventoryTransactionEntities { Lines }
}
