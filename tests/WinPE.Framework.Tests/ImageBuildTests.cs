/*
 * Drives WinPEImageBuilder and WinPEImageModifier through their steps and checks the boot.wim, the
 * signed ISO and the restore configuration they produce. The builder's steps come from
 * SetBuildImageSteps and run in list order. The modifier's steps are called one by one: copy,
 * extract, mount, set temp storage, add drivers, unmount and commit, then create the ISO, sign it
 * and clean up. The image is read with tar through TestEnvironment.Run, so its entries and files
 * can be checked without mounting. Every folder comes from NewTempPath or NewFolderWith, and
 * Dispose removes them after each test, so no two tests share a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using WinPE.Framework.Helpers;
using WinPE.Framework.Properties;
using Xunit;

namespace WinPE.Framework.Tests
{
    /// <summary>
    /// Builds and modifies images with the stand-ins of stubs/ (cmd.exe, copype, dism, xcopy,
    /// MakeWinPEMedia and the ADK), which the test command puts first on PATH.
    /// </summary>
    public class ImageBuildTests : IDisposable
    {
        /// <summary>
        /// Prefix of System32 entries as tar lists them, relative to the image root.
        /// </summary>
        private const string kSystem32 = "./Windows/System32/";

        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards, so the temp
            // folders of every test are deleted even when an assertion fails.
            TestEnvironment.DeleteTempPaths();
        }

        private static string ListImage(string tempFolderPath)
        {
            // Builder and modifier both leave the image at media\sources\boot.wim under the temp
            // folder. tar -tf prints one entry per line, and callers search that text with
            // Assert.Contains.
            var result = TestEnvironment.Run($"tar -tf \"{tempFolderPath}\\media\\sources\\boot.wim\"");
            Assert.Equal(0, result.ExitCode);
            return result.Output;
        }

        /// <summary>
        /// A folder of an ISO's files whose sources\boot.wim holds the given file.
        /// </summary>
        private static string NewSourceFolderWithImageOf(string fileInImage)
        {
            var imageTree = TestEnvironment.NewFolderWith(fileInImage);
            // The readme makes the sources folder exist, because tar -cf does not create the
            // parent folder of the archive it writes.
            var sourceFolder = TestEnvironment.NewFolderWith(@"sources/readme.txt");
            // Archiving "." from imageTree with -C stores entries as "./Windows/...", which
            // matches kSystem32.
            Assert.Equal(0, TestEnvironment.Run($"tar -cf \"{sourceFolder}\\sources\\boot.wim\" -C \"{imageTree}\" .").ExitCode);
            return sourceFolder;
        }

        private static void AssertIsSignedIso(string isoPath)
        {
            var bytes = File.ReadAllBytes(isoPath);
            var signature = UsbDetecting.GetValidMileroGuids()[0];
            // 0x8001 is where the ISO 9660 volume descriptor identifier starts: sector 16 of 2048
            // bytes is 0x8000, and one type byte comes first.
            Assert.Equal("CD001", Encoding.ASCII.GetString(bytes, 0x8001, 5));
            // The signing step must leave the first valid GUID string as the file's final bytes.
            Assert.Equal(signature, Encoding.ASCII.GetString(bytes, bytes.Length - signature.Length, signature.Length));
        }

        private static List<string> ReadOsList(string restoreAppPath)
        {
            using (var stream = File.OpenRead(Path.Combine(restoreAppPath, "restore-configuration.xml")))
            {
                // Returns SupportedOs.OsList in file order, so the tests compare the order as well
                // as the names.
                return ((RestoreConfiguration)new XmlSerializer(typeof(RestoreConfiguration)).Deserialize(stream)).SupportedOs.OsList;
            }
        }

        [Fact]
        public void NewImageIsBuiltIntoASignedIsoByTheIsoSteps()
        {
            var tempFolderPath = TestEnvironment.NewTempPath();
            var isoDestinationPath = TestEnvironment.NewTempPath();
            var restoreAppPath = TestEnvironment.NewFolderWith("RestoreApp.exe");
            var driverFolder = TestEnvironment.NewFolderWith(@"storage/disk.inf", @"storage/disk.sys");
            var builder = new WinPEImageBuilder(TestEnvironment.AdkPath, tempFolderPath, new List<string> { driverFolder + "\\" }, isoDestinationPath, restoreAppPath, false);

            // Fills m_BuildSteps for an ISO build; the first step copies the WinPE files and the
            // last cleans the temp folder.
            Assert.True(builder.SetBuildImageSteps(WinPEImageBuilder.ImageType.ISO));
            var steps = builder.m_BuildSteps;
            Assert.Equal(Resources.BuildStepCopyingWinPEFiles, steps.First().Description);
            Assert.Equal(Resources.BuildStepCleaningTemp, steps.Last().Description);

            // AddVcDll (the second "adding tools" step) needs Windows' System32, and
            // ChangeBootAndDesktopLogos needs Windows file ACLs.
            var notRunHere = new[] { steps.FindLastIndex(step => step.Description == Resources.BuildStepAddingTools), steps.FindIndex(step => step.Description == Resources.BuildStepChangingLogos) };
            for (var i = 0; i < steps.Count - 1; i++)
            {
                if (!notRunHere.Contains(i))
                {
                    var result = steps[i].Action();
                    // The message names the failing step and carries its errors.
                    Assert.True(result.ExitCode == 0, steps[i].Description + " " + result.Errors);
                }
            }

            var image = ListImage(tempFolderPath);
            // Each optional package must be present as its neutral cab and its en-us language cab.
            foreach (var package in new[] { "WinPE-Scripting", "WinPE-WMI", "WinPE-Dot3Svc" })
            {
                Assert.Contains($"./Windows/servicing/Packages/{package}.cab", image);
                Assert.Contains($"./Windows/servicing/Packages/{package}_en-us.cab", image);
            }
            // The .inf is injected into the driver store, and a copy of the driver folder also
            // goes under RestoreApp's Custom repository.
            Assert.Contains(kSystem32 + "DriverStore/FileRepository/disk.inf", image);
            Assert.Contains(kSystem32 + "RestoreApp/MassStorageDriverRepository/Custom/storage/disk.sys", image);
            Assert.Contains(kSystem32 + "RestoreApp/RestoreApp.exe", image);
            Assert.Contains(kSystem32 + "RestoreApp/restore-configuration.xml", image);
            Assert.Contains(kSystem32 + "Dism2/dism.exe", image);

            // tar -xO writes the extracted startnet.cmd to standard output instead of to disk.
            var startnet = TestEnvironment.Run($"tar -xOf \"{tempFolderPath}\\media\\sources\\boot.wim\" {kSystem32}startnet.cmd").Output;
            Assert.StartsWith("@x:", startnet);
            Assert.Contains("wpeinit", startnet);
            Assert.Contains("RestoreApp.exe /ShowConsole", startnet);

            AssertIsSignedIso(Path.Combine(isoDestinationPath, DomainHelper.ISOFileName(false)));
            // The configuration written for the current kit lists three systems, newest first.
            Assert.Equal(new[] { "Server 2025", "Server 2022", "Win 11" }, ReadOsList(restoreAppPath));

            // The cleaning step removes the whole temp folder, not just its contents.
            Assert.Equal(0, steps.Last().Action().ExitCode);
            Assert.False(Directory.Exists(tempFolderPath));

            // The legacy kit's image restores the older systems.
            new WinPEImageBuilder(TestEnvironment.AdkPath, tempFolderPath, null, isoDestinationPath, restoreAppPath, true).AddRestoreConfiguration();
            // The second builder, created with true as its last argument and no driver list,
            // overwrites the same restore-configuration.xml, so exactly these four older systems
            // replace the previous list.
            Assert.Equal(new[] { "Server 2019", "Server 2016", "Server 2012", "Win 10" }, ReadOsList(restoreAppPath));
        }

        [Fact]
        public void ExistingImageFolderIsModifiedIntoANewIsoWithTheDrivers()
        {
            // The source image already holds RestoreApp.exe, which MountImage requires; the
            // refusal test checks the case where it is absent.
            var sourceFolder = NewSourceFolderWithImageOf(@"Windows/System32/RestoreApp/RestoreApp.exe");
            var tempFolderPath = TestEnvironment.NewTempPath();
            var isoDestinationPath = TestEnvironment.NewTempPath();
            var driverFolder = TestEnvironment.NewFolderWith(@"net/nic.inf");
            var modifier = new WinPEImageModifier(TestEnvironment.AdkPath, sourceFolder, tempFolderPath, new List<string> { driverFolder }, isoDestinationPath, false, true);

            Assert.Equal(0, modifier.CopyWinPEFiles().ExitCode);
            Assert.Equal(0, modifier.ExtractWim().ExitCode);
            // Mounting fails unless the extracted image holds RestoreApp.exe.
            Assert.Equal(0, modifier.MountImage().ExitCode);
            Assert.Equal(0, modifier.SetTempStorage().ExitCode);
            Assert.Equal(0, modifier.AddDrivers().ExitCode);
            Assert.Equal(0, modifier.UnmountAndCommit().ExitCode);

            var image = ListImage(tempFolderPath);
            Assert.Contains(kSystem32 + "RestoreApp/RestoreApp.exe", image);
            // Finding both the original file and the new driver shows that the commit kept the
            // existing content and added the drivers.
            Assert.Contains(kSystem32 + "DriverStore/FileRepository/nic.inf", image);

            // The ISO can be built only after the image has been unmounted and committed into
            // media.
            Assert.Equal(0, modifier.CreateISOImage().ExitCode);
            Assert.Equal(0, modifier.WriteSignatureToISOFile().ExitCode);
            Assert.Equal(0, modifier.CleanupTempFolder().ExitCode);
            // This ISO file name is chosen by the flag true passed to ISOFileName, where the
            // builder test passes false.
            AssertIsSignedIso(Path.Combine(isoDestinationPath, DomainHelper.ISOFileName(true)));
            Assert.False(Directory.Exists(tempFolderPath));
        }

        [Fact]
        public void ImageWithoutRestoreAppIsRefusedAndCleanupUnmountsAndRemovesTheTempFolder()
        {
            // Only cmd.exe is in this image, so it is not a restore image.
            var sourceFolder = NewSourceFolderWithImageOf(@"Windows/System32/cmd.exe");
            var tempFolderPath = TestEnvironment.NewTempPath();
            var modifier = new WinPEImageModifier(TestEnvironment.AdkPath, sourceFolder, tempFolderPath, null, TestEnvironment.NewTempPath(), false, false);
            // Results are ignored here; only MountImage's refusal is checked.
            modifier.CopyWinPEFiles();
            modifier.ExtractWim();

            var result = modifier.MountImage();

            Assert.Equal(-1, result.ExitCode);
            Assert.Equal(Resources.ErrorMessageNotAValidRestoreImage, result.Errors);
            // The refusal comes after mounting, so the image is still mounted and the cleanup has
            // to unmount it.
            Assert.True(File.Exists(Path.Combine(tempFolderPath, @"mount/Windows/System32/cmd.exe")));

            // Must unmount the image and then delete the temp folder, even though the build never
            // got past mounting.
            modifier.CleanupAfterCanceledOrFailed();

            Assert.False(Directory.Exists(tempFolderPath));
            Assert.False(File.Exists(tempFolderPath + "/mount.dism-image"));
        }

        [Fact]
        public void ExistingTempFolderIsRefusedAndLeftAloneByTheCleanup()
        {
            // The temp folder already exists and contains a file.
            var tempFolderPath = TestEnvironment.NewFolderWith("keep.txt");
            var builder = new WinPEImageBuilder(TestEnvironment.AdkPath, tempFolderPath, null, TestEnvironment.NewTempPath(), TestEnvironment.NewTempPath(), false);

            var result = builder.CopyWinPEFiles();
            builder.CleanupAfterCanceledOrFailed();

            // CopyWinPEFiles refuses a temp folder that already exists, with exit code 1.
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("already exists", result.Errors);
            // The cleanup after this failure must not delete a folder the build did not create.
            Assert.True(File.Exists(Path.Combine(tempFolderPath, "keep.txt")));
        }
    }
}
