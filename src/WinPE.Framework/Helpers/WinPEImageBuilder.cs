using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;

namespace WinPE.Framework.Helpers
{
    public class WinPEImageBuilder
    {
        /// <summary>
        /// Lower bound checked by the disk-space helpers before writing media: 300 * 1024 * 1024 =
        /// 314,572,800 bytes.
        /// </summary>
        public static readonly long kMinimumRequiredDiskSpaceForISO = 300 * 1024 * 1024; // 300mb

        /// <summary>
        /// Run first in each new shell so that copype, dism and MakeWinPEMedia resolve from the
        /// deployment kit; each CmdShell starts without that environment.
        /// </summary>
        private readonly string kADKEnvironmentScript = "\"{0}\\Deployment Tools\\DandISetEnv.bat\"";
        private readonly string kCopy64BitFilesCommand = "copype amd64 \"{0}\"";
        private readonly string kMountWinPEImageCommand = "dism /Mount-Image /ImageFile:\"{0}\\media\\sources\\boot.wim\" /index:1 /MountDir:\"{0}\\mount\"";
        private readonly string kWinPEDir = "\"{0}\\Windows Preinstallation Environment\\amd64\\WinPE_OCs\"";
        private readonly string kAddPackageCommand = "dism /image:\"{0}\\mount\" /add-package /packagepath:\"{1}.cab\"";
        /// <summary>
        /// Run from the WinPE_OCs folder set by the preceding cd, so the relative en-us path picks
        /// up the matching language pack for the package.
        /// </summary>
        private readonly string kAddPackageLanguageCommand = "dism /image:\"{0}\\mount\" /add-package /packagepath:\"en-us\\{1}_en-us.cab\"";
        /// <summary>
        /// Scratch space is in megabytes; 512 is the value passed to DISM.
        /// </summary>
        private readonly string kSetTempStorageCommand = "dism /Set-ScratchSpace:512 /Image:\"{0}\\mount\"";
        private readonly string kCopyDISMFolderToImageCommand = "xcopy \"{0}\\Deployment Tools\\amd64\\DISM\" \"{1}\\mount\\Windows\\System32\\Dism2\" /e /i /h";
        private readonly string kAddDriverCommand1 = "dism /Add-Driver /Image:\"{0}\\mount\" /Driver:\"{1}\" /Recurse";
        /// <summary>
        /// Keeps a second copy of the driver files inside the RestoreApp tree, apart from the
        /// drivers injected into the image.
        /// </summary>
        private readonly string kAddDriverCommand2 = "xcopy /y /s /i \"{1}\" \"{0}\\mount\\Windows\\System32\\RestoreApp\\MassStorageDriverRepository\\Custom\"";
        private readonly string kAddToolsCommand = "xcopy /y /s /i \"{0}\" \"{1}\\mount\\Windows\\System32\\RestoreApp\"";
        private readonly string kAddVcDllCommand = "xcopy /y \"{0}\" \"{1}\\mount\\Windows\\System32\\RestoreApp\"";  
        /// <summary>
        /// The first echo uses a single &gt; so any existing startnet.cmd is replaced; the later
        /// lines append with &gt;&gt;.
        /// </summary>
        private readonly string kCreateStartnetCmd1 = "echo @x:\\Windows\\System32\\RestoreApp\\RestoreApp.exe /HideConsole /Quit > \"{0}\\mount\\Windows\\System32\\startnet.cmd\"";
        private readonly string kCreateStartnetCmd2 = "echo wpeinit >> \"{0}\\mount\\Windows\\System32\\startnet.cmd\"";
        private readonly string kCreateStartnetCmd3 = "echo cd RestoreApp >> \"{0}\\mount\\Windows\\System32\\startnet.cmd\"";
        private readonly string kCreateStartnetCmd4 = "echo RestoreApp.exe /ShowConsole >> \"{0}\\mount\\Windows\\System32\\startnet.cmd\"";
        private readonly string kChangeLogosCommand1 = "copy /y \"{0}\\NewBrandFolder\\BootLogo.exe.mui\" \"{1}\\mount\\Windows\\System32\\Boot\\en-US\\winload.exe.mui\"";
        private readonly string kChangeLogosCommand2 = "copy /y \"{0}\\NewBrandFolder\\Desktop_New.bmp\"  \"{1}\\mount\\Windows\\System32\\winpe.bmp\"";
        private readonly string kUnmountAndCommitCommand = "dism /Unmount-Image /MountDir:\"{0}\\mount\" /commit";
        private readonly string kMakeISOImageCommand = "MakeWinPEMedia /iso \"{0}\" \"{1}\"";
        private readonly string kMakeUSBImageCommand = "MakeWinPEMedia /ufd /f \"{0}\" {1}:";
        /// <summary>
        /// /discard drops every change made to the mounted image so the folder can then be removed.
        /// </summary>
        private readonly string kCanceledOrFailedCleanupCommand1 = "dism /Unmount-Image /MountDir:\"{0}\\mount\" /discard";
        private readonly string kCanceledOrFailedCleanupCommand2 = "rmdir /s /q \"{0}\"";


        private readonly string m_ADKInstallPath;
        private readonly string m_TempFolderPath;
        private readonly string m_RestoreAppBinariesPath;
        private readonly List<string> m_DriverFolders;
        private readonly string m_ISODestinationPath;
        private string m_DriveLetter;
        private bool m_createdTempFolder;
        private bool m_isLegacyADK;

        /// <summary>
        /// Filled by SetBuildImageSteps; BuildImage builds an ISO step list when it is still null.
        /// </summary>
        public List<BuildImageStep> m_BuildSteps;

        /// <summary>
        /// Constructor for the Builder (ISO only). 
        /// </summary>
        /// <param name="adkInstallPath"> The path where the ADK is installed. </param>
        /// <param name="tempFolderPath"> The desired path for the temporary folder. </param>
        /// <param name="driverFolders"> List of folders to search for drivers to inject into the image. </param>
        /// <param name="isoDestinationPath"> The destination path for the created ISO. </param>
        /// <param name="restoreAppBinariesPath"> Path to the RestoreApp folder to copy into the image. </param>
        /// <param name="isLegacyADK"> ADK is legacy W10-2021 </param>
        public WinPEImageBuilder(string adkInstallPath, string tempFolderPath, List<string> driverFolders, string isoDestinationPath, string restoreAppBinariesPath, bool isLegacyADK)
        {
            m_ISODestinationPath = isoDestinationPath;
            m_TempFolderPath = tempFolderPath;
            m_DriverFolders = driverFolders;
            m_ADKInstallPath = adkInstallPath;
            m_RestoreAppBinariesPath = restoreAppBinariesPath;
            m_isLegacyADK = isLegacyADK;
        }

        public enum ImageType
        {
            USB,
            ISO,
        }

        /// <summary>
        /// Creates a list of build steps based on the inputs provided to WinPEImageBuilder.
        /// </summary>
        /// <param name="type"> Output type (USB or ISO). </param>
        /// <returns> Returns true if successful, false otherwise. </returns>
        public bool SetBuildImageSteps(ImageType type)
        {
            try
            {
                if (type == ImageType.USB)
                {
                    // The USB list starts with the partition step because it picks the drive
                    // letter that CreateUSBImage and WriteSignatureToUSB read later.
                    m_BuildSteps = new List<BuildImageStep>
                    {
                        new BuildImageStep(Properties.Resources.BuildStepPreparingFlash, () => CleanupUSB(Model.ApplicationContext.UsbSelectedDrive, (string value) => Model.ApplicationContext.UsbSelectedDrive.NewUsbDriveLetter = value, Model.ApplicationContext.UsbSelectedDrive.Size)),
                    };

                }
                else
                {
                    m_BuildSteps = new List<BuildImageStep>();
                }

                // Order matters: packages, drivers and files can only be added between MountImage
                // and UnmountAndCommit, and media can only be made after the commit.
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepCopyingWinPEFiles, () => CopyWinPEFiles()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepMountingImage, () => MountImage()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingWSH, () => AddPackage("WinPE-Scripting")));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingWMI, () => AddPackage("WinPE-WMI")));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingDot3Svc, () => AddPackage("WinPE-Dot3Svc")));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepSettingTempStorage, () => SetTempStorage()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepCopyingDISM, () => CopyDISMFolder()));
                // Writes the configuration into the RestoreApp binaries folder, so it must run
                // before AddTools copies that folder into the image.
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingRestoreConfiguration, () => AddRestoreConfiguration()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingTools, () => AddTools()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingTools, () => AddVcDll()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepAddingDrivers, () => AddDrivers()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepCreatingStartCmd, () => CreateStartnetCmd()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepChangingLogos, () => ChangeBootAndDesktopLogos()));
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepUnmountingAndCommitting, () => UnmountAndCommit()));
                if (type == ImageType.USB)
                {
                    m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepCreatingUSB, () => CreateUSBImage()));
                    m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepPreparingFlash, () => WriteSignatureToUSB()));
                }
                else
                {
                    m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepCreatingISO, () => CreateISOImage()));
                    m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepWritingSignature, () => WriteSignatureToISOFile()));
                }
                // Cleanup runs only when every earlier step succeeded; after a failure the caller
                // must use CleanupAfterCanceledOrFailed.
                m_BuildSteps.Add(new BuildImageStep(Properties.Resources.BuildStepCleaningTemp, () => CleanupTempFolder()));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        

        /// <summary>
        /// Use the given build steps to build the ISO image.
        /// </summary>
        /// <returns> Returns true if successful, false otherwise (and the program should cleanup). </returns>
        public bool BuildImage()
        {
            bool success = true;
            if (m_BuildSteps == null)
            {
                success = SetBuildImageSteps(ImageType.ISO);
            }

            // run each build step
            if (success)
            {
                // Stops at the first step with a nonzero exit code and leaves the temp folder and
                // mount in place for cleanup.
                foreach (var buildStep in m_BuildSteps)
                {
                    Console.Out.WriteLine(buildStep.Description);
                    var result = buildStep.Action();
                    if (result.ExitCode != 0)
                    {
                        Console.Out.WriteLine("Exit code: " + result.ExitCode);
                        Console.Out.WriteLine("Error: " + result.Errors);
                        Console.Out.WriteLine("Output: " + result.Output);
                        return false;
                    }

                    Console.Out.WriteLine("OK");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls copype to create a folder with files for a 64-bit WinPE image.
        /// </summary>
        /// <returns> Self-explanatory. </returns>
        public CmdResult CopyWinPEFiles()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            // Rejects an existing folder, and returns before m_createdTempFolder is set, so
            // failure cleanup never deletes a folder this builder did not create.
            if (Directory.Exists(m_TempFolderPath))
            {
                return new CmdResult(1, "", "Directory already exists. Please specify a temporary directory path that does not yet exist");
            }
            cmdShell.ExecuteCommand(string.Format(kCopy64BitFilesCommand, m_TempFolderPath));

            // Set even if copype failed, so failure cleanup still tries to unmount and remove the
            // folder.
            m_createdTempFolder = true;
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Mounts the WinPE image into a mount folder within the working directory.
        /// </summary>
        public CmdResult MountImage()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            cmdShell.ExecuteCommand(string.Format(kMountWinPEImageCommand, m_TempFolderPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Adds a package/component to the mounted WinPE image.
        /// </summary>
        public CmdResult AddPackage(string package_name)
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            // The kWinPEDir format already adds quotes, so the cd target is quoted only once.
            cmdShell.ExecuteCommand(string.Format("cd /d {0}", string.Format(kWinPEDir, m_ADKInstallPath)));
            cmdShell.ExecuteCommand(string.Format(kAddPackageCommand, m_TempFolderPath, package_name));
            cmdShell.ExecuteCommand(string.Format(kAddPackageLanguageCommand, m_TempFolderPath, package_name));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Sets the temporary storage space for the WinPE operating system.
        /// </summary>
        public CmdResult SetTempStorage()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            cmdShell.ExecuteCommand(string.Format(kSetTempStorageCommand, m_TempFolderPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Copies the DISM folder containing its tools into the WinPE image.
        /// </summary>
        public CmdResult CopyDISMFolder()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            cmdShell.ExecuteCommand(string.Format(kCopyDISMFolderToImageCommand, m_ADKInstallPath, m_TempFolderPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Copies the RestoreApp tools into the WinPE image.
        /// </summary>
        public CmdResult AddTools()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kAddToolsCommand, m_RestoreAppBinariesPath, m_TempFolderPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Copies VC++ DLL into the WinPE image.
        /// </summary>
        public CmdResult AddVcDll()
        {
            var cmdShell = new CmdShell();
            var files = new List<string>
            {
                // Visual C++ 2022
                "vcruntime140_1.dll",
                "vcruntime140.dll",
                "vccorlib140.dll",
                "msvcp140_codecvt_ids.dll",
                "msvcp140_atomic_wait.dll",
                "msvcp140_2.dll",
                "msvcp140_1.dll",
                "msvcp140.dll",
                "concrt140.dll",
                "mfcm140u.dll",
                "mfcm140.dll",
                "mfc140u.dll",
                "mfc140.dll",
            };
            // The runtime DLLs are taken from the building machine's system folder; a missing file
            // makes xcopy fail and the step report failure.
            var sysDir = Environment.SystemDirectory;
            foreach (var file in files)
            {
                var path = Path.Combine(sysDir, file);
                cmdShell.ExecuteCommand(string.Format(kAddVcDllCommand, path, m_TempFolderPath));
            }
            return cmdShell.GetResult();
        }


        /// <summary>
        /// Adds mass storage drivers to the image.
        /// </summary>
        public CmdResult AddDrivers()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));

            // A null list adds no drivers and the step still succeeds.
            if (m_DriverFolders != null)
            {
                foreach (var driverFolder in m_DriverFolders)
                {
                    // Trailing backslashes are removed because a backslash right before the
                    // closing quote would escape it on the command line.
                    var normalizedDriverPath = driverFolder.TrimEnd('\\');
                    cmdShell.ExecuteCommand(string.Format(kAddDriverCommand1, m_TempFolderPath, normalizedDriverPath));
                    cmdShell.ExecuteCommand(string.Format(kAddDriverCommand2, m_TempFolderPath, normalizedDriverPath));
                }
            }
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Creates the restore configuration file.
        /// </summary>
        public CmdResult AddRestoreConfiguration()
        {
            var restoreConfiguration = new RestoreConfiguration();
            // The legacy kit and the current kit target different sets of operating systems.
            if (m_isLegacyADK)
            {
                restoreConfiguration.SupportedOs = new SupportedOs() { OsList = new List<string>() { "Server 2019", "Server 2016", "Server 2012", "Win 10" } };
            }
            else
            {
                restoreConfiguration.SupportedOs = new SupportedOs() { OsList = new List<string>() { "Server 2025", "Server 2022", "Win 11" } };
            }
            
            var filePath = Path.Combine(m_RestoreAppBinariesPath, "restore-configuration.xml");
                var serializer = new XmlSerializer(typeof(RestoreConfiguration));
            // FileMode.Create overwrites any configuration left from an earlier build.
            using (var filestream = new FileStream(filePath, FileMode.Create))
            {
                serializer.Serialize(filestream, restoreConfiguration);
            }

            return new CmdResult(0, string.Empty, string.Empty);
        }

        /// <summary>
        /// Creates the startnet.cmd file that will be used in index 1 of the WinPE image.
        /// </summary>
        public CmdResult CreateStartnetCmd()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kCreateStartnetCmd1, m_TempFolderPath));
            cmdShell.ExecuteCommand(string.Format(kCreateStartnetCmd2, m_TempFolderPath));
            cmdShell.ExecuteCommand(string.Format(kCreateStartnetCmd3, m_TempFolderPath));
            cmdShell.ExecuteCommand(string.Format(kCreateStartnetCmd4, m_TempFolderPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Change the boot and desktop logos to the images provided.
        /// </summary>
        public CmdResult ChangeBootAndDesktopLogos()
        {
            // take ownership of the boot logo file and grant full control before replacing it
            var cmdShell = new CmdShell();
            // The boot logo file inside the mounted image belongs to the system, so copy /y cannot
            // replace it until ownership and full control are given to the current user.
            var winloadFilePath = Path.Combine(m_TempFolderPath, "mount\\Windows\\System32\\Boot\\en-US\\winload.exe.mui");
            cmdShell.ExecuteCommand(string.Format("takeown /f \"{0}\"", winloadFilePath));
            var result = cmdShell.GetResult();
            // Stops before changing the ACL if takeown failed.
            if (result.ExitCode != 0)
            {
                return result;
            }

            var fileSecurity = File.GetAccessControl(winloadFilePath);
            var currentUser = WindowsIdentity.GetCurrent();
            fileSecurity.AddAccessRule(new FileSystemAccessRule(currentUser.Name, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(winloadFilePath, fileSecurity);

            // copy the new logos into the image
            var cmdShell2 = new CmdShell();
            cmdShell2.ExecuteCommand(string.Format(kChangeLogosCommand1, m_RestoreAppBinariesPath, m_TempFolderPath));
            cmdShell2.ExecuteCommand(string.Format(kChangeLogosCommand2, m_RestoreAppBinariesPath, m_TempFolderPath));

            return cmdShell2.GetResult();
        }

        /// <summary>
        /// Unmounts the WinPE image and commits the changes.
        /// </summary>
        public CmdResult UnmountAndCommit()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            cmdShell.ExecuteCommand(string.Format(kUnmountAndCommitCommand, m_TempFolderPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Creates the ISO image from the WinPE image.
        /// </summary>
        public CmdResult CreateISOImage()
        {
            // create the destination directory if needed
            if (!Directory.Exists(m_ISODestinationPath))
            {
                Directory.CreateDirectory(m_ISODestinationPath);
            }

            // check that there's enough disk space to create the ISO file
            if (!DomainHelper.DriveHasSufficientDiskSpace(m_ISODestinationPath))
            {
                var destinationDriveName = Path.GetPathRoot(m_ISODestinationPath);
                return new CmdResult(-1, string.Empty, string.Format(Properties.Resources.ErrorMessageInsufficientDiskSpace, destinationDriveName));
            }

            // The file name depends on the kit kind, so the signature step must use the same flag
            // to find this file. A bare drive such as "D:" gets its backslash, as in that step.
            var destination = m_ISODestinationPath;
            if (m_ISODestinationPath.Length == 2 && m_ISODestinationPath[1] == ':')
            {
                destination += '\\';
            }
            var isoDestinationPath = Path.Combine(destination, DomainHelper.ISOFileName(m_isLegacyADK)); 

            // Deleted first so MakeWinPEMedia does not fail on an existing file.
            if (File.Exists(isoDestinationPath))
            {
                File.Delete(isoDestinationPath);
            }

            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            cmdShell.ExecuteCommand(string.Format(kMakeISOImageCommand, m_TempFolderPath, isoDestinationPath));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Creates the USB image from the WinPE image.
        /// </summary>
        public CmdResult CreateUSBImage()
        {
            // m_DriveLetter is set only by CleanupUSB, so this step requires the USB preparation
            // step to have run first.
            var driveRoot = m_DriveLetter + ":";
            if (!Directory.Exists(driveRoot))
            {
                return new CmdResult(-1, string.Empty, string.Format(Properties.Resources.ErrorMessageDriveWasNotFound, driveRoot));
            }

            // check that there's enough disk space to format
            if (!DomainHelper.DriveHasSufficientDiskSpace(driveRoot))
            {
                return new CmdResult(-1, string.Empty, string.Format(Properties.Resources.ErrorMessageInsufficientDiskSpace, driveRoot));
            }

            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            // /ufd /f formats the target drive without asking.
            cmdShell.ExecuteCommand(string.Format(kMakeUSBImageCommand, m_TempFolderPath, m_DriveLetter));
            return cmdShell.GetResult();
        }

        /// <summary>
        /// Writes the digital signature to the ISO.
        /// </summary>
        public CmdResult WriteSignatureToISOFile()
        {
            var destination = m_ISODestinationPath;
            // A bare drive such as "D:" would combine to "D:name", which is relative to that
            // drive's current folder; adding the backslash gives "D:\name".
            if (m_ISODestinationPath.Length == 2 && m_ISODestinationPath[1] == ':')
            {
                destination += '\\';
            }
            var isoDestinationPath = Path.Combine(destination, DomainHelper.ISOFileName(m_isLegacyADK));
            DomainHelper.WriteSignatureToISOFile(isoDestinationPath);
            return new CmdResult(0, string.Empty, string.Empty);
        }

        /// <summary>
        /// Writes the digital signature to the USB drive.
        /// </summary>
        public CmdResult WriteSignatureToUSB()
        {
            // Make a valid digital signature for the Reimage USB drive
            File.WriteAllText($"{m_DriveLetter}:\\{UsbDetecting.GetValidMileroGuids()[0]}.milero", "");
            return new CmdResult(0, string.Empty, string.Empty);
        }

        /// <summary>
        /// Deletes the temporary folder.
        /// </summary>
        public CmdResult CleanupTempFolder()
        {
            Directory.Delete(m_TempFolderPath, true);
            return new CmdResult(0, string.Empty, string.Empty);
        }

        /// <summary>
        /// Cleans up the source WIM image if the building application failed either by cancellation or due to an error.
        /// </summary>
        public void CleanupAfterCanceledOrFailed()
        {
            var cmdShell = new CmdShell();
            // first unmount the boot.WIM
            cmdShell.ExecuteCommand(string.Format(kADKEnvironmentScript, m_ADKInstallPath));
            // Unmount and delete only when this builder created the temp folder.
            if (m_createdTempFolder)
            {
                cmdShell.ExecuteCommand(string.Format(kCanceledOrFailedCleanupCommand1, m_TempFolderPath));
                // delete the temp folder
                cmdShell.ExecuteCommand(string.Format(kCanceledOrFailedCleanupCommand2, m_TempFolderPath));
            }
            // Errors are ignored; cleanup is best effort.
            cmdShell.GetResult();
        }

        /// <summary>
        /// Cleans the USB.
        /// </summary>
        public CmdResult CleanupUSB(UsbDetecting.UsbDriveInfo driveInfo, Action<string> newDriveLetter, ulong driveSizeInBytes)
        {
            if (!UsbDetecting.IsDriveAccessible(driveInfo))
            {
                return new CmdResult(-1, string.Empty, string.Format(Properties.Resources.ErrorMessageDriveWasNotFound, driveInfo.Caption));
            }

            var diskpartHelper = new DiskpartHelper();
            // The letter is chosen before diskpart runs and reported back through the callback so
            // the caller knows the new drive letter.
            m_DriveLetter = FindFreeDriveLetter();
            newDriveLetter(m_DriveLetter);

            return diskpartHelper.PrepareUSB(driveInfo.DriveNumber, m_DriveLetter, ConvertBytesToMegabytes(driveSizeInBytes));
        }

        private string FindFreeDriveLetter()
        {
            // A and B are left out and never chosen.
            var allLetters = "CDEFGHIJKLMNOPQRSTUVWXYZ";

            // Drive names look like "C:\", so the first character is the letter.
            var usedLetters = DriveInfo.GetDrives().Select(drive => drive.Name.First()); // only the first letter

            // First throws when every letter from C to Z is in use.
            return allLetters.Except(usedLetters).First().ToString();
        }

        private int ConvertBytesToMegabytes(ulong sizeInBytes)
        {
            // Rounds to the nearest megabyte, for example 16,008,609,792 bytes gives 15,267 MB;
            // sizes above int.MaxValue MB overflow.
            return Convert.ToInt32(Convert.ToDouble(sizeInBytes) / 1024 / 1024);
        }
    }
}
