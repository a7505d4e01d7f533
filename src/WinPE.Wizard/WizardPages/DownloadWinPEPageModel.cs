/*
 * Downloads the Windows PE add-on setup program and then runs it, reporting each stage through
 * status and error messages. The constructor sets up the commands, file filter, download address
 * and initial status only outside the designer. When the view loads, Next is enabled only if the
 * add-on of the current kit is already installed. A successful download sets the status and starts
 * installation, while a failed one clears the setup path and sets an error message.
 */
using System.ComponentModel;
using System.Windows;
using WinPE.Framework.Configuration;
using WinPE.Framework.Helpers;
using WinPE.Wizard.Core;
using WinPE.Wizard.Properties;

namespace WinPE.Wizard.WizardPages
{
    public class DownloadWinPEPageModel : DownloadPageBase
    {
        const string kDownloadWinPEFileName = "adkwinpesetup.exe";

        public DownloadWinPEPageModel() : base()
        {
            // Skipped in the designer, so the commands and resource strings stay unset there.
            if(!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                m_FileFilter = Resources.FileFilterWinPESetup;
                InstallCommand = new DelegateCommand(ExecuteDownloadAndInstallCommand);
                CancelDownloadCommand = new DelegateCommand(ExecuteCancelDownloadCommand);
                SetupDownloadURL = "https://download.microsoft.com/download/5/5/6/556e01ec-9d78-417d-b1e1-d83a2eff20bc/ADKWinPEAddons/adkwinpesetup.exe";
                StatusMessage = Resources.StatusMessageWinPENotInstalled;
            }
        }

        #region "Event handlers"
        public override void OnViewLoaded()
        {
            base.OnViewLoaded();
            RegistryWrapper registry = new RegistryWrapper();
            InstallerSection installerConfigSection = new InstallerSection();
            ProductInfo productInfo = new ProductInfo();

            // Checks the add-on of the current kit, not the legacy one; Next stays disabled until
            // Windows PE is installed.
            ParentWindow.IsNextButtonEnabled = productInfo.IsProductInstalled(ProductInfo.Product.WinPE, registry, installerConfigSection, isLegacyADK:false);
        }

        protected void ExecuteDownloadAndInstallCommand()
        {
            // Hands the fixed setup file name to the base download routine, and the result arrives
            // in client_DownloadFileCompleted.
            ExecuteDownloadCommand(kDownloadWinPEFileName);
        }

        protected override void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cleared before checking the outcome, so both success and failure end the in-progress
            // state.
            DownloadInProgress = false;
            if(e.Error == null)
            {
                StatusMessage = Resources.StatusMessageWinPEDownloaded;
                ExecuteInstallCommand(ProductInfo.Product.WinPE, "", Resources.StatusMessageWinPEInstallFailed);
            }
            else
            {
                // Clearing the path leaves no setup file recorded after a failed download.
                SetupPath = string.Empty;
                ErrorMessage = Resources.StatusMessageDownloadFailed;
            }
        }
        #endregion
    }
}
