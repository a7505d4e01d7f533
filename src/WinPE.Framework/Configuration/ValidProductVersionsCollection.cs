/*
 * Collects validProductVersion tags into a map keyed by version, which InstallerSection exposes
 * and GetValidProductVersions walks.
 */
using System.Configuration;

namespace WinPE.Framework.Configuration
{
    [ConfigurationCollection(typeof(ValidProductVersionElement), AddItemName = "validProductVersion", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ValidProductVersionsCollection : GenericConfigurationElementCollection<ValidProductVersionElement>
    {
        protected override string ElementName
        {
            get { return "validProductVersion"; }
        }

        /// <summary>
        /// Any element that is not a ValidProductVersionElement gets a null key. Otherwise the
        /// version string is the key, so the string indexer looks entries up by version.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement xiElement)
        {
            var returnElement = xiElement as ValidProductVersionElement;
            return (returnElement != null ? returnElement.Version : null);
        }
    } // ValidProductVersionsCollection
} // WinPE.Framework.Configuration
