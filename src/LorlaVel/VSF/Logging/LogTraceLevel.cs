/*
 * The level the LogTrace overload puts before its message, as "Information: ".
 */
namespace LorlaVel.VSF.Logging
{
    public enum LogTraceLevel { Information }
}
