using System;

namespace WinPE.Wizard.Core
{
    /// <summary>
    /// This class allows delegating the commanding logic to methods passed as parameters,
    /// and enables a View to bind commands to objects that are not part of the element tree.    
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DelegateCommand(Action executeMethod) : this(executeMethod, () => { return true; })
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) : base(obj => executeMethod(), obj => canExecuteMethod())
        {
            // The base constructor has already run with wrapping lambdas, so this is the only
            // place a null delegate is caught before the first Execute or CanExecute call.
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException("executeMethod");
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            // The wrapped delegates ignore the parameter, so null is passed.
            this.Execute(null);
        }

        /// <summary>
        /// Determines if the command can execute.
        /// </summary>
        public bool CanExecute()
        {
            return CanExecute(null);
        }
    }
}
