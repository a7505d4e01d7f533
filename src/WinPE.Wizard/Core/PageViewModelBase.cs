using System;
using System.ComponentModel;
using System.Linq.Expressions;
using WinPE.Wizard.WizardPages.Abstractions;

namespace WinPE.Wizard.Core
{
    /// <summary>
    /// Base of every wizard page; ParentWindow is the window that shows the page.
    /// </summary>
    public abstract class PageViewModelBase : INotifyPropertyChanged
    {
        public IWizardWindow ParentWindow { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, as in
        /// RaisePropertyChanged(() => this.StatusMessage).
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var propertyName = ((MemberExpression)propertyExpression.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
