/*
 * Page whose markup binds to the SearchTypeSelectionPageViewModel passed in; when
 * WpfNavigationService resolves it, the container supplies that view model.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for SearchTypeSelectionPage.xaml
    /// </summary>
    public partial class SearchTypeSelectionPage : Page
    {
        public SearchTypeSelectionPage(SearchTypeSelectionPageViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
