/*
 * Formats log messages and writes each one as a single timestamped line through
 * System.Diagnostics.Trace. Each public method builds its message text, adding a prefix such as a
 * trace level or "Warning: ", and passes it to Write. Write puts the local time, the category in
 * brackets and the source in front of the message.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace LorlaVel.VSF.Logging
{
    /// <summary>
    /// Writes one line per entry, with its category, source and message, through
    /// System.Diagnostics.Trace, so whatever listeners the program adds receive it.
    /// </summary>
    public static class Logger
    {
        public static void LogException(LogCategory category, Exception exception, string format, params object[] args)
        {
            // The concatenation calls the exception's ToString, so its type, message, inner
            // exceptions and stack trace follow the text, under the source "Exception".
            Write(category, "Exception", Format(format, args) + " - " + exception);
        }

        public static void LogTrace(LogCategory category, string source, string format, params object[] args)
        {
            Write(category, source, Format(format, args));
        }

        public static void LogTrace(LogCategory category, LogTraceLevel level, string source, string format, params object[] args)
        {
            Write(category, source, level + ": " + Format(format, args));
        }

        public static void LogWarning(LogCategory category, string source, string format, params object[] args)
        {
            Write(category, source, "Warning: " + Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            // With no arguments the format is returned untouched, so text holding braces, such as
            // "{id}", is not parsed and cannot throw FormatException.
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void Write(LogCategory category, string source, string message)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}",
                DateTime.Now, category, source, message));
        }
    }
}
