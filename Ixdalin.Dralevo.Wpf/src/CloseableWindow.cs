using System.Windows;

namespace Ixdalin.Dralevo.Wpf.Controls
{
    /// <summary>
    /// Base window of the dialogs (Ixdalin.Dralevo.ForensicSearch.Ui CloseableDialogWindow and SettingsWindow): a plain Window,
    /// closed by its title bar's close button or by its owner.
    /// </summary>
    public class CloseableWindow : Window
    {
    }
}
