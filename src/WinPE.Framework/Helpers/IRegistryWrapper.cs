namespace WinPE.Framework.Helpers
{
    /// <summary>
    /// Reads one registry value, so that product checks can be given another registry.
    /// </summary>
    public interface IRegistryWrapper
    {
        object GetValue(string keyName, string valueName, object defaultValue);
    }
}
