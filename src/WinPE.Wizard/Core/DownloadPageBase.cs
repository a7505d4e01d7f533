/*
 * Base view model for wizard pages that download an installer to the temp folder and then run it,
 * reporting each stage through bound properties. ExecuteDownloadCommand starts an asynchronous
 * WebClient download, points SetupPath at the target file and marks the download as in progress.
 * Progress events update DownloadProgressPercent, and the derived page's
 * client_DownloadFileCompleted handles completion. ExecuteInstallCommand runs the file at
 * SetupPath on a background worker, then checks the product's installed state to decide success
 * and enable Next. m_WebClient is shared by download and cancel, so ExecuteCancelDownloadCommand
 * needs ExecuteDownloadCommand to have run first.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Security.Principal;
using WinPE.Framework;
using WinPE.Framework.Helpers;
using WinPE.Framework.Configuration;
using WinPE.Wizard.WizardPages;

namespace WinPE.Wizard.Core
{
    public abstract class DownloadPageBase : PageViewModelBase
    {
        protected string m_arguments;
        private string m_Title;
        private string m_SetupDownloadURL;
        private string m_SetupPath;
        protected string m_FileFilter;
        private bool m_DownloadInProgress;
        private int m_DownloadProgressPercent;
        private string m_StatusMessage;
        private string m_ErrorMessage;
        private bool m_InstallInProgress;
        private string m_SetupPathErrorMessage;
        private bool m_InstallationSuccessful;
        private System.Windows.Input.ICommand m_InstallCommand;
        private System.Windows.Input.ICommand m_CancelDownloadCommand;

        /// <summary>
        /// Shows all three navigation buttons and resets InstallationSuccessful, so a page that is
        /// shown again starts as not installed. In this class, Next is enabled only after the
        /// install check succeeds.
        /// </summary>
        public virtual void OnViewLoaded()
        {
            ParentWindow.IsCancelButtonVisible = true;
            ParentWindow.IsBackButtonVisible = true;
            ParentWindow.IsNextButtonVisible = true;

            this.InstallationSuccessful = false;
        }

        public string PageTitle
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only when the value actually
        /// changes, so assigning the same value again does not refresh bindings.
        /// </summary>
        public string StatusMessage
        {
            get { return m_StatusMessage; }
            set
            {
                if (m_StatusMessage != value)
                {
                    m_StatusMessage = value;

                    RaisePropertyChanged(() => this.StatusMessage);
                }
            }
        }

        /// <summary>
        /// The URL from which the setup is downloaded.
        /// </summary>
        public string SetupDownloadURL
        {
            get { return m_SetupDownloadURL; }
            set
            {
                if (m_SetupDownloadURL != value)
                {
                    m_SetupDownloadURL = value;

                    RaisePropertyChanged(() => this.SetupDownloadURL);
                }
            }
        }

        /// <summary>
        /// The path to the setup.
        /// </summary>
        public string SetupPath
        {
            get { return m_SetupPath; }
            set
            {
                if (m_SetupPath != value)
                {
                    m_SetupPath = value;

                    RaisePropertyChanged(() => this.SetupPath);
                }
            }
        }

        /// <summary>
        /// Property to determine whether or not a setup file download is in progress.
        /// </summary>
        public bool DownloadInProgress
        {
            get { return m_DownloadInProgress; }
            set
            {
                if (m_DownloadInProgress != value)
                {
                    m_DownloadInProgress = value;
                    RaisePropertyChanged(() => this.DownloadInProgress);
                }

            }
        }

        /// <summary>
        /// The percentage complete for the setup file download.
        /// </summary>
        public int DownloadProgressPercent
        {
            get { return m_DownloadProgressPercent; }
            set
            {
                if (m_DownloadProgressPercent != value)
                {
                    m_DownloadProgressPercent = value;
                    this.RaisePropertyChanged(() => this.DownloadProgressPercent);
                }

            }
        }

        /// <summary>
        /// Property to determine whether or not an installation is in progress.
        /// </summary>
        public bool InstallInProgress
        {
            get { return m_InstallInProgress; }
            set
            {
                if (m_InstallInProgress != value)
                {
                    m_InstallInProgress = value;
                    RaisePropertyChanged(() => this.InstallInProgress);
                }

            }
        }

        /// <summary>
        /// Contains any error from the download.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                if (m_ErrorMessage != value)
                {
                    m_ErrorMessage = value;

                    RaisePropertyChanged(() => this.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Contains any error for the specified setup path.
        /// </summary>
        public string SetupPathErrorMessage
        {
            get { return m_SetupPathErrorMessage; }
            set
            {
                if (m_SetupPathErrorMessage != value)
                {
                    m_SetupPathErrorMessage = value;

                    RaisePropertyChanged(() => this.SetupPathErrorMessage);
                }
            }
        }

        /// <summary>
        /// Property to determine whether or not the installation was successful.
        /// </summary>
        public bool InstallationSuccessful
        {
            get { return m_InstallationSuccessful; }
            set
            {
                if (m_InstallationSuccessful != value)
                {
                    m_InstallationSuccessful = value;
                    RaisePropertyChanged(() => this.InstallationSuccessful);
                }
            }
        }

        /// <summary>
        /// Defintion of the command associated with the Install button.
        /// </summary>
        public System.Windows.Input.ICommand InstallCommand
        {
            get { return m_InstallCommand; }
            set
            {
                if (m_InstallCommand != value)
                {
                    m_InstallCommand = value;
                    this.RaisePropertyChanged(() => this.InstallCommand);
                }
            }
        }

        /// <summary>
        /// Defintion of the command associated with the Cancel button for downloading.
        /// </summary>
        public System.Windows.Input.ICommand CancelDownloadCommand
        {
            get { return m_CancelDownloadCommand; }
            set
            {
                if (m_CancelDownloadCommand != value)
                {
                    this.m_CancelDownloadCommand = value;
                    this.RaisePropertyChanged(() => this.CancelDownloadCommand);
                }
            }
        }

        /// <summary>
        /// Runs the installer off the UI thread. The outcome is decided afterwards by checking
        /// whether the given product is installed, not by the exit code. failureMessage becomes the
        /// status text when that check fails.
        /// </summary>
        protected void ExecuteInstallCommand(ProductInfo.Product product, string installArguments, string failureMessage)
        {
            var shell   = new CmdShell();
            CmdResult result = null;

            var backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += (object obj, DoWorkEventArgs args) =>
            {
                // Quoting the path keeps spaces in it intact. installArguments is appended with no
                // separator, so it must begin with a space. For example, a path C:\Temp\setup.exe
                // with " /quiet" gives "C:\Temp\setup.exe" /quiet.
                var cmd = string.Format(@"""{0}""", this.SetupPath);
                // The feature switch is the kit installers'; the runtime installer does not take it.
                if (WelcomePageModel.IS_10_1_17134_ADK && product != ProductInfo.Product.VcRedist)
                {
                    // Appending to the captured installArguments changes the closure's copy only
                    // for this run. The flag is read when the worker runs, not when the command
                    // was set up.
                    installArguments += " /features OptionId.WindowsPreinstallationEnvironment";
                }
                shell.ExecuteCommand(cmd + installArguments);
                // The result is stored in the captured local so the completion handler can read
                // it. WPF runs RunWorkerCompleted back on the UI thread, so the property setters
                // there are safe to call for bindings.
                result = shell.GetResult(0);
            };

            backgroundWorker.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs args) =>
            {
                this.InstallInProgress = false;

                // A nonzero exit code or any error text shows a message box. Execution still
                // continues to the product check, which alone sets the success state.
                if (result.ExitCode != 0 || !string.IsNullOrEmpty(result.Errors))
                {
                    MessageBox.Show(result.Errors);
                }

                var productInfo = new ProductInfo();
                var system = new RegistryWrapper();
                var config = new InstallerSection();

                // Check if the installation was successful by verifying that the product now exists
                if (productInfo.IsProductInstalled(product, system, config, WelcomePageModel.IS_10_1_17134_ADK))
                {
                    this.InstallationSuccessful = true;
                    base.ParentWindow.IsNextButtonEnabled = true;
                    this.StatusMessage = Properties.Resources.StatusMessageProductInstalled;
                }
                else
                {
                    this.StatusMessage = failureMessage;
                }
            };

            // Set before RunWorkerAsync so the UI shows the running state before any work starts.
            // The completion handler clears InstallInProgress whatever the outcome.
            this.InstallInProgress = true;
            this.StatusMessage = Properties.Resources.StatusMessageRunningInstaller;

            backgroundWorker.RunWorkerAsync();
        }

        protected void ExecuteDownloadCommand(string downloadFileName)
        {
            try
            {
                // This sets the protocol for the whole process, so later ServicePointManager
                // connections also use TLS 1.2, not only this download.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Each call creates a new client and keeps it in the field so
                // ExecuteCancelDownloadCommand can cancel this particular download.
                this.m_WebClient = new WebClient();

                this.m_WebClient.DownloadFileCompleted  += client_DownloadFileCompleted;
                this.m_WebClient.DownloadProgressChanged += OnDownloadProgressChanged;

                string tempPath = Path.GetTempPath() + "\\" + downloadFileName;
                // DownloadFileAsync returns at once. A null or malformed SetupDownloadURL makes
                // the Uri constructor throw, and the catch shows the message before SetupPath or
                // DownloadInProgress change.
                m_WebClient.DownloadFileAsync(new Uri(this.SetupDownloadURL), tempPath);

                // SetupPath points at the temp file as soon as the download starts, before the
                // file is complete. ExecuteInstallCommand should therefore run only after the
                // derived completion handler has accepted the file.
                this.SetupPath = tempPath;

                this.DownloadInProgress = true;
                // Resets the progress bar to zero for this download; OnDownloadProgressChanged
                // then raises it as bytes arrive.
                this.DownloadProgressPercent = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Raised for finished, failed and cancelled downloads alike. In this class only
        /// ExecuteCancelDownloadCommand clears DownloadInProgress, so the override is where a
        /// finished or failed download must reset it and check e.Error and e.Cancelled.
        /// </summary>
        protected abstract void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e);

        protected void ExecuteCancelDownloadCommand()
        {
            // After CancelAsync, WebClient still raises DownloadFileCompleted with Cancelled set,
            // so the derived handler also runs for a cancelled download.
            this.m_WebClient.CancelAsync();
            this.DownloadInProgress = false;
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // WebClient reports a value from 0 to 100. Each change raises PropertyChanged through
            // the setter's equality check, so repeated equal percentages do not refresh the view.
            this.DownloadProgressPercent = e.ProgressPercentage;
        }

        private WebClient m_WebClient;
    }
}
