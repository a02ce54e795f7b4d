using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views;

/// <summary>
/// Interaction logic for MediaPlayerView.xaml
/// </summary>
public partial class MediaPlayerView : UserControl
{
    public MediaPlayerView()
    {
        InitializeComponent();
    }
}
