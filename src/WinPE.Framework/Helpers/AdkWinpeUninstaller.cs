/*
 * Finds installed deployment kit entries in the 32-bit view of the machine-wide uninstall registry
 * key, and removes one by running its uninstall command through a CmdShell. GetInstalledProducts
 * gives each entry's display name, bundle version and quiet uninstall command, and a caller can
 * pass that command to Uninstall.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WinPE.Framework.Helpers
{
    public class AdkWinpeUninstaller
    {
        public AdkWinpeUninstaller()
        {
        }

        /// <summary>
        /// Runs the command in a fresh cmd.exe and waits for it with no time limit. It reports
        /// success only when cmd exits with code zero.
        /// </summary>
        public bool Uninstall(string uninstall_string)
        {
            var cmd = new CmdShell();
            cmd.ExecuteCommand(uninstall_string);
            var result = cmd.GetResult();
            return result.ExitCode == 0;
        }

        public List<InstalledProduct> GetInstalledProducts()
        {
            var installedProducts = new List<InstalledProduct>();

            // Only the WOW6432Node view is read, and a missing key yields an empty list.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (key == null)
                {
                    return installedProducts;
                }

                var subkeyNames = key.GetSubKeyNames();

                foreach (var subkeyName in subkeyNames)
                {
                    using (var subkey = key.OpenSubKey(subkeyName))
                    {
                        var displayName = subkey.GetValue("DisplayName") as string;
                        // Entries are skipped if they have no string DisplayName or if the name
                        // does not contain the kit's name as a case-sensitive substring.
                        if (!(displayName?.Contains("Windows Assessment and Deployment Kit") ?? false))
                        {
                            continue;
                        }
                        
                        var installedProduct = new InstalledProduct
                        {
                            display_name = displayName, version = subkey.GetValue("BundleVersion") as string,
                            uninstall_string = subkey.GetValue("QuietUninstallString") as string
                        };
                        installedProducts.Add(installedProduct);
                    }
                }
            }

            return installedProducts;
        }

        public class InstalledProduct
        {
            public string version;
            public string display_name;
            public string uninstall_string;
        }
    } 
}
