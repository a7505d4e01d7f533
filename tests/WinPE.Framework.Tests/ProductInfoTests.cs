/*
 * Checks how ProductInfo decides whether the ADK, the WinPE add-on and VcRedist are installed. It
 * does this by setting machine registry values and comparing them against the versions that
 * InstallerSection reads from the configuration file. The tests also check AdkWinpeUninstaller's
 * listing from the Uninstall key, and Logger.LogException. The constructor calls
 * TestEnvironment.Reset, so every test starts with the configuration file copied into place and
 * the machine keys emptied. Each test then writes values with SetMachineValue and queries again.
 * The legacy and current kit versions are told apart by comparing against kLegacyAdkVersion.
 */
using System.Linq;
using WinPE.Framework.Configuration;
using WinPE.Framework.Helpers;
using WinPE.Framework.Logging;
using Xunit;

namespace WinPE.Framework.Tests
{
    public class ProductInfoTests
    {
        /// <summary>
        /// Version string of the configured legacy kit.
        /// </summary>
        private const string kLegacyAdkVersion = "10.1.17134.1";
        private const string kVcRuntimeKey = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X64";

        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh ProductInfo after
        /// Reset.
        /// </summary>
        private readonly ProductInfo m_ProductInfo = new ProductInfo();

        public ProductInfoTests()
        {
            TestEnvironment.Reset();
        }

        private static ValidProductVersion ConfiguredVersion(string sectionName, bool isLegacyADK)
        {
            // Single throws unless the section holds exactly one legacy and one non-legacy
            // version.
            return new InstallerSection().GetValidProductVersions(sectionName).Single(version => (version.Version == kLegacyAdkVersion) == isLegacyADK);
        }

        private bool IsInstalled(ProductInfo.Product product, bool isLegacyADK)
        {
            // A new RegistryWrapper and InstallerSection are made on each call.
            return m_ProductInfo.IsProductInstalled(product, new RegistryWrapper(), new InstallerSection(), isLegacyADK);
        }

        [Theory]
        [InlineData(ProductInfo.Product.ADK, "adk", TestEnvironment.kInstalledRoots)]
        [InlineData(ProductInfo.Product.WinPE, "winPE", TestEnvironment.kInstalledRootsWow)]
        public void KitIsInstalledOnlyWhenEveryConfiguredGuidOfItsVersionIsRegistered(ProductInfo.Product product, string sectionName, string rootKey)
        {
            var current = ConfiguredVersion(sectionName, false);
            Assert.NotEmpty(current.Guids);
            Assert.False(IsInstalled(product, false));

            // Registers every GUID but the last. The check must still fail, so every configured
            // GUID is required, not just some of them.
            foreach (var guid in current.Guids.Take(current.Guids.Count - 1))
            {
                TestEnvironment.SetMachineValue(rootKey, guid, "");
            }
            Assert.False(IsInstalled(product, false));

            // An empty value is enough once the last value name is present.
            TestEnvironment.SetMachineValue(rootKey, current.Guids.Last(), "");
            Assert.True(IsInstalled(product, false));
            // The current kit's GUIDs do not satisfy the check for the legacy kit.
            Assert.False(IsInstalled(product, true));

            // The legacy kit's GUIDs are added alongside the current ones.
            foreach (var guid in ConfiguredVersion(sectionName, true).Guids)
            {
                TestEnvironment.SetMachineValue(rootKey, guid, "");
            }
            Assert.True(IsInstalled(product, true));
        }

        [Fact]
        public void VcRedistIsInstalledFromTheRequiredVersionOn()
        {
            var versions = new InstallerSection().GetValidProductVersions("VcRedist");
            // Exactly one VcRedist version must be configured, and it must parse as a
            // System.Version.
            var required = new System.Version(Assert.Single(versions).Version);
            Assert.Equal(14, required.Major);
            Assert.False(IsInstalled(ProductInfo.Product.VcRedist, false));

            // Writes a version one minor step below the required one, with a leading "v"; for a
            // required 14.40.33810, it writes v14.39.30133.00. That version must not count as
            // installed.
            TestEnvironment.SetMachineValue(kVcRuntimeKey, "Version", $"v{required.Major}.{required.Minor - 1}.30133.00");
            Assert.False(IsInstalled(ProductInfo.Product.VcRedist, false));

            // Exactly the required version counts as installed.
            TestEnvironment.SetMachineValue(kVcRuntimeKey, "Version", "v" + required);
            Assert.True(IsInstalled(ProductInfo.Product.VcRedist, false));
        }

        [Fact]
        public void AdkInstallLocationComesFromTheKitsRootOfTheInstalledVersion()
        {
            // With nothing registered, the install location is an empty string.
            Assert.Equal(string.Empty, m_ProductInfo.GetAdkInstallLocation(m_ProductInfo.GetAdkInstalledVersion(false), false));

            foreach (var guid in ConfiguredVersion("adk", false).Guids)
            {
                TestEnvironment.SetMachineValue(TestEnvironment.kInstalledRoots, guid, "");
            }
            // The KitsRoot10 value ends in a backslash, and the location is that path with
            // "Assessment and Deployment Kit" appended.
            TestEnvironment.SetMachineValue(TestEnvironment.kInstalledRoots, "KitsRoot10", @"C:\Program Files (x86)\Windows Kits\10\");

            var installed = m_ProductInfo.GetAdkInstalledVersion(false);
            // The installed version reports which kits-root value name it used.
            Assert.Equal("KitsRoot10", installed.KitsRootName);
            Assert.Equal(@"C:\Program Files (x86)\Windows Kits\10\Assessment and Deployment Kit", m_ProductInfo.GetAdkInstallLocation(installed, false));
        }

        [Fact]
        public void UninstallerListsTheKitEntriesOfTheUninstallKeyAndReportsTheCommandsStatus()
        {
            const string kUninstallKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
            TestEnvironment.SetMachineValue(kUninstallKey + "{kit}", "DisplayName", "Windows Assessment and Deployment Kit Windows Preinstallation Environment Add-ons");
            TestEnvironment.SetMachineValue(kUninstallKey + "{kit}", "BundleVersion", "10.1.26100.1");
            TestEnvironment.SetMachineValue(kUninstallKey + "{kit}", "QuietUninstallString", "adkwinpesetup.exe /uninstall /quiet");
            // Neither of these entries may be listed: {other} has an unrelated DisplayName and
            // {unnamed} has no DisplayName at all.
            TestEnvironment.SetMachineValue(kUninstallKey + "{other}", "DisplayName", "Some other program");
            TestEnvironment.SetMachineValue(kUninstallKey + "{unnamed}", "BundleVersion", "1.0");
            var uninstaller = new AdkWinpeUninstaller();

            // Exactly one product comes back, the {kit} entry, carrying its BundleVersion and
            // QuietUninstallString.
            var product = Assert.Single(uninstaller.GetInstalledProducts());

            Assert.Equal("10.1.26100.1", product.version);
            Assert.Equal("adkwinpesetup.exe /uninstall /quiet", product.uninstall_string);
            // Uninstall runs the given command line and returns true for exit code 0; exit code
            // 1603 gives false.
            Assert.True(uninstaller.Uninstall("sh -c \"exit 0\""));
            Assert.False(uninstaller.Uninstall("sh -c \"exit 1603\""));
        }

        [Fact]
        public void LogExceptionReturnsTheMessagesOfTheExceptionAndItsInnerOne()
        {
            var exception = new System.InvalidOperationException("outer failure", new System.IO.IOException("inner failure"));

            // The returned text starts with the context message and also holds the outer and inner
            // exception messages.
            var logged = Logger.Instance().LogException(exception, "while testing");

            Assert.StartsWith("while testing", logged);
            Assert.Contains("outer failure", logged);
            Assert.Contains("inner failure", logged);
            // A null exception gives an empty string.
            Assert.Equal(string.Empty, Logger.Instance().LogException(null));
        }
    }
}
