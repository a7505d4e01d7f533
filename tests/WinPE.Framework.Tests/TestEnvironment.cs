using System;
using System.Configuration;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The registry, the settings file and ApplicationContext are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinPE.Framework.Tests
{
    internal static class TestEnvironment
    {
        public const string kInstalledRoots = @"SOFTWARE\Microsoft\Windows Kits\Installed Roots";
        public const string kInstalledRootsWow = @"SOFTWARE\Wow6432Node\Microsoft\Windows Kits\Installed Roots";

        /// <summary>
        /// Puts the wizard's App.config where InstallerSection reads the settings, and empties the
        /// machine keys that the tests write (Mono keeps them under MONO_REGISTRY_PATH).
        /// </summary>
        public static void Reset()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinPE.Wizard.exe.config"), config.FilePath, true);

            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE", false);
        }

        public static void SetMachineValue(string keyName, string valueName, string value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// A path under the system's temp folder that does not exist yet.
        /// </summary>
        public static string NewTempPath()
        {
            return Path.Combine(Path.GetTempPath(), "winpe-tests-" + Guid.NewGuid().ToString("N"));
        }
    }
}
