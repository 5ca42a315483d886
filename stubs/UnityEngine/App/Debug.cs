// Stand-in for UnityEngine (Unity engine): Debug, writing to the console and to Application's log events.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Debug writes errors and exceptions to standard error and the rest to standard output, then
    /// raises Application's log events; a log made inside a handler raises none.
    /// </summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        [ThreadStatic]
        private static bool inHandler;

        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            if (type == LogType.Exception)
            {
                Console.Error.WriteLine(condition + Environment.NewLine + stackTrace);
            }
            else if (type == LogType.Error || type == LogType.Assert)
            {
                Console.Error.WriteLine(condition);
            }
            else
            {
                Console.WriteLine(type == LogType.Warning ? "Warning: " + condition : condition);
            }
            if (inHandler || !Application.HasLogListeners)
            {
                return;
            }
            inHandler = true;
            try
            {
                Application.RaiseLog(condition, stackTrace ?? new System.Diagnostics.StackTrace(2, false).ToString(), type);
            }
            finally
            {
                inHandler = false;
            }
        }
    }
}
