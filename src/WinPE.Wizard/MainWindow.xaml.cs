/*
 * Gives every page in the configured list this window as its ParentWindow, then binds the view to
 * itself and shows the list's current page. Back and Next move the collection view's current
 * position. Its CurrentChanged event calls ShowCurrentPage, which announces the new CurrentPage
 * and calls the page's OnViewLoaded so the page can set the four button flags. Cancel closes the
 * window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using WinPE.Framework.Version;
using WinPE.Wizard.Core;
using WinPE.Wizard.WizardPages.Abstractions;

namespace WinPE.Wizard
{
    /// <summary>
    /// Hosts the wizard's pages, in the order WizardConfiguration gives, with Back, Next and
    /// Cancel; the shown page sets which buttons are visible and whether Next is enabled.
    /// </summary>
    public partial class MainWindow : Window, IWizardWindow, INotifyPropertyChanged
    {
        private readonly ListCollectionView m_PageViewModels;
        private bool m_IsBackButtonVisible;
        private bool m_IsNextButtonVisible;
        private bool m_IsNextButtonEnabled;
        private bool m_IsCancelButtonVisible;

        public MainWindow()
        {
            // Read once: every read makes new pages.
            m_PageViewModels = WizardConfiguration.PageViewModels;
            // ParentWindow must be set before any OnViewLoaded runs, since each page writes its
            // button flags through it.
            foreach (PageViewModelBase page in m_PageViewModels)
            {
                page.ParentWindow = this;
            }

            InitializeComponent();
            Title = ApplicationVersion.kProductName + " " + ApplicationVersion.kVersion;
            // Bindings without their own source resolve against this window, so CurrentPage and
            // the button flags are read from here.
            DataContext = this;

            m_PageViewModels.CurrentChanged += (sender, args) => ShowCurrentPage();
            // CurrentChanged fires only when the position moves, so the page that is current at
            // start is shown by this direct call.
            ShowCurrentPage();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object CurrentPage => m_PageViewModels.CurrentItem;

        public bool IsBackButtonVisible
        {
            get { return m_IsBackButtonVisible; }
            // Each setter raises PropertyChanged even when the value is unchanged.
            set { m_IsBackButtonVisible = value; RaisePropertyChanged(nameof(IsBackButtonVisible)); }
        }

        public bool IsNextButtonVisible
        {
            get { return m_IsNextButtonVisible; }
            set { m_IsNextButtonVisible = value; RaisePropertyChanged(nameof(IsNextButtonVisible)); }
        }

        public bool IsNextButtonEnabled
        {
            get { return m_IsNextButtonEnabled; }
            set { m_IsNextButtonEnabled = value; RaisePropertyChanged(nameof(IsNextButtonEnabled)); }
        }

        public bool IsCancelButtonVisible
        {
            get { return m_IsCancelButtonVisible; }
            set { m_IsCancelButtonVisible = value; RaisePropertyChanged(nameof(IsCancelButtonVisible)); }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every page type must have a public parameterless OnViewLoaded; a page without one makes
        /// the call below throw when that page is shown.
        /// </summary>
        private void ShowCurrentPage()
        {
            RaisePropertyChanged(nameof(CurrentPage));

            // Each page declares its own OnViewLoaded, not the base class, so it is bound at run
            // time.
            ((dynamic)m_PageViewModels.CurrentItem).OnViewLoaded();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            m_PageViewModels.MoveCurrentToPrevious();
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            m_PageViewModels.MoveCurrentToNext();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
