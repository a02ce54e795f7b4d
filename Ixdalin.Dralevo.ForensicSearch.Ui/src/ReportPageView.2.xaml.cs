using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    /// <summary>
    /// Interaction logic for ReportPageView.xaml
    /// </summary>
    public partial class ReportPageView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML markup and must run before anything else.
        /// </summary>
        public ReportPageView()
        {
            InitializeComponent();
        }
    }
}
