namespace WinPE.Wizard.WizardPages.Abstractions
{
    /// <summary>
    /// The window that hosts the pages; a page sets which of its buttons are shown and whether
    /// Next can be pressed.
    /// </summary>
    public interface IWizardWindow
    {
        bool IsBackButtonVisible { get; set; }
        bool IsNextButtonVisible { get; set; }
        bool IsNextButtonEnabled { get; set; }
        bool IsCancelButtonVisible { get; set; }
    }
}
