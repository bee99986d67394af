/*
 * Checks that the built-in API tests run only in the right order. The startup round must run
 * before the reload round, and the reload round only once. The full start is run in a separate
 * process, and out-of-order calls are run in-process with console output captured.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using JSONLoader.API;
using JSONLoader3.Subperipheral.PostLoadUtils;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRunsBothRoundsWithoutFailures()
        {
            // A process of its own, as the program starts: the startup round runs once a session.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll")) { RedirectStandardOutput = true };
            // Standard output is read to the end before waiting, so a full output pipe cannot
            // stall the child process.
            var host = Process.Start(start);
            var log = host.StandardOutput.ReadToEnd();

            host.WaitForExit();

            // The backreference requires the passed count to equal the total run.
            Assert.Matches(new Regex(@"Completed Startup Tests: (\d+)\. Passed: \1\. Failed: 0\."), log);
            Assert.Matches(new Regex(@"Completed Reload Tests: (\d+)\. Passed: \1\. Failed: 0\."), log);
            Assert.DoesNotContain("[FAILED]", log, StringComparison.Ordinal);
        }

        [Fact]
        public void ReloadTestsRunOnlyAfterStartupAndOnce()
        {
            // Without the queue having run, the reload round refuses with a message and reports no
            // completion.
            var early = Log.Of(() =>
            {
                APITests.RunTests();
                APITests.RunReloadTests();
            });
            // After the queue runs, the first reload round completes, and the second reports that
            // it was already performed.
            var again = Log.Of(() =>
            {
                OperationManager.ExecuteOperations();
                APITests.RunReloadTests();
                APITests.RunReloadTests();
            });

            Assert.Contains("Startup Tests have not yet completed", early);
            Assert.DoesNotContain("Completed Reload", early);
            Assert.Single(Regex.Matches(again, "Completed Reload Tests"));
            Assert.Contains("already been performed", again);
        }
    }
}
