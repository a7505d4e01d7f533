/*
 * Lets the user pick the output, either a USB drive found through WMI or a folder for the ISO
 * file, and writes every choice straight to ApplicationContext. UseUsbDrive and UseIsoFile are two
 * views of one flag, and each setter re-runs UpdateNextButton. The drive list is queried again on
 * every page load, and the previous choice is kept only if that disk is still attached.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WinPE.Framework.Helpers;
using WinPE.Wizard.Core;
using ApplicationContext = WinPE.Framework.Model.ApplicationContext;

namespace WinPE.Wizard.WizardPages
{
    /// <summary>
    /// Page where the media goes: a USB drive, or a folder that receives the ISO file.
    /// </summary>
    public class SelectDevicePageModel : PageViewModelBase
    {
        public SelectDevicePageModel()
        {
            UsbDrives = new ObservableCollection<UsbDetecting.UsbDriveInfo>();
            BrowseCommand = new DelegateCommand(ExecuteBrowseCommand);
        }

        public void OnViewLoaded()
        {
            ParentWindow.IsBackButtonVisible = true;
            ParentWindow.IsNextButtonVisible = true;
            ParentWindow.IsCancelButtonVisible = true;

            RefreshDrives();
        }

        public ObservableCollection<UsbDetecting.UsbDriveInfo> UsbDrives { get; }

        public ICommand BrowseCommand { get; }

        public bool UseUsbDrive
        {
            get { return ApplicationContext.UseUsbDrive; }
            set
            {
                ApplicationContext.UseUsbDrive = value;
                RaisePropertyChanged(() => this.UseUsbDrive);
                // Both sides of the flag are raised, so views bound to either one update together.
                RaisePropertyChanged(() => this.UseIsoFile);
                UpdateNextButton();
            }
        }

        public bool UseIsoFile
        {
            get { return !UseUsbDrive; }
            set { UseUsbDrive = !value; }
        }

        public UsbDetecting.UsbDriveInfo SelectedUsbDrive
        {
            get { return ApplicationContext.UsbSelectedDrive; }
            set
            {
                ApplicationContext.UsbSelectedDrive = value;
                RaisePropertyChanged(() => this.SelectedUsbDrive);
                UpdateNextButton();
            }
        }

        public string ISODestinationPath
        {
            get { return ApplicationContext.ISODestinationPath; }
            set
            {
                ApplicationContext.ISODestinationPath = value;
                RaisePropertyChanged(() => this.ISODestinationPath);
                UpdateNextButton();
            }
        }

        private void RefreshDrives()
        {
            // This is read before the list is cleared. The query returns new objects, so the old
            // choice is matched by DriveNumber and Caption; if that disk is gone, the selection
            // becomes null and Next is disabled for USB.
            var selected = SelectedUsbDrive;
            UsbDrives.Clear();
            foreach (var drive in UsbDetecting.GetUsbDrives())
            {
                UsbDrives.Add(drive);
            }

            // The chosen drive stays chosen while it is still attached.
            SelectedUsbDrive = UsbDrives.FirstOrDefault(drive => selected != null && drive.DriveNumber == selected.DriveNumber && drive.Caption == selected.Caption);
        }

        private void ExecuteBrowseCommand()
        {
            // The dialog opens at the current destination, or with no starting folder when none is
            // set.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = ISODestinationPath ?? string.Empty })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ISODestinationPath = dialog.SelectedPath;
                }
            }
        }

        private void UpdateNextButton()
        {
            // USB needs a selected drive; ISO needs only a non-empty path, which is not checked
            // for existence.
            ParentWindow.IsNextButtonEnabled = UseUsbDrive ? SelectedUsbDrive != null : !string.IsNullOrEmpty(ISODestinationPath);
        }
    }
}
