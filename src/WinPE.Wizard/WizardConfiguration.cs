/*
 * Builds the ordered wizard page view models and wraps them in a ListCollectionView. Each read of
 * the property creates new page instances and runs the WinPE install check again, so the returned
 * views share no page state.
 */
using System.Collections.Generic;
using System.Windows.Data;
using WinPE.Framework.Configuration;
using WinPE.Framework.Helpers;
using WinPE.Wizard.Core;
using WinPE.Wizard.WizardPages;

namespace WinPE.Wizard
{
    static class WizardConfiguration
    {
        public static ListCollectionView PageViewModels
        {
            get
            {
                var pageViewModels = new List<PageViewModelBase>
                {
                    new WelcomePageModel()
                };

                // These three objects exist only to feed the install check below and are not kept
                // afterwards.
                var productInfo = new ProductInfo();
                var registryWrapper = new RegistryWrapper();
                var installerSection = new InstallerSection();

                pageViewModels.Add(new DownloadAdkPageModel());
                pageViewModels.Add(new DownloadWinPEPageModel());

                // The runtime page is added only when the WinPE check reports not installed,
                // and it always sits between the downloads and device selection.
                if (!productInfo.IsProductInstalled(ProductInfo.Product.WinPE, registryWrapper, installerSection, false))
                {
                    pageViewModels.Add(new DownloadVcRedistPageModel());
                }

                // Insertion order is the page order, so any new page must be added at its place in
                // this sequence.
                pageViewModels.Add(new SelectDevicePageModel());
                pageViewModels.Add(new BuildImagePageModel());
                pageViewModels.Add(new BuildImageProgressPageModel());
                pageViewModels.Add(new CompletePageModel());

                // The view wraps the finished list as it is, with the welcome page first and the
                // complete page last.
                return new ListCollectionView(pageViewModels);
            }
        }
    }
}
