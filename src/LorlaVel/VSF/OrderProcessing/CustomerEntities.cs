/*
 * Which related data LoadCustomer is asked to include with a customer.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum CustomerEntities { CustomFields }
}
