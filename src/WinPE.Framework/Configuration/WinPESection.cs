using System;
using System.Collections.Generic;
using System.Configuration;

namespace WinPE.Framework.Configuration
{
    /// <summary>
    /// A wrapper class for WinPE configuration elements required for this framework.
    /// </summary>
    public sealed class WinPESection : ConfigurationSection
    {
        /// <summary>
        /// This must match the section name registered in the executable's configuration file.
        /// </summary>
        private const string kSectionName = "winPE";

        [ConfigurationProperty("validProductVersions", IsDefaultCollection = false, IsRequired = true, IsKey = false)]
        public ValidProductVersionsCollection ValidProductVersions
        {
            get { return (ValidProductVersionsCollection) this["validProductVersions"]; }
        }

        /// <summary>
        /// GetValidProductVersions returns a list of ValidWinPEVersion that are valid combinations of ADK Plugins for IPU.
        /// </summary>
        public static List<ValidWinPEVersion> GetValidProductVersions()
        {
            var returnVersions = new List<ValidWinPEVersion>();
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var section = (WinPESection)configFile.GetSection(kSectionName);
                // If the winPE section is absent, GetSection returns null and this line throws,
                // which the catch below turns into an empty result.
                foreach (ValidProductVersionElement element in section.ValidProductVersions)
                {
                    var validVersion = new ValidWinPEVersion(element.Version, new List<string>(), element.KitsRootName);
                    // Guid here is the configuration element type from the collection, not
                    // System.Guid; its Value string is what gets stored.
                    foreach (Guid itemGuid in element.Guids)
                    {
                        validVersion.AddGuid(itemGuid.Value);
                    }
                    returnVersions.Add(validVersion);
                }
                
            }
            catch (Exception)
            {
                // It doesn't matter why the exception was thrown (configuration file malformed/unreadable). We'll simply 
                // return an empty list since we don't have any valid versions of WinPE to compare against.
            }
            // A failure partway through drops the version being built, but versions already added
            // to the list are still returned.
            return returnVersions;
        }

    }

    
}
