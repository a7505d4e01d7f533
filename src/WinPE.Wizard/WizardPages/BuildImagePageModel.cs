/*
 * Collects the build options on the wizard's shared ApplicationContext. The constructor gives the
 * context a fresh temporary folder path and an empty driver list, and the properties write the
 * user's choices straight through to it. Each change re-runs UpdateNextButton, so Next stays
 * enabled only while the temporary folder path is set and not yet on disk and, when an existing
 * image is to be modified, its path is given. Driver folders are kept in two lists in step:
 * DriverFolders for the view and ApplicationContext.DriverFolders for the build.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using WinPE.Wizard.Core;
using WinPE.Wizard.Properties;
using ApplicationContext = WinPE.Framework.Model.ApplicationContext;

namespace WinPE.Wizard.WizardPages
{
    /// <summary>
    /// Page for the build options: the temporary work folder, the driver folders to add and,
    /// optionally, an existing restore image to modify instead of building a new one.
    /// </summary>
    public class BuildImagePageModel : PageViewModelBase
    {
        private string m_SelectedDriverFolder;
        private bool m_ModifyExistingImage;
        private string m_ExistingImagePath;

        public BuildImagePageModel()
        {
            DriverFolders = new ObservableCollection<string>();
            ApplicationContext.DriverFolders = new List<string>();
            // The folder name is WinPE_ plus the first 8 hex digits of a new GUID, placed under
            // the user's temporary folder, so it is unlikely to exist already.
            ApplicationContext.TempFolderPath = Path.Combine(Path.GetTempPath(), "WinPE_" + Guid.NewGuid().ToString("N").Substring(0, 8));

            // Mount-DiskImage exists from Windows 8 (6.2) on; before that the ISO's files must
            // already be extracted to a folder.
            ApplicationContext.IsMountingISOSupported = Environment.OSVersion.Version >= new Version(6, 2);

            AddDriverFolderCommand = new DelegateCommand(ExecuteAddDriverFolderCommand);
            RemoveDriverFolderCommand = new DelegateCommand(ExecuteRemoveDriverFolderCommand, () => SelectedDriverFolder != null);
            BrowseExistingImageCommand = new DelegateCommand(ExecuteBrowseExistingImageCommand);
        }

        /// <summary>
        /// Runs each time the page is shown; Next's state is recomputed here because the window
        /// keeps whatever the previous page set.
        /// </summary>
        public void OnViewLoaded()
        {
            ParentWindow.IsBackButtonVisible = true;
            ParentWindow.IsNextButtonVisible = true;
            ParentWindow.IsCancelButtonVisible = true;

            // An existing image is modified into an ISO file only.
            if (ApplicationContext.UseUsbDrive)
            {
                // Going through the setter also clears ApplicationContext.ExistingImagePath, so a
                // USB build takes the new-image path.
                ModifyExistingImage = false;
            }
            // CanModifyExistingImage depends on the choice made on the device page, so it is
            // raised again here.
            RaisePropertyChanged(() => this.CanModifyExistingImage);
            UpdateNextButton();
        }

        public ObservableCollection<string> DriverFolders { get; }

        public ICommand AddDriverFolderCommand { get; }

        public ICommand RemoveDriverFolderCommand { get; }

        public ICommand BrowseExistingImageCommand { get; }

        public bool IsMountingISOSupported => ApplicationContext.IsMountingISOSupported;

        public bool CanModifyExistingImage => !ApplicationContext.UseUsbDrive;

        /// <summary>
        /// Must name a folder that does not exist yet; the build creates and removes it.
        /// </summary>
        public string TempFolderPath
        {
            get { return ApplicationContext.TempFolderPath; }
            set
            {
                ApplicationContext.TempFolderPath = value;
                RaisePropertyChanged(() => this.TempFolderPath);
                UpdateNextButton();
            }
        }

        public string SelectedDriverFolder
        {
            get { return m_SelectedDriverFolder; }
            set
            {
                m_SelectedDriverFolder = value;
                RaisePropertyChanged(() => this.SelectedDriverFolder);
            }
        }

        public bool ModifyExistingImage
        {
            get { return m_ModifyExistingImage; }
            set
            {
                m_ModifyExistingImage = value;
                RaisePropertyChanged(() => this.ModifyExistingImage);
                UpdateExistingImage();
            }
        }

        /// <summary>
        /// An .iso file where it can be mounted, else a folder that holds the ISO's files.
        /// </summary>
        public string ExistingImagePath
        {
            get { return m_ExistingImagePath; }
            set
            {
                m_ExistingImagePath = value;
                RaisePropertyChanged(() => this.ExistingImagePath);
                UpdateExistingImage();
            }
        }

        private void UpdateExistingImage()
        {
            // The path the user gave is kept even while the option is off; only the context value
            // is cleared, and it comes back when the option is turned on again.
            ApplicationContext.ExistingImagePath = ModifyExistingImage ? ExistingImagePath : null;
            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // For example, a temporary path that already exists disables Next, as does
            // ModifyExistingImage on with an empty ExistingImagePath; a whitespace-only temporary
            // path counts as none.
            ParentWindow.IsNextButtonEnabled = !string.IsNullOrWhiteSpace(TempFolderPath) && !Directory.Exists(TempFolderPath)
                && (!ModifyExistingImage || !string.IsNullOrEmpty(ExistingImagePath));
        }

        private void ExecuteAddDriverFolderCommand()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // A folder already in the list is skipped, so the same path is never added twice.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !DriverFolders.Contains(dialog.SelectedPath))
                {
                    DriverFolders.Add(dialog.SelectedPath);
                    ApplicationContext.DriverFolders.Add(dialog.SelectedPath);
                }
            }
        }

        private void ExecuteRemoveDriverFolderCommand()
        {
            // Both lists are updated so the build sees the same folders as the view;
            // RemoveDriverFolderCommand is enabled only while a folder is selected.
            ApplicationContext.DriverFolders.Remove(SelectedDriverFolder);
            DriverFolders.Remove(SelectedDriverFolder);
        }

        private void ExecuteBrowseExistingImageCommand()
        {
            if (IsMountingISOSupported)
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Resources.FileFilterIsoImage };
                // OpenFileDialog.ShowDialog returns a nullable bool, so comparing with true treats
                // both false and null as a cancel.
                if (dialog.ShowDialog() == true)
                {
                    ExistingImagePath = dialog.FileName;
                }
            }
            else
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ExistingImagePath = dialog.SelectedPath;
                    }
                }
            }
        }
    }
}
