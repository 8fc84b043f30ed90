/*
 * Taken by Customer.SignupSource; its one member, External, has the value 128.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum SignupPoints { External = 128 }
}
