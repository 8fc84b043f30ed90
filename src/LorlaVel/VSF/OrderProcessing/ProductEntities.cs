/*
 * Which related data LoadProduct is asked to include with a product.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum ProductEntities { CustomFields }
}
