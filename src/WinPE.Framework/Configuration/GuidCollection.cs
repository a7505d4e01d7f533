/*
 * Holds the guid tags found inside a validProductVersion entry, each keyed by its Value.
 */
using System.Configuration;

namespace WinPE.Framework.Configuration
{
    [ConfigurationCollection(typeof(Guid), AddItemName = "guid", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class GuidCollection : GenericConfigurationElementCollection<Guid>
    {
        protected override string ElementName
        {
            get { return "guid"; }
        }

        /// <summary>
        /// Returns null for any element that is not a Guid; otherwise that element's Value is its
        /// key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement xiElement)
        {
            var returnElement = xiElement as Guid;
            return returnElement?.Value;
        }
    }
}
