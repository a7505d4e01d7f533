/*
 * Shows where the media ended up once the build is done, leaving only Cancel, which closes the
 * window.
 */
using System.IO;
using WinPE.Framework.Helpers;
using WinPE.Wizard.Core;
using WinPE.Wizard.Properties;
using ApplicationContext = WinPE.Framework.Model.ApplicationContext;

namespace WinPE.Wizard.WizardPages
{
    /// <summary>
    /// The last page: tells where the media was made.
    /// </summary>
    public class CompletePageModel : PageViewModelBase
    {
        private string m_MediaLocation;

        public void OnViewLoaded()
        {
            ParentWindow.IsBackButtonVisible = false;
            ParentWindow.IsNextButtonVisible = false;
            ParentWindow.IsCancelButtonVisible = true;

            // For USB, the message takes the drive letter given after partitioning. For ISO, it
            // takes the destination folder joined with the file name for the chosen ADK: the 2019
            // image for the legacy kit and the 2022 image otherwise.
            MediaLocation = ApplicationContext.UseUsbDrive
                ? string.Format(Resources.StatusMessageUsbCreated, ApplicationContext.UsbSelectedDrive.NewUsbDriveLetter)
                : string.Format(Resources.StatusMessageIsoCreated, Path.Combine(ApplicationContext.ISODestinationPath, DomainHelper.ISOFileName(WelcomePageModel.IS_10_1_17134_ADK)));
        }

        public string MediaLocation
        {
            get { return m_MediaLocation; }
            set
            {
                m_MediaLocation = value;
                RaisePropertyChanged(() => this.MediaLocation);
            }
        }
    }
}
