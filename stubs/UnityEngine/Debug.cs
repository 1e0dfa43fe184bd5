// Stand-in for the Unity engine's Debug: logging and asserts written through EngineHost.Log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(Format(message));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: " + Format(message));
        }

        public static void LogError(object message)
        {
            Write("Error: " + Format(message));
        }

        public static void LogException(Exception exception)
        {
            Write("Exception: " + exception);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write("Assertion failed");
            }
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write("Assertion failed: " + message);
            }
        }

        public static void Assert(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                Write("Assertion failed: " + SafeFormat(format, args));
            }
        }

        static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        static string SafeFormat(string format, object[] args)
        {
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>
        /// Unity passes each message on with a separate log type. This stub folds the level into a
        /// text prefix and drops the message when EngineHost.Log is null.
        /// </summary>
        static void Write(string text)
        {
            Action<string> log = EngineHost.Log;
            if (log != null)
            {
                log(text);
            }
        }
    }
}
