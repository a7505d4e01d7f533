using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using WinPE.Framework.Helpers;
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
        /// The stand-in ADK of stubs/, found upwards from the test's output folder.
        /// </summary>
        public static string AdkPath
        {
            get
            {
                var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "adk")))
                {
                    folder = folder.Parent;
                }
                return Path.Combine(folder.FullName, "stubs", "adk");
            }
        }

        /// <summary>
        /// Runs one command line through the program's CmdShell.
        /// </summary>
        public static CmdResult Run(string command)
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(command);
            return cmdShell.GetResult();
        }

        /// <summary>
        /// A new folder holding the given files, each containing its own name.
        /// </summary>
        public static string NewFolderWith(params string[] relativeFiles)
        {
            var folder = NewTempPath();
            foreach (var relativeFile in relativeFiles)
            {
                var file = Path.Combine(folder, relativeFile);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, relativeFile);
            }
            return folder;
        }

        /// <summary>
        /// A path under the system's temp folder that does not exist yet.
        /// </summary>
        public static string NewTempPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "winpe-tests-" + Guid.NewGuid().ToString("N"));
            s_TempPaths.Add(path);
            return path;
        }

        public static void DeleteTempPaths()
        {
            foreach (var path in s_TempPaths.Where(Directory.Exists))
            {
                Directory.Delete(path, true);
            }
            s_TempPaths.Clear();
        }

        private static readonly List<string> s_TempPaths = new List<string>();
    }
}
