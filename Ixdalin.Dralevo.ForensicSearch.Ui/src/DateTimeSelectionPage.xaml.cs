/*
 * Code-behind for a page that loads its XAML layout, then binds to the date and time selection
 * view model passed in.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for DateTimeSelectionPage.xaml
/// </summary>
public partial class DateTimeSelectionPage : Page
{
    public DateTimeSelectionPage(DateTimeSelectionPageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }
}
