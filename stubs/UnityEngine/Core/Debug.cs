// Stand-in for UnityEngine.Debug: log lines on standard output, warnings and errors with a prefix.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => false;

        static string Text(object message) => message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
        static void Write(string prefix, string text) => Console.Out.WriteLine(prefix + text);

        public static void Log(object message) => Write("", Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Write("Warning: ", Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write("Error: ", Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        // Stand-in addition: the exceptions scripts threw (the engine logs them and goes on), for tests to check.
        public static readonly System.Collections.Generic.List<Exception> Exceptions = new System.Collections.Generic.List<Exception>();
        public static void LogException(Exception exception) { Exceptions.Add(exception); Write("Exception: ", exception?.ToString()); }
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + Text(message)); }
    }
}
