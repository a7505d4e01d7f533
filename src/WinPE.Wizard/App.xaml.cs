using System.Windows;

namespace WinPE.Wizard
{
    /// <summary>
    /// The program's start: opens MainWindow, which walks through the wizard's pages.
    /// </summary>
    public partial class App : Application
    {
    }
}
