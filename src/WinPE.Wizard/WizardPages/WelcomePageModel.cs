using System;
using System.Windows;
using WinPE.Wizard.Core;
using WinPE.Wizard.Properties;

namespace WinPE.Wizard.WizardPages
{
    public class WelcomePageModel : PageViewModelBase
    {
        public void OnViewLoaded()
        {
            ParentWindow.IsBackButtonVisible = false;
            ParentWindow.IsNextButtonVisible = true;
            ParentWindow.IsNextButtonEnabled = true;
            ParentWindow.IsCancelButtonVisible = false;
        }

        private static Boolean[] sdk_selector = { true, false };

        /// <summary>
        /// This property is used to select which SDK must be used.
        /// if TRUE, use WSIM (Windows 10 1709 and below),
        /// if FALSE, use SIM (Windows 10 1903+)
        /// </summary>
        public static Boolean[] SdkSelector
        {
            get { return sdk_selector; }
        }

        public static Boolean IS_10_1_17134_ADK
        {
            // Reads the second entry of the shared array, which starts false; the array is public
            // through SdkSelector, so other code can change this result.
            get { return sdk_selector[1]; }
        }

        // Reports Windows builds 26100 and newer as unsupported
        public static bool IsRunningSupportedWindows
        {
            get
            {
                // Every failure reports false, so any doubt about the build shows the warning
                // rather than hiding it.
                try
                {
                    const int kFirstUnsupportedBuild = 26100;
                    using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        // A missing CurrentVersion key is also treated as unsupported.
                        if(registryKey == null)
                            return false;
                        else
                        {
                            // CurrentBuild is read as text and parsed; a missing or non-numeric value
                            // throws and lands in the catch below, so it counts as unsupported.
                            if(int.Parse(registryKey.GetValue("CurrentBuild").ToString()) >= kFirstUnsupportedBuild)
                                return false;
                        }
                    }
                }
                catch(Exception)
                {
                    return false;
                }

                return true;
            }
        }

        // Gives the text a colour of grey if unsupported
        public static System.Windows.Media.Brush TextColourPreWin2019
        {
            get
            {
                // Evaluated on each read; every access reopens the registry.
                if (!IsRunningSupportedWindows)
                    return System.Windows.Media.Brushes.LightGray;
                else
                    return System.Windows.Media.Brushes.Black;
            }
        }

        // Shows the text if unsupported, hides it otherwise
        public static Visibility TextBlockVisibilityPreWin2019
        {
            get
            {
                // Hidden rather than Collapsed, so the warning keeps its layout space when not
                // shown.
                if (!IsRunningSupportedWindows)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Hidden;
            }
        }
    }
}
