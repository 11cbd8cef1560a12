using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace MystifyScreensaver
{
    /// <summary>
    /// The scheduled task that starts this program with /s after the machine has been idle for a
    /// while, managed through Windows' schtasks command.
    /// </summary>
    internal static class IdleLauncherTask
    {
        public static bool Exists()
        {
            return RunSchtasks("/Query /TN " + Quote(GetTaskName()), out _) == 0;
        }

        public static void Install(int idleMinutes)
        {
            string programPath = GetProgramPath();
            string taskName = GetTaskName();

            // cmd runs the program while its file exists and otherwise deletes the task, so a
            // deleted .scr leaves no task behind.
            string taskCommand = "cmd /c if exist " + Quote(programPath) + " (" + Quote(programPath) + " /s)"
                + " else schtasks /Delete /TN " + Quote(taskName) + " /F";

            // The whole command is one quoted /TR value; its inner quotes are written as \", which
            // schtasks' argument parsing turns back into plain quotes.
            RunSchtasksOrThrow("/Create /F /TN " + Quote(taskName) + " /SC ONIDLE /I " + idleMinutes
                + " /TR " + Quote(taskCommand.Replace("\"", "\\\"")));
        }

        // OK calls this whenever the box is unticked, so a missing task is not an error.
        public static void Remove()
        {
            if (!Exists())
            {
                return;
            }
            RunSchtasksOrThrow("/Delete /TN " + Quote(GetTaskName()) + " /F");
        }

        // The running module, found as SettingsStore finds it.
        private static string GetProgramPath()
        {
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        // Named after the program's base name, as the .ini is, so a renamed copy has its own task.
        private static string GetTaskName()
        {
            return Path.GetFileNameWithoutExtension(GetProgramPath()) + " Idle Launcher";
        }

        private static string Quote(string text)
        {
            return "\"" + text + "\"";
        }

        private static void RunSchtasksOrThrow(string arguments)
        {
            if (RunSchtasks(arguments, out string message) != 0)
            {
                throw new InvalidOperationException(message);
            }
        }

        // Returns schtasks' exit code; message is its error text, or its output when the error
        // stream is empty.
        private static int RunSchtasks(string arguments, out string message)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using (Process process = Process.Start(startInfo))
            {
                // The error stream is read alongside the output so neither can fill up and stall
                // schtasks.
                Task<string> errorReading = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorReading.Result;
                process.WaitForExit();

                message = error.Trim().Length > 0 ? error.Trim() : output.Trim();
                return process.ExitCode;
            }
        }
    }
}
