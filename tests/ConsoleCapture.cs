using System;
using System.IO;

namespace AeroltZhCN.Tests
{
    // The log stand-in writes to the console, so log checks read what it wrote.
    internal static class ConsoleCapture
    {
        public static string Run(Action action)
        {
            TextWriter previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        public static int Count(string log, string part)
        {
            return (log.Length - log.Replace(part, "").Length) / part.Length;
        }
    }
}
