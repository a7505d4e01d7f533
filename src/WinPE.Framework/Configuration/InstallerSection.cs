/*
 * Reads the valid product versions from the application's configuration file into plain objects.
 * GetValidProductVersions opens the exe configuration and casts the named section to
 * InstallerSection. It then copies each validProductVersion element's version, kitsRootName and
 * guid values into a ValidProductVersion. Errors are shown in a message box instead of being
 * thrown, and the entries gathered before the failure are still returned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

using WinPE.Framework.Properties;

namespace WinPE.Framework.Configuration
{
    public class ValidProductVersion
    {
        public List<string> Guids { get; set; }
        public string Version { get; set; }
        public string KitsRootName { get; set; }

        public ValidProductVersion(string version, List<string> guids, string kitsRootName)
        {
            Version = version;

            // A null list becomes an empty one so that AddGuid can always append.
            Guids = guids ?? new List<string>();
 
            KitsRootName = kitsRootName;
        }

        public void AddGuid(string guid)
        {
            Guids.Add(guid);
        }
    }

    public sealed class InstallerSection : ConfigurationSection, IInstallerSection
    {
        [ConfigurationProperty("validProductVersions", IsRequired = true, IsKey = false, IsDefaultCollection = false)]
        public ValidProductVersionsCollection ValidProductVersions => (ValidProductVersionsCollection)base["validProductVersions"];

        /// <summary>
        /// The section is reread from disk by name rather than taken from this instance, so
        /// sectionName must match the section in the config file. If it does not, the cast fails or
        /// the loop meets null, and the catch runs.
        /// </summary>
        public List<ValidProductVersion> GetValidProductVersions(string sectionName)
        {
            var returnVal = new List<ValidProductVersion>();

            try
            {
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                var myConfigurationSection = (InstallerSection)config.GetSection(sectionName);
                foreach (ValidProductVersionElement element in myConfigurationSection.ValidProductVersions)
                {
                    var productVersion = new ValidProductVersion(element.Version, new List<string>(), element.KitsRootName);
                    foreach (Guid guid in element.Guids)
                    {
                        productVersion.AddGuid(guid.Value);
                    }

                    returnVal.Add(productVersion);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Resources.ErrorMessageUnableToGetValidVersions);
            }

            return returnVal;
        }
    }
}
