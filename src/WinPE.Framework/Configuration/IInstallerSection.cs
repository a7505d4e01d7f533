using System.Collections.Generic;

namespace WinPE.Framework.Configuration
{
    /// <summary>
    /// Gives the product versions configured in the named section of the program's settings.
    /// </summary>
    public interface IInstallerSection
    {
        List<ValidProductVersion> GetValidProductVersions(string sectionName);
    }
}
