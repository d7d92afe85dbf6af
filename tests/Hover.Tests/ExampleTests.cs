/*
 * Launches the built WardExample program as its own dotnet process with a fresh temporary HOME,
 * and passes only if it is still running after five seconds. If it exits early, the test fails
 * with whatever it wrote to standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Hover.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void TheWardExampleStartsAndKeepsRunning()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "WardExample.dll") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardError = true };
            // A throwaway home keeps any files the program writes under HOME out of the real
            // user's directory.
            start.Environment["HOME"] = Directory.CreateTempSubdirectory().FullName;
            using (Process example = Process.Start(start))
            {
                bool exited = example.WaitForExit(5000);
                if (!exited)
                    example.Kill();
                // When the process was killed this passes, and the read of standard error only
                // supplies the failure message.
                Assert.False(exited, example.StandardError.ReadToEnd());
            }
        }
    }
}
