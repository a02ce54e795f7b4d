using System.Windows;
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Ui;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for SearchLoadWindow.xaml
    /// </summary>
    public partial class SearchLoadWindow : CloseableDialogWindow
    {
        /// <summary>
        /// ListViewItem_Selected is attached to every ListViewItem by an EventSetter in the window
        /// resources.
        /// </summary>
        public SearchLoadWindow()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defer mouse capture to the background listview until after an item has been selected.
        /// </summary>
        private void ListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            SavedSearchesListView.ReleaseMouseCapture();
        }
    }
}
