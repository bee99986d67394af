using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What the plug-in logs to the console while the action runs.
    /// </summary>
    internal static class Log
    {
        internal static string Of(Action action)
        {
            var console = Console.Out;
            var writer = new StringWriter();

            Console.SetOut(writer);

            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return writer.ToString();
        }
    }
}
