/*
 * Maps one validProductVersion tag: a required version attribute that is its key, an optional
 * kitsRootName attribute, and the guid tags placed directly inside it.
 */
using System.Configuration;

namespace WinPE.Framework.Configuration
{
    public class ValidProductVersionElement : ConfigurationElement
    {

        [ConfigurationProperty("version", IsRequired = true, IsKey = true)]
        public string Version
        {
            get { return (string)base["version"]; }
            set { base["version"] = value; }
        }

        [ConfigurationProperty("kitsRootName", IsRequired = false, IsKey = false)]
        public string KitsRootName
        {
            get { return (string)base["kitsRootName"]; }
            set { base["kitsRootName"] = value; }
        }

        /// <summary>
        /// The empty name with IsDefaultCollection lets guid tags sit straight under the element
        /// without a wrapper tag.
        /// </summary>
        [ConfigurationProperty("", IsRequired = false, IsKey = false, IsDefaultCollection = true)]
        public GuidCollection Guids => (GuidCollection)base[""];
    }
}
