// Stand-in for the game engine (headless): Debug logging to standard output, one line per message.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            text = (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            lock (gate)
            {
                Console.Out.WriteLine(prefix + text);
                Console.Out.Flush();
            }
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception)
        {
            Exception e = exception;
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Only the type, message and first stack frame are printed, on one line. Unity logs
            // the full stack trace.
            Write("Error: ", e == null ? null : e.GetType().Name + ": " + e.Message + FirstFrame(e));
        }

        private static string FirstFrame(Exception e)
        {
            string trace = e.StackTrace;
            if (string.IsNullOrEmpty(trace)) return "";
            return " (" + trace.Split('\n')[0].Trim() + ")";
        }
    }
}
