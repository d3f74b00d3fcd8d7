// Replacement for the studio's EB framework: EB.Debug, the game's log to the console.
using System;

namespace EB
{
    public static partial class Debug
    {
        public enum Level
        {
            INFO
        }

        public static void Log(object message, params object[] args)
        {
            Write("", message, args);
        }

        public static void LogWarning(object message, params object[] args)
        {
            Write("WARNING: ", message, args);
        }

        public static void LogError(object message, params object[] args)
        {
            Write("ERROR: ", message, args);
        }

        public static void LogIf(bool condition, string message)
        {
            if (condition)
            {
                Write("", message, null);
            }
        }

        static void Write(string prefix, object message, object[] args)
        {
            string text = message == null ? "Null" : message.ToString();
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(text, args);
                }
                catch (FormatException)
                {
                    text += " " + string.Join(" ", args);
                }
            }
            Console.WriteLine(prefix + text);
        }
    }
}
