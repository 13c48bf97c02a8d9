// Stand-in for UnityEngine.Debug: log lines on standard output, warnings and errors with a prefix.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
        static void Write(string prefix, string text) => Console.Out.WriteLine(prefix + text);

        public static void Log(object message) => Write("", Text(message));
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarning(object message) => Write("Warning: ", Text(message));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogError(object message) => Write("Error: ", Text(message));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(CultureInfo.InvariantCulture, format, args));
        // Stand-in addition: the exceptions scripts threw (the engine logs them and goes on), for tests to check.
        public static readonly System.Collections.Generic.List<Exception> Exceptions = new System.Collections.Generic.List<Exception>();
        public static void LogException(Exception exception) { Exceptions.Add(exception); Write("Exception: ", exception?.ToString()); }
    }
}
