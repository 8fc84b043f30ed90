/*
 * Which related data LoadTransactionFulfillment is asked to include; Lines is its only member.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum TransactionFulfillmentEntities { Lines }
}
