/*
 * Code-behind for a page that loads its XAML layout and binds to the given result view model.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for ResultPage.xaml
/// </summary>
public partial class ResultPage : Page
{
    public ResultPage(ResultPageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }
}
