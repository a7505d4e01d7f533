/*
 * Builds the restore media on a BackgroundWorker that is created and started each time the page is
 * shown. BuildMedia picks the step list: from WinPEImageBuilder for a new image, or a fixed list
 * over WinPEImageModifier when ApplicationContext.ExistingImagePath is set. It runs the steps in
 * order and stops at the first cancel or failure, after calling that object's cleanup.
 * OnBuildCompleted then shows an error and brings back Back and Cancel, or it enables Next on
 * success. Progress and step text reach the view through the worker's ProgressChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using WinPE.Framework.Helpers;
using WinPE.Framework.Logging;
using WinPE.Wizard.Core;
using WinPE.Wizard.Properties;
using ApplicationContext = WinPE.Framework.Model.ApplicationContext;
using FrameworkResources = WinPE.Framework.Properties.Resources;

namespace WinPE.Wizard.WizardPages
{
    /// <summary>
    /// Page that makes the media: runs the build steps one by one in the background, shows each
    /// step, and cleans up after a failed or canceled build.
    /// </summary>
    public class BuildImageProgressPageModel : PageViewModelBase
    {
        /// <summary>
        /// The RestoreApp binaries ship in this folder beside the program.
        /// </summary>
        private const string kRestoreAppFolderName = "RestoreApp";

        private BackgroundWorker m_Worker;
        private string m_StepDescription;
        private int m_ProgressPercent;
        private string m_ErrorMessage;
        private bool m_BuildInProgress;

        public BuildImageProgressPageModel()
        {
            // m_Worker is only assigned in OnViewLoaded; the command is enabled only while
            // BuildInProgress is true.
            CancelBuildCommand = new DelegateCommand(() => m_Worker.CancelAsync(), () => BuildInProgress);
        }

        public void OnViewLoaded()
        {
            ParentWindow.IsBackButtonVisible = false;
            ParentWindow.IsNextButtonVisible = true;
            // Next stays disabled, and Back and Cancel stay hidden, until the worker finishes.
            ParentWindow.IsNextButtonEnabled = false;
            ParentWindow.IsCancelButtonVisible = false;

            ErrorMessage = null;
            ProgressPercent = 0;

            // A new worker is made on each visit, so coming back to this page from the options
            // page runs the whole build again.
            m_Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            m_Worker.DoWork += BuildMedia;
            // ProgressChanged is raised on the thread that started the worker, here the UI thread,
            // so the bound properties can be set directly.
            m_Worker.ProgressChanged += (sender, args) =>
            {
                ProgressPercent = args.ProgressPercentage;
                StepDescription = (string)args.UserState;
            };
            m_Worker.RunWorkerCompleted += OnBuildCompleted;

            BuildInProgress = true;
            m_Worker.RunWorkerAsync();
        }

        public ICommand CancelBuildCommand { get; }

        public string StepDescription
        {
            get { return m_StepDescription; }
            set
            {
                m_StepDescription = value;
                RaisePropertyChanged(() => this.StepDescription);
            }
        }

        public int ProgressPercent
        {
            get { return m_ProgressPercent; }
            set
            {
                m_ProgressPercent = value;
                RaisePropertyChanged(() => this.ProgressPercent);
            }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                m_ErrorMessage = value;
                RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

        public bool BuildInProgress
        {
            get { return m_BuildInProgress; }
            set
            {
                m_BuildInProgress = value;
                RaisePropertyChanged(() => this.BuildInProgress);
            }
        }

        /// <summary>
        /// Runs on the worker thread. Leaves the failed step's errors in the result; a canceled or
        /// failed build is cleaned up here.
        /// </summary>
        private void BuildMedia(object sender, DoWorkEventArgs args)
        {
            // IS_10_1_17134_ADK selects both the ADK install location looked up here and the
            // legacy flag passed to the builder or modifier.
            var isLegacyADK = WelcomePageModel.IS_10_1_17134_ADK;
            var productInfo = new ProductInfo();
            var adkInstallPath = productInfo.GetAdkInstallLocation(productInfo.GetAdkInstalledVersion(isLegacyADK), isLegacyADK);

            List<BuildImageStep> buildSteps;
            Action cleanup;
            if (string.IsNullOrEmpty(ApplicationContext.ExistingImagePath))
            {
                var restoreAppBinariesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, kRestoreAppFolderName);
                var builder = new WinPEImageBuilder(adkInstallPath, ApplicationContext.TempFolderPath, ApplicationContext.DriverFolders, ApplicationContext.ISODestinationPath, restoreAppBinariesPath, isLegacyADK);
                builder.SetBuildImageSteps(ApplicationContext.UseUsbDrive ? WinPEImageBuilder.ImageType.USB : WinPEImageBuilder.ImageType.ISO);
                // The builder fills m_BuildSteps for USB or ISO output; cleanup is taken from the
                // same instance that made the steps.
                buildSteps = builder.m_BuildSteps;
                cleanup = builder.CleanupAfterCanceledOrFailed;
            }
            else
            {
                var modifier = new WinPEImageModifier(adkInstallPath, ApplicationContext.ExistingImagePath, ApplicationContext.TempFolderPath, ApplicationContext.DriverFolders, ApplicationContext.ISODestinationPath, ApplicationContext.IsMountingISOSupported, isLegacyADK);
                // This list has no USB step and ends with the ISO and its signature; the options
                // page clears ExistingImagePath for USB targets.
                buildSteps = new List<BuildImageStep>
                {
                    new BuildImageStep(FrameworkResources.BuildStepCopyingWinPEFiles, modifier.CopyWinPEFiles),
                    new BuildImageStep(FrameworkResources.BuildStepExtractingWim, modifier.ExtractWim),
                    new BuildImageStep(FrameworkResources.BuildStepMountingImage, modifier.MountImage),
                    new BuildImageStep(FrameworkResources.BuildStepSettingTempStorage, modifier.SetTempStorage),
                    new BuildImageStep(FrameworkResources.BuildStepAddingDrivers, modifier.AddDrivers),
                    new BuildImageStep(FrameworkResources.BuildStepUnmountingAndCommitting, modifier.UnmountAndCommit),
                    new BuildImageStep(FrameworkResources.BuildStepCreatingISO, modifier.CreateISOImage),
                    new BuildImageStep(FrameworkResources.BuildStepWritingSignature, modifier.WriteSignatureToISOFile),
                    new BuildImageStep(FrameworkResources.BuildStepCleaningTemp, modifier.CleanupTempFolder),
                };
                cleanup = modifier.CleanupAfterCanceledOrFailed;
            }

            for (var i = 0; i < buildSteps.Count; i++)
            {
                // Cancellation is checked only between steps, so a running step finishes before
                // cleanup runs and the build stops.
                if (m_Worker.CancellationPending)
                {
                    cleanup();
                    args.Cancel = true;
                    return;
                }

                // Percent is the share of steps already done, in integer arithmetic. With 9 steps,
                // step i = 4 reports 4 * 100 / 9 = 44 and the last step reports 88. 100 is
                // reported only after all steps succeed.
                m_Worker.ReportProgress(i * 100 / buildSteps.Count, buildSteps[i].Description);
                CmdResult result;
                try
                {
                    result = buildSteps[i].Action();
                }
                catch (Exception ex)
                {
                    // An exception becomes a result with exit code -1, so it takes the same
                    // failure path, with cleanup, as a nonzero exit code.
                    Logger.Instance().LogException(ex, buildSteps[i].Description);
                    result = new CmdResult(-1, string.Empty, Logger.CollectExceptionMessages(ex));
                }

                if (result.ExitCode != 0)
                {
                    Logger.Instance().LogError("{0} failed ({1}): {2} {3}", buildSteps[i].Description, result.ExitCode, result.Errors, result.Output);
                    cleanup();
                    // A non-null Result is how OnBuildCompleted tells a failed step from success;
                    // a run that completes every step leaves it null.
                    args.Result = result.Errors;
                    return;
                }
            }

            m_Worker.ReportProgress(100, Resources.StatusMessageMediaCreated);
        }

        private void OnBuildCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            BuildInProgress = false;
            // Three kinds of failure are told apart: an exception that escaped BuildMedia, a
            // cancel, or a failed step's error text in Result.
            if (args.Error != null || args.Cancelled || args.Result != null)
            {
                // The reason is chosen in that order, exception first, then cancel, then the
                // step's errors. It is appended on a new line under the general message.
                var reason = args.Error != null ? Logger.CollectExceptionMessages(args.Error) : args.Cancelled ? Resources.StatusMessageBuildCanceled : (string)args.Result;
                ErrorMessage = FrameworkResources.ErrorMessageCouldNotCreateMedia + Environment.NewLine + reason;

                // Back leads to the options, from where the build can be tried again.
                ParentWindow.IsBackButtonVisible = true;
                ParentWindow.IsCancelButtonVisible = true;
                return;
            }

            // Next is enabled only here, so the final page can be reached only after a build that
            // ran every step.
            ParentWindow.IsNextButtonEnabled = true;
        }
    }
}
