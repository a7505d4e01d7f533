using Microsoft.Win32;

namespace WinPE.Framework.Helpers
{
    public class RegistryWrapper : IRegistryWrapper
    {
        /// <summary>
        /// Returns null when the key does not exist and defaultValue when the value does not.
        /// </summary>
        public object GetValue(string keyName, string valueName, object defaultValue)
        {
            return Registry.GetValue(keyName, valueName, defaultValue);
        }
    }
}
