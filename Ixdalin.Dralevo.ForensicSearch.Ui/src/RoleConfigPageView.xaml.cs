/*
 * Code-behind for a user control, not a page, that loads its XAML layout and binds to the role
 * configuration view model passed in.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for RoleConfigPageView.xaml
/// </summary>
public partial class RoleConfigPageView : UserControl
{
    public RoleConfigPageView(RoleConfigPageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }
}
