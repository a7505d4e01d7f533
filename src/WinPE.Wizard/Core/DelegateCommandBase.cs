/*
 * Holds two delegates and passes each call's parameter straight to them: Execute to the execute
 * delegate, and CanExecute to the can-execute delegate, whose result is returned as is.
 */
using System;
using System.Windows.Input;

namespace WinPE.Wizard.Core
{
    /// <summary>
    /// An ICommand built from delegates; WPF asks CanExecute again whenever the CommandManager
    /// suggests a requery.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly Action<object> m_ExecuteMethod;
        private readonly Func<object, bool> m_CanExecuteMethod;

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod)
        {
            m_ExecuteMethod = executeMethod;
            m_CanExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Nothing here raises the event; subscribers are handed to
        /// CommandManager.RequerySuggested, which fires after input or when
        /// InvalidateRequerySuggested is called.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecuteMethod(parameter);
        }

        public void Execute(object parameter)
        {
            m_ExecuteMethod(parameter);
        }
    }
}
