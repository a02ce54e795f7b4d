using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for SearchSaveWindow.xaml
    /// </summary>
    public partial class SearchSaveWindow : CloseableDialogWindow
    {
        public SearchSaveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Capture is released on the list view itself, not on the selected item, so nothing stays
        /// attached to the mouse.
        /// </summary>
        private void ListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // if we selected and event has been released without mouse capture
            // we don't want to have item sticked to mouse anymore
            SavedSearchesListView.ReleaseMouseCapture();
        }
    }
}
