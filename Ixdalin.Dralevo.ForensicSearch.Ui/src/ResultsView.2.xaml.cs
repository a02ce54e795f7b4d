using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for ResultsView.xaml
    /// </summary>
    public partial class ResultsView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML markup and must run before anything else.
        /// </summary>
        public ResultsView()
        {
            InitializeComponent();
        }
    }
}
