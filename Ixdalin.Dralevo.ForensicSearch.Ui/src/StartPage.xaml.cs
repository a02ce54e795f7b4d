/*
 * Page that WpfNavigationService returns to from the camera and error pages; its injected view
 * model becomes the DataContext its markup binds to.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : Page
    {
        public StartPage(StartPageViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
