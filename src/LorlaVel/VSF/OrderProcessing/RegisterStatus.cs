/*
 * The results RegisterConnector returns to the connector.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum RegisterStatus { Success, InvalidKey, Deactivated, Busy, Refused }
}
