/*
 * Runs the AutoStartRunner program as a child process in a scratch folder that holds a
 * MELLARIA_Setup.exe of a chosen size. At one byte under 50 MiB the program must print nothing and
 * leave no .err file. At exactly 50 MiB it must print text containing "SMDC" and leave exactly one
 * non-empty .err file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class AutoStartRunnerTests
    {
        private static string RunIn(string dir)
        {
            var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "AutoStartRunner.dll") + "\"")
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var p = Process.Start(psi);
            // The output is read to the end before WaitForExit, so the child cannot stall on a
            // full stdout pipe while the test waits for it.
            var output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            return output;
        }

        [Fact]
        public void WithoutAFullInstallerItEndsAtOnceAndWithOneItLogsItsFailedSteps()
        {
            var dir = Directory.CreateTempSubdirectory("autostart").FullName;
            using (var fs = File.Create(Path.Combine(dir, "MELLARIA_Setup.exe")))
            {
                // 50 × 1024 × 1024 − 1 = 52,428,799 bytes, one byte short of the size reached on
                // the second run.
                fs.SetLength(50L * 1024 * 1024 - 1);
            }
            Assert.Equal("", RunIn(dir));
            Assert.Empty(Directory.GetFiles(dir, "*.err"));

            using (var fs = File.OpenWrite(Path.Combine(dir, "MELLARIA_Setup.exe")))
            {
                fs.SetLength(50L * 1024 * 1024);
            }
            Assert.Contains("SMDC", RunIn(dir));
            var err = Assert.Single(Directory.GetFiles(dir, "*.err"));
            Assert.NotEmpty(File.ReadAllText(err));
        }
    }
}
