/*
 * Keeps wizard-wide settings in static properties that any code can read or replace; the strings
 * and list start null and the flags false until something assigns them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;

using static WinPE.Framework.Helpers.UsbDetecting;

#endregion

namespace WinPE.Wizard.Model
{
    internal static class ApplicationContext
    {
        //
        // Properties: Internals
        //

        static public string TempFolderPath { get; set; }
        /// <summary>
        /// No initializer, so the list must be created before folders are added.
        /// </summary>
        static public List<String> DriverFolders { get; set; }

        static public string ExistingImagePath { get; set; }

        static public string ISODestinationPath { get; set; }
        static public bool IsMountingISOSupported { get; set; }

        static public bool UseUsbDrive { get; set; }
        static public UsbDriveInfo UsbSelectedDrive { get; set; }
    }
}
