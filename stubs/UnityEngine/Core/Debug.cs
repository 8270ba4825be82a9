// Stand-in for Unity's UnityEngine.Debug: log lines go to standard output (and Application's log events); drawing is a no-op.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        /// <summary>
        /// The context object is ignored in this stub, while Unity uses it to link the logged line
        /// to that object in the editor.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, Format(format, args), null);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
            => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void ClearDeveloperConsole() { }

        /// <summary>
        /// As Unity's runtime formats: a negative zero (e.g. a countdown's Mathf.Ceil of -0.01) is written "0", where .NET
        /// writes "-0".
        /// </summary>
        private static string Format(string format, object[] args)
        {
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (args[i] is float f && f == 0f) args[i] = 0f;
                else if (args[i] is double d && d == 0d) args[i] = 0d;
            }
            // A format string that string.Format rejects is logged as it stands here, while
            // Unity's LogFormat lets the FormatException through.
            try { return string.Format(CultureInfo.InvariantCulture, format, args); }
            catch (FormatException) { return format; }
        }

        private static readonly object _lock = new object();

        internal static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : (message is Object o && o == null ? "null" : message.ToString());
            if (Hosting.Host.LogToConsole)
            {
                string prefix = type == LogType.Log ? "" : (type == LogType.Warning ? "[Warning] " : (type == LogType.Exception ? "[Exception] " : "[Error] "));
                lock (_lock)
                {
                    Console.Out.WriteLine(prefix + text);
                    if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
                    Console.Out.Flush();
                }
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
