/*
 * Closeable window that only loads its markup; WpfDialogService opens it modally without setting a
 * view model.
 */
using Ixdalin.Dralevo.Wpf.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : CloseableWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
