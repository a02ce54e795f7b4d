/*
 * Code-behind for a page that loads its XAML layout and binds to the given configuration view
 * model.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for ConfigPage.xaml
/// </summary>
public partial class ConfigPage : Page
{
    public ConfigPage(ConfigPageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }
}
