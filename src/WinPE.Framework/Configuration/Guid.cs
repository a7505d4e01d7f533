using System.Configuration;

namespace WinPE.Framework.Configuration
{
    /// <summary>
    /// One guid child of a validProductVersion, written as &lt;guid value="{...}"/&gt;.
    /// </summary>
    public class Guid : ConfigurationElement
    {
        [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
        public string Value
        {
            get { return (string)base["value"]; }
            set { base["value"] = value; }
        }
    }
}
