/*
 * The kind of change a change-list request asks for; Modified is its only member.
 */
namespace LorlaVel.VSF.OrderProcessing
{
    public enum ChangeType { Modified }
}
