using System.IO;
using WinPE.Framework.Properties;

namespace WinPE.Framework.Helpers
{
    public static class DomainHelper
    {
        /// <summary>
        /// The legacy kit builds the Windows Server 2019 image, the current one the 2022 image.
        /// </summary>
        public static string ISOFileName(bool isLegacyADK)
        {
            return isLegacyADK ? Resources.ISOFileNameWin2019 : Resources.ISOFileNameWin2022;
        }

        public static bool DriveHasSufficientDiskSpace(string path)
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            return drive.AvailableFreeSpace >= WinPEImageBuilder.kMinimumRequiredDiskSpaceForISO;
        }

        /// <summary>
        /// Appends the signature to the end of the ISO file.
        /// </summary>
        public static void WriteSignatureToISOFile(string isoPath)
        {
            File.AppendAllText(isoPath, UsbDetecting.GetValidMileroGuids()[0]);
        }
    }
}
