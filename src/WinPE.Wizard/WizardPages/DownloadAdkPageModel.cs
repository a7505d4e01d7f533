/*
 * Fills in the ADK download settings for DownloadPageBase, which does the download itself. When
 * the download completes without error, the page runs the downloaded setup. On each page load,
 * Next is enabled only when ProductInfo finds the ADK installed, using the legacy flag from the
 * welcome page.
 */
using System.ComponentModel;
using System.Windows;
using WinPE.Framework.Configuration;
using WinPE.Framework.Helpers;
using WinPE.Wizard.Core;
using WinPE.Wizard.Properties;

namespace WinPE.Wizard.WizardPages
{
    /// <summary>
    /// Page that downloads the Windows ADK setup and runs it, allowing Next only once the kit
    /// chosen on the welcome page is installed.
    /// </summary>
    public class DownloadAdkPageModel : DownloadPageBase
    {
        const string kDownloadAdkFileName = "adksetup.exe";

        public DownloadAdkPageModel() : base()
        {
            // In the designer, none of the commands, the filter, the download address or the
            // status is set.
            if(!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                m_FileFilter = Resources.FileFilterAdkSetup;
                InstallCommand = new DelegateCommand(ExecuteDownloadAndInstallCommand);
                CancelDownloadCommand = new DelegateCommand(ExecuteCancelDownloadCommand);
                SetupDownloadURL = "https://go.microsoft.com/fwlink/?linkid=2271337";
                StatusMessage = Resources.StatusMessageAdkNotInstalled;
            }
        }

        #region "Event handlers"
        public override void OnViewLoaded()
        {
            base.OnViewLoaded();
            RegistryWrapper registry = new RegistryWrapper();
            InstallerSection installerConfigSection = new InstallerSection();
            ProductInfo productInfo = new ProductInfo();

            // This is checked on every visit, so returning to the page after the kit has been
            // installed enables Next.
            ParentWindow.IsNextButtonEnabled = productInfo.IsProductInstalled(ProductInfo.Product.ADK, registry, installerConfigSection, WelcomePageModel.IS_10_1_17134_ADK);
        }

        protected void ExecuteDownloadAndInstallCommand()
        {
            ExecuteDownloadCommand(kDownloadAdkFileName);
        }

        protected override void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadInProgress = false;
            if(e.Error == null)
            {
                StatusMessage = Resources.StatusMessageAdkDownloaded;
                // The setup runs with an empty argument string, and its failure message is passed
                // to ExecuteInstallCommand.
                ExecuteInstallCommand(ProductInfo.Product.ADK, "", Resources.StatusMessageAdkInstallFailed);
            }
            else
            {
                // A failed download clears SetupPath and shows the download error instead of
                // installing.
                SetupPath = string.Empty;
                ErrorMessage = Resources.StatusMessageDownloadFailed;
            }
        }
        #endregion
    }
}
