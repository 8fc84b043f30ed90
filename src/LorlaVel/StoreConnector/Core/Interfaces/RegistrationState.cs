/*
 * Three registration states: unregistered, registered and waiting.
 */
namespace LorlaVel.StoreConnector.Core.Interfaces
{
    public enum RegistrationState
    {
        Unregistered, 
        Registered, 
        Waiting
    }
}
