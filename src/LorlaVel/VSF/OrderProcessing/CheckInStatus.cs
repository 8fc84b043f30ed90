/*
 * The result codes the service's CheckIn operation returns to the caller.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum CheckInStatus { Success, Busy, InvalidKey, NotActive }
}
