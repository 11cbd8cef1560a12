using System;
using System.Diagnostics;
using System.IO;

namespace MystifyScreensaver
{
    // Reads and writes plain "name=value" settings in an .ini file next to the .scr/.exe, named after it.
    internal sealed class SettingsStore
    {
        private const string SelectedAnimationName = "SelectedAnimation";
        private const string IdleMinutesName = "IdleLauncherMinutes";
        private const int DefaultIdleMinutes = 10;

        private readonly string filePath;

        public SettingsStore()
        {
            // The settings file takes the running module's base name, so "Mystify.scr" reads and
            // writes "Mystify.ini" in the same folder, and a renamed copy keeps its own settings.
            string executablePath = Process.GetCurrentProcess().MainModule.FileName;
            string directory = Path.GetDirectoryName(executablePath);
            string baseName = Path.GetFileNameWithoutExtension(executablePath);
            filePath = Path.Combine(directory, baseName + ".ini");
        }

        // Returns null when the setting has never been saved.
        public string LoadSelectedAnimationKey()
        {
            return LoadValue(SelectedAnimationName);
        }

        // Returns the default (10) when the setting has never been saved.
        public int LoadIdleLauncherMinutes()
        {
            string value = LoadValue(IdleMinutesName);
            if (value == null)
            {
                return DefaultIdleMinutes;
            }
            // A value that is not a whole number makes int.Parse throw; it does not fall back to
            // the default.
            return int.Parse(value);
        }

        public void Save(string selectedAnimationKey, int idleLauncherMinutes)
        {
            // Rewrites the whole file with both settings, so any other lines are dropped. A null
            // key is written as "SelectedAnimation=", which loads back as an empty string, not
            // null.
            File.WriteAllText(filePath,
               SelectedAnimationName + "=" + selectedAnimationKey + Environment.NewLine +
               IdleMinutesName + "=" + idleLauncherMinutes + Environment.NewLine);
        }

        // Returns null when the file doesn't exist or the setting isn't in it.
        private string LoadValue(string settingName)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            foreach (string line in File.ReadAllLines(filePath))
            {
                int equalsIndex = line.IndexOf('=');
                // Skips lines with no '=' and lines whose name before '=' is empty.
                if (equalsIndex <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, equalsIndex).Trim();
                string value = line.Substring(equalsIndex + 1).Trim();
                // The first matching line wins. Names are trimmed and then compared
                // case-sensitively.
                if (name == settingName)
                {
                    return value;
                }
            }
            return null;
        }
    }
}
