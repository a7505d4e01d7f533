/*
 * Answers whether the deployment kit, its WinPE add-on and the x64 Visual C++ runtime are
 * installed by checking the registry against versions listed in the installer configuration. For
 * the kit and the add-on, a configured version is chosen by the legacy flag.
 * GetInstalledVersionHelper then requires every GUID of that version to be present as a value
 * under the Windows Kits Installed Roots key, trying the 32-bit registry view first and the native
 * view second. Some calls take the registry and configuration as interfaces, while others create
 * them directly.
 */
using System;
using WinPE.Framework.Configuration;

namespace WinPE.Framework.Helpers
{
    // Note: Win2019 legacy ADK is 10.1.17134.1
    public class ProductInfo
    {
        public enum Product
        {
            ADK,
            WinPE,
            VcRedist
        }

        private const string kADKSectionName = "adk";
        private const string kWinPESectionName = "winPE";
        private const string kVcRedistSectionName = "VcRedist";
        private const string kLegacyAdkVersion = "10.1.17134.1";

        /// <summary>
        /// Looks up the kits root folder stored under the version's KitsRootName, preferring the
        /// 32-bit view. It returns an empty string for a null version or when neither view has the
        /// value. The folder name is appended with no separator, so the stored root must end with a
        /// backslash to form a valid path.
        /// </summary>
        public string GetAdkInstallLocation(ValidProductVersion productVersion, bool isLegacyADK)
        {
            var installLocation = string.Empty;
            var registry = new RegistryWrapper();

            if (productVersion == null)
                return installLocation;

            var adkDirName = productVersion.KitsRootName;
            installLocation = (string)registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows Kits\Installed Roots", adkDirName, string.Empty);
            if (string.IsNullOrEmpty(installLocation))
            {
                installLocation = (string)registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows Kits\Installed Roots", adkDirName, string.Empty);
            }

            if (!string.IsNullOrEmpty(installLocation))
                return installLocation + @"Assessment and Deployment Kit";
            else
                return installLocation; 
        }

        public string GetRequiredAdkVersion(bool isLegacyADK)
        {
            var installerSection = new InstallerSection();
            var adkVersions = installerSection.GetValidProductVersions(kADKSectionName);

            foreach (var aVersion in adkVersions)
            {
                // Picks the first configured version whose legacy status matches the flag. With
                // true only the legacy version qualifies; with false the first non-legacy entry
                // wins, so list order decides among several.
                if ((aVersion.Version == kLegacyAdkVersion) == isLegacyADK)
                    return aVersion.Version;
            }

            return null;
        }

        //Check for installed Product
        public bool IsProductInstalled(Product product, IRegistryWrapper registry, IInstallerSection installerSection, bool isLegacyADK)
        {
            // The VcRedist case ignores the registry and section passed in and creates its own.
            switch (product)
            {
                case Product.ADK:
                    return GetInstalledProductVersion(kADKSectionName, registry, installerSection, isLegacyADK) != null;
                    
                case Product.WinPE:
                    return GetInstalledProductVersion(kWinPESectionName, registry, installerSection, isLegacyADK) != null;

                case Product.VcRedist:
                    return CheckIfVcRedistInstalled();
            }

            return false;
        }

        public ValidProductVersion GetInstalledProductVersions(ValidProductVersion validVersion, IRegistryWrapper registry)
        {
            // A version counts as installed if all its GUIDs are found in one registry view. Null
            // means neither view has them all.
            return GetInstalledVersionHelper(validVersion, true, registry) ??
                   GetInstalledVersionHelper(validVersion, false, registry); 
        }

        public ValidProductVersion GetAdkInstalledVersion(bool isLegacyADK)
        {
            var registry = new RegistryWrapper();
            var installerSection = new InstallerSection();
            return GetInstalledProductVersion(kADKSectionName, registry, installerSection, isLegacyADK);
        }

        public ValidProductVersion GetInstalledProductVersion(string sectionName, IRegistryWrapper registry, IInstallerSection installerSection, bool isLegacyADK)
        {
            var versions = installerSection.GetValidProductVersions(sectionName);
            if (versions == null)
                return null;

            foreach (var aVersion in versions)
            {
                if ((aVersion.Version == kLegacyAdkVersion) == isLegacyADK)
                    return GetInstalledProductVersions(aVersion, registry);
            }

            return null;
        }

        //Used by ADK check and WinPE checks
        private ValidProductVersion GetInstalledVersionHelper(ValidProductVersion validProductVersion, bool useWow6432Node, IRegistryWrapper registry)
        {
            string regPath = useWow6432Node ? @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows Kits\Installed Roots" : @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows Kits\Installed Roots";

            // An empty GUID list is treated as not installed rather than as trivially present.
            if (validProductVersion == null || validProductVersion.Guids.Count == 0)
                return null;

            foreach (string guid in validProductVersion.Guids)
            {
               if (registry.GetValue(regPath, guid, null) == null)
                    return null;
            }

            return validProductVersion;
        }
            

        //Check for installed Product
        private bool CheckIfVcRedistInstalled()
        {
            var registry = new RegistryWrapper();
            var installerSection = new InstallerSection();
            var requiredList = installerSection.GetValidProductVersions(kVcRedistSectionName);

            // Exactly one required runtime version must be configured; none or several means not
            // installed.
            if (requiredList == null || requiredList.Count != 1) 
                return false;

            var installedVersionStr = (string)registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X64", @"Version", null);
            if (installedVersionStr == null)
                return false;

            // After the first character is removed, "v14.30.1" compared with a required "14.29"
            // gives true. An empty value, or text that is not a valid version after stripping,
            // makes Substring or the Version constructor throw.
            installedVersionStr = installedVersionStr.Substring(1); // Strip off leading 'v'
            var installedVersion = new System.Version(installedVersionStr);
            var requiredVersion = new System.Version(requiredList[0].Version);

            return installedVersion >= requiredVersion;
        }

    }
}
