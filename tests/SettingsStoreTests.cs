/*
 * Checks that SettingsStore gives a null animation key and 10 idle minutes when its ini file is
 * absent, and that values written by Save are read back by a new instance.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class SettingsStoreTests
    {
        [Fact]
        public void Saved_settings_load_back_and_a_missing_file_gives_the_defaults()
        {
            // SettingsStore writes beside the running process, here the test host; a file that was
            // already there is put back afterwards.
            string executablePath = Process.GetCurrentProcess().MainModule.FileName;
            // The ini file has the executable's name with the extension changed to .ini.
            string iniPath = Path.ChangeExtension(executablePath, ".ini");
            // Null records that no file existed, which the finally block uses to choose between
            // deleting and restoring.
            byte[] original = File.Exists(iniPath) ? File.ReadAllBytes(iniPath) : null;
            try
            {
                // File.Delete does not throw when the file is absent, so this also works on a
                // clean run.
                File.Delete(iniPath);
                var store = new SettingsStore();
                Assert.Null(store.LoadSelectedAnimationKey());
                Assert.Equal(10, store.LoadIdleLauncherMinutes());

                store.Save("plasma", 25);
                // A fresh instance shows the values came from the file, not from state kept in the
                // first store.
                var reloaded = new SettingsStore();
                Assert.Equal("plasma", reloaded.LoadSelectedAnimationKey());
                Assert.Equal(25, reloaded.LoadIdleLauncherMinutes());
            }
            finally
            {
                if (original == null)
                {
                    File.Delete(iniPath);
                }
                else
                {
                    File.WriteAllBytes(iniPath, original);
                }
            }
        }
    }
}
