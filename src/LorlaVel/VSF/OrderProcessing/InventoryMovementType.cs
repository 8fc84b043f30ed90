/*
 * The kind of stock movement an InventoryTransaction records in its Movement property.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum InventoryMovementType
    {
        Unknown, AdjustmentIncrease, AdjustmentDecrease, AdjustmentRefresh, MovementIn, MovementOut,
        TransferIn, TransferOut, AssemblyIn, AssemblyOut, IncomingOrder
    }
}
