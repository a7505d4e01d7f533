/*
 * Holds process-wide settings as static properties: temp and driver folders, image and ISO paths,
 * ISO mounting support and the chosen USB drive. Unset values are null or false.
 */
using System.Collections.Generic;
using static WinPE.Framework.Helpers.UsbDetecting;

namespace WinPE.Framework.Model
{
    public static class ApplicationContext
    {
        public static string TempFolderPath { get; set; }

        public static List<string> DriverFolders { get; set; }

        public static string ExistingImagePath { get; set; }

        public static string ISODestinationPath { get; set; }

        public static bool IsMountingISOSupported { get; set; }

        public static bool UseUsbDrive { get; set; }

        public static UsbDriveInfo UsbSelectedDrive { get; set; }
    }
}
