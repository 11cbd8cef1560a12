/*
 * Checks that IdleLauncherTask installs an idle-triggered task that runs this program with /s,
 * reports it present until removed, tolerates a second removal, and passes the schtasks error text
 * on when the minute count is out of range.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MystifyScreensaver.Tests
{
    // Runs IdleLauncherTask against stubs/schtasks: the stand-in goes first on PATH and keeps its
    // tasks in a fresh folder. Both tests change process-wide variables, so they share this class
    // and run one after the other.
    public class IdleLauncherTaskTests : IDisposable
    {
        private readonly string originalPath = Environment.GetEnvironmentVariable("PATH");
        /// <summary>
        /// A new GUID for each test instance keeps one test's task files apart from another's.
        /// </summary>
        private readonly string taskFolder = Path.Combine(Path.GetTempPath(), "schtasks-test-" + Guid.NewGuid().ToString("N"));

        public IdleLauncherTaskTests()
        {
            string folder = AppContext.BaseDirectory;
            // Climbs from the build output folder toward the root until a folder holding
            // stubs/schtasks is found; reaching the root throws instead of looping forever.
            while (!File.Exists(Path.Combine(folder, "stubs", "schtasks")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar))
                    ?? throw new InvalidOperationException("stubs/schtasks not found above " + AppContext.BaseDirectory);
            }
            // Prepending puts this folder ahead of any other schtasks found on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(folder, "stubs") + Path.PathSeparator + originalPath);
            Environment.SetEnvironmentVariable("SCHTASKS_STUB_DIR", taskFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", originalPath);
            // Setting the variable to null removes it from the process.
            Environment.SetEnvironmentVariable("SCHTASKS_STUB_DIR", null);
            if (Directory.Exists(taskFolder))
            {
                Directory.Delete(taskFolder, true);
            }
        }

        [Fact]
        public void Install_schedules_the_program_on_idle_and_remove_deletes_it_once()
        {
            IdleLauncherTask.Install(5);

            Assert.True(IdleLauncherTask.Exists());
            // Single also asserts that exactly one task file was written.
            string[] task = File.ReadAllLines(Directory.GetFiles(taskFolder).Single());
            string programPath = Process.GetCurrentProcess().MainModule.FileName;
            Assert.Contains("/I=5", task);
            // The /TR line must hold the quoted program path followed by the full-screen switch
            // /s.
            Assert.Contains("(\"" + programPath + "\" /s)", task.Single(line => line.StartsWith("/TR=")));

            IdleLauncherTask.Remove();
            Assert.False(IdleLauncherTask.Exists());
            // A second Remove with nothing installed must complete without throwing.
            IdleLauncherTask.Remove();
        }

        [Fact]
        public void Install_with_zero_minutes_fails_with_the_schtasks_message()
        {
            InvalidOperationException exception = Assert.Throws<InvalidOperationException>(() => IdleLauncherTask.Install(0));

            // The exception message carries the schtasks text about the valid 1 to 999 range.
            Assert.Contains("Valid range is 1 - 999", exception.Message);
        }
    }
}
