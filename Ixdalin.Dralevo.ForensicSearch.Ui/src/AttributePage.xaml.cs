/*
 * Code-behind for a page that takes its view model through the constructor and keeps the attribute
 * tab control from being left with no tab selected.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for AttributePage.xaml
/// </summary>
public partial class AttributePage : Page
{
    public AttributePage(AttributePageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }

    private void AttributeItemTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is TabControl tabcontrol)
        {
            // A SelectedIndex of -1 means no tab is selected, so the first tab is chosen instead.
            if (tabcontrol.SelectedIndex == -1)
            {
                tabcontrol.SelectedIndex = 0;
            }
        }

    }
}
