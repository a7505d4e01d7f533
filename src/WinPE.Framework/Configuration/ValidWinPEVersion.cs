using System;
using System.Collections.Generic;

namespace WinPE.Framework.Configuration
{
    /// <summary>
    /// Wrapper class for ValidWinPEVersion configuration section of App.Config.
    /// </summary>
    public class ValidWinPEVersion
    {
        /// <summary>
        /// The setter is public, so assigning null here would make a later AddGuid throw.
        /// </summary>
        public List<string> Guids { get; set; }
        public string Version { get; set; }
        public string KitsRootName { get; set; }

        /// <summary>
        /// Constructor for using the configuration file. 
        /// </summary>
        /// <param name="version"> A string representation of the Windows ADK version.</param>
        /// <param name="guids"> A list of Guids for the valid configurations (Add-ons) for this version of the ADK</param>
        /// <param name="kitsRootName">A string representation of the registry key that stores the Windows ADK location on the local computer.</param>
        public ValidWinPEVersion(string version, List<string> guids, string kitsRootName)
        {
            Version = version;
            // A null list is replaced with an empty one, so Guids is never null after construction
            // and AddGuid can append without a check.
            Guids = guids ?? new List<string>();
            KitsRootName = kitsRootName;
        }

        /// <summary>
        /// Adds a new Guid to the list of supported Guids for this version of the Windows ADK.
        /// </summary>
        public void AddGuid(string guid)
        {
            // Duplicates are not filtered; the same guid added twice appears twice in the list.
            Guids.Add(guid);
        }
    }
}
