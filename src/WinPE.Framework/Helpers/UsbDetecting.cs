using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace WinPE.Framework.Helpers
{
    /// <summary>
    /// Finds the USB disks through WMI and names the signature that marks a restore medium.
    /// </summary>
    public class UsbDetecting
    {
        /// <summary>
        /// Signatures of a restore medium; the first one names the .milero file and ends the ISO.
        /// </summary>
        private static readonly List<string> kValidMileroGuids = new List<string>
        {
            "ecc3abbc-0179-45a3-a5f8-0bcb7a2b493a"
        };

        public class UsbDriveInfo
        {
            public string Caption { get; set; }

            /// <summary>
            /// The disk's index, as diskpart's "select disk" takes it.
            /// </summary>
            public uint DriveNumber { get; set; }

            /// <summary>
            /// Size in bytes.
            /// </summary>
            public ulong Size { get; set; }

            /// <summary>
            /// The letter given to the drive once it has been partitioned.
            /// </summary>
            public string NewUsbDriveLetter { get; set; }
        }

        public static List<UsbDriveInfo> GetUsbDrives()
        {
            var drives = new List<UsbDriveInfo>();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
            {
                foreach (ManagementObject drive in searcher.Get())
                {
                    drives.Add(new UsbDriveInfo
                    {
                        Caption = drive["Caption"] as string,
                        DriveNumber = Convert.ToUInt32(drive["Index"]),
                        // A drive with no medium reports no size.
                        Size = Convert.ToUInt64(drive["Size"] ?? 0UL)
                    });
                }
            }

            return drives;
        }

        /// <summary>
        /// True while the same disk is still attached under the same number.
        /// </summary>
        public static bool IsDriveAccessible(UsbDriveInfo driveInfo)
        {
            return driveInfo != null && GetUsbDrives().Any(drive => drive.DriveNumber == driveInfo.DriveNumber && drive.Caption == driveInfo.Caption);
        }

        public static List<string> GetValidMileroGuids()
        {
            return new List<string>(kValidMileroGuids);
        }
    }
}
