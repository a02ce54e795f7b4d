/*
 * Code-behind for a page that loads its XAML layout and binds to the given error view model.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for ErrorPage.xaml
/// </summary>
public partial class ErrorPage : Page
{
    public ErrorPage(ErrorPageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }
}
