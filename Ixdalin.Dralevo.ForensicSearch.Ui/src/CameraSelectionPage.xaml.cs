/*
 * Code-behind for a page that loads its XAML layout, then binds to the camera selection view model
 * passed to its constructor.
 */
using System.Windows.Controls;

using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for CameraSelectionPage.xaml
/// </summary>
public partial class CameraSelectionPage : Page
{
    public CameraSelectionPage(CameraSelectionPageViewModel vm)
    {
        InitializeComponent();

        this.DataContext = vm;
    }
}
