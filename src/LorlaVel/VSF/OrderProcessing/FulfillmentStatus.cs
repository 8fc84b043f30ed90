/*
 * The status of a TransactionFulfillment: Pending or Delivered.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum FulfillmentStatus { Pending, Delivered }
}
