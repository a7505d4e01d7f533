/*
 * Runs a wizard page that downloads and installs the x64 Visual C++ redistributable. Outside
 * design mode, the constructor sets up the file filter, the commands, the download URL and the
 * initial status. Each time the view loads, the Next button is enabled from the installed-product
 * check. When a download finishes, a failure clears the setup path and shows an error, and a
 * success installs straight away through the base class.
 */
namespace WinPE.Wizard.WizardPages
{
    using System.ComponentModel;
    using System.Windows;
    using WinPE.Framework.Configuration;
    using WinPE.Framework.Helpers;
    using WinPE.Wizard.Core;
    using WinPE.Wizard.Properties;
    using WinPE.Wizard.WizardPages.Abstractions;

    public class DownloadVcRedistPageModel : DownloadPageBase
    {
        private const string kDownloadVcRedistName = "vc_redist.x64.exe";

        public DownloadVcRedistPageModel()

            : base()
        {
            // In the designer none of these are set, so the page has no commands or URL there.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                this.m_FileFilter = Resources.FileFilterVcRedistSetup;
                this.InstallCommand = new DelegateCommand(this.ExecuteDownloadAndInstallCommand);
                this.CancelDownloadCommand = new DelegateCommand(this.ExecuteCancelDownloadCommand);

                SetupDownloadURL = @"https://download.visualstudio.microsoft.com/download/pr/a061be25-c14a-489a-8c7c-bb72adfb3cab/4DFE83C91124CD542F4222FE2C396CABEAC617BB6F59BDCBDF89FD6F0DF0A32F/VC_redist.x64.exe";

                this.StatusMessage = Resources.StatusMessageVcRedistNotInstalled;
            }
        }

        public override void OnViewLoaded()
        {
            base.OnViewLoaded();

            var registryWrapper = new RegistryWrapper();
            var installerSection = new InstallerSection();
            var productInfo = new ProductInfo();
            // This runs on every load, so the button reflects the current machine state.
            this.ParentWindow.IsNextButtonEnabled = productInfo.IsProductInstalled(ProductInfo.Product.VcRedist, registryWrapper, installerSection, false);
        }

        protected void ExecuteDownloadAndInstallCommand()
        {
            base.ExecuteDownloadCommand(kDownloadVcRedistName);
        }


        override protected void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The flag is cleared first, so the in-progress state ends on both failure and
            // success.
            this.DownloadInProgress = false;

            if (null != e.Error)
            {
                // The path is emptied so that nothing from a failed download is kept.
                this.SetupPath = string.Empty;
                this.ErrorMessage = Resources.StatusMessageDownloadFailed;
            }
            else
            {
                this.StatusMessage = Resources.StatusMessageVcRedistDownloaded;
                // Installation starts immediately after a successful download, without a further
                // user action.
                base.ExecuteInstallCommand(ProductInfo.Product.VcRedist, "", Resources.StatusMessageVcRedistInstallFailed);
            }
        }

    }
}
