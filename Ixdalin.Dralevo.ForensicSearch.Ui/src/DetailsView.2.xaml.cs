using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>
    public partial class DetailsView : UserControl
    {
        /// <summary>
        /// InitializeComponent creates the named Player, VideoPane and MediaPlayerControls elements
        /// from the XAML.
        /// </summary>
        public DetailsView()
        {
            InitializeComponent();
        }
    }
}
