using System;
using System.Collections.Generic;
using System.IO;

namespace WinPE.Framework.Helpers
{
    /// <summary>
    /// Modifies an existing restore image: takes boot.wim from a source ISO or folder, adds
    /// drivers, and builds a new ISO by reusing the builder's steps.
    /// </summary>
    public class WinPEImageModifier
    {
        private readonly WinPEImageBuilder m_builder;
        private readonly string m_SourceImagePath;
        private readonly string m_TempFolderPath;
        private string m_ADKInstallPath;
        private readonly bool m_isMountingISOSupported;
        
        public WinPEImageModifier(string adkInstallPath, string sourceImagePath, string tempFolderPath, List<string> driverFolders, string isoDestinationPath, bool isMountingISOSupported, bool isLegacyADK)
        {
            this.m_SourceImagePath = sourceImagePath;
            this.m_TempFolderPath = tempFolderPath;
            this.m_isMountingISOSupported = isMountingISOSupported;
            m_ADKInstallPath = adkInstallPath;
            // RestoreApp binaries path is empty because only the shared steps that never read it
            // are used here.
            this.m_builder = new WinPEImageBuilder(adkInstallPath, tempFolderPath, driverFolders, isoDestinationPath, "", isLegacyADK );
        }

        /// <summary>
        /// Calls copype to create a folder with files for a 64-bit WinPE image.
        /// </summary>
        /// <returns> Self-explanatory. </returns>
        public CmdResult CopyWinPEFiles()
        {
            return m_builder.CopyWinPEFiles();
        }

        /// <summary>
        /// Extracts the WIM from the ISO and places it in the temp folder.
        /// </summary>
        public CmdResult ExtractWim()
        {
            // remove any old boot.wim in case of failure
            var modifiedSourcePath = Path.Combine(m_TempFolderPath, @"media\sources\boot.wim");
            File.Delete(modifiedSourcePath);

            // open the ISO and get a copy of the WIM file
            if (!m_isMountingISOSupported)
            {
                    // Without ISO mounting, the source path is taken as a folder that holds the
                    // extracted ISO contents.
                    File.Copy(Path.Combine(m_SourceImagePath, @"sources\boot.wim"), modifiedSourcePath);
            }
            else
            {
                var psShell = new PSShell();
                // Single quotes are doubled so the path stays one PowerShell string literal.
                psShell.ExecuteCommand(string.Format(@"$vol = Mount-DiskImage '{0}' -PassThru | Get-Volume", m_SourceImagePath.Replace("'", "''")));

                psShell.ExecuteCommand("$vol.DriveLetter");
                var result = psShell.GetResult();
                if (result.ExitCode != 0)
                {
                    return result;
                }
                // Output is used directly as the drive letter, so it must hold only that letter.
                var newDrive = result.Output;
                try
                {
                    File.Copy(string.Format(@"{0}:\sources\boot.wim", newDrive), modifiedSourcePath);
                }
                finally
                {
                    // unmount the ISO, also when the copy failed
                    var psShell2 = new PSShell();
                    psShell2.ExecuteCommand(string.Format(@"Dismount-DiskImage -ImagePath '{0}'", m_SourceImagePath.Replace("'", "''")));
                    result = psShell2.GetResult();
                }
                if (result.ExitCode != 0)
                {
                    return result;
                }
            }

            // ensure that the file can be writable later for injecting drivers
            var bootWimFileInfo = new FileInfo(modifiedSourcePath);
            // Files copied from an ISO keep the read-only attribute, which would block DISM from
            // committing changes.
            bootWimFileInfo.IsReadOnly = false;
            bootWimFileInfo.Refresh();

            return new CmdResult(0, string.Empty, string.Empty);
        }

        /// <summary>
        /// Mounts the WinPE image into a mount folder within the working directory.
        /// </summary>
        public CmdResult MountImage()
        {
            var result = m_builder.MountImage();
            if (result.ExitCode != 0)
            {
                return result;
            }

            // Check the mounted WIM for the RestoreApp folder to see if it is an eligible WIM
            var restoreAppPath = Path.Combine(m_TempFolderPath, @"mount\Windows\System32\RestoreApp");
            if (!Directory.Exists(restoreAppPath))
            {
                return new CmdResult(-1, string.Empty, Properties.Resources.ErrorMessageNotAValidRestoreImage);
            }

            return result;
        }

        /// <summary>
        /// Sets the temporary storage space for the WinPE operating system.
        /// </summary>
        public CmdResult SetTempStorage()
        {
            return m_builder.SetTempStorage();
        }

        /// <summary>
        /// Adds mass storage drivers to the image.
        /// </summary>
        public CmdResult AddDrivers()
        {
            return m_builder.AddDrivers();
        }

        /// <summary>
        /// Unmounts the WinPE image and commits the changes.
        /// </summary>
        public CmdResult UnmountAndCommit()
        {
            return m_builder.UnmountAndCommit();
        }

        /// <summary>
        /// Creates the ISO image from the WinPE image.
        /// </summary>
        public CmdResult CreateISOImage()
        {
            return m_builder.CreateISOImage();
        }

        /// <summary>
        /// Writes the digital signature to the ISO.
        /// </summary>
        public CmdResult WriteSignatureToISOFile()
        {
            return m_builder.WriteSignatureToISOFile();
        }

        /// <summary>
        /// Deletes the temporary folder.
        /// </summary>
        public CmdResult CleanupTempFolder()
        {
            return m_builder.CleanupTempFolder();
        }

        /// <summary>
        /// Cleans up the source WIM image if the building application failed either by cancellation or due to an error.
        /// </summary>
        public void CleanupAfterCanceledOrFailed()
        {
            m_builder.CleanupAfterCanceledOrFailed();
        }
    }
}
