/*
 * The categories a Logger entry is tagged with, shown in brackets.
 */
namespace LorlaVel.VSF.Logging
{
    public enum LogCategory { Error, Trace, ConnectorEngine }
}
